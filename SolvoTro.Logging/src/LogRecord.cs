using System;

namespace SolvoTro.Logging
{
	[Serializable]
	public class LogRecord
	{
		/// <summary>
		/// Compared against each LogLevelFilter's level with &gt;=; a higher value means more
		/// severe.
		/// </summary>
		public int Level; //severity of the message
		public string Message; //logging message
		public object Data; //any other data
        public Exception Ex; //exception
	}
}
