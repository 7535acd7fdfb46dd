namespace SolvoTro.Util
{
	/// <summary>
	/// Told of the progress of a long task: it starts, updates any number of times, and stops.
	/// </summary>
	public interface IStatusListener
	{
		void StatusStarted(string category, string message);
		void StatusUpdate(string category, string message);
		void StatusStopped(string category, string message);
	}
}
