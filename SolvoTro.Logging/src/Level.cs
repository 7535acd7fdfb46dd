using System;

namespace SolvoTro.Logging
{
	/// <summary>
	/// Defines the different logging levels that are available
	/// to applications.
	/// </summary>
	public abstract class Level
	{
		/*
		 * Debug is used for flow and state information as well as 
		 * debugging information at a high detail.
		 */
		public const int DEBUG = 0;
		/*
		 * Info is used for flow and state information.
		 */
		public const int INFO = 10;
		/*
		 * Warning is used to log noteworthy cases - but not exceptions.
		 */
		public const int WARNING = 20;
		/*
		 * Error level is used for catching exceptions and logging
		 * relevant error information, continuing normal execution
		 * of the application functionality.
		 */
		public const int ERROR = 30;

		/*
		 * None is typically used to turn off any logging. Also used for 
		 * filtering purposes to setup the MinimumLevel of the logger.
		 * If that is the case, only LogRecords with this exact level
		 * will be logged.
		 */
		public const int NONE = Int32.MaxValue;
		/*
		 * All is typically used to set the logger to log all log messages.
		 * This is typically used for filtering purposes to setup
		 * the MinimumLevel of the logger.
		 */
		public const int ALL = Int32.MinValue;
	}
}
