/*
 * Formats a record as "[date time] message" in the current culture's short date and time, adding
 * the exception's ToString on a following line when Ex is set.
 */
using System;

namespace SolvoTro.Logging
{
	public class DateTimeLogFormatter:ILogFormatter
	{
		public DateTimeLogFormatter()
		{
		}

		#region ILogFormatter Members
		public string Format(LogRecord record)
		{
			if(record.Ex == null)
			{
				return String.Format("[{0} {1}] {2}", DateTime.Today.ToShortDateString(), DateTime.Now.ToShortTimeString(), record.Message);
			}
			else
			{
				return String.Format("[{0} {1}] {2}\n{3}", DateTime.Today.ToShortDateString(), DateTime.Now.ToShortTimeString(), record.Message, record.Ex.ToString());
			}
		}
		#endregion
	}
}
