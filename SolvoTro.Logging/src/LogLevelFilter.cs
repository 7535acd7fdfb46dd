/*
 * Filter passing records whose Level is at least LogLevel, Level.ERROR by default; with LogLevel
 * 10, a record at 0 fails and one at 20 passes.
 */
namespace SolvoTro.Logging
{
	public class LogLevelFilter:ILogFilter
	{
        private int _iLevel = Level.ERROR;

        public int LogLevel
        {
            get
            {
                return _iLevel;
            }
            set
            {
                _iLevel = value;
            }
        }

		public LogLevelFilter()
		{
		}

		public LogLevelFilter(int iLevel):this()
		{
            this.LogLevel = iLevel;
		}

		#region ILogFilter Members
		public bool Loggable(LogRecord record)
		{
			if(record.Level < this.LogLevel)
			{
				return false;
			}
			return true;
		}
		#endregion
	}
}
