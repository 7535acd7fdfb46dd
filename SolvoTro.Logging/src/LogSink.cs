/*
 * Declares the contracts for a log sink, which receives LogRecord objects, and for the filters and
 * formatter that a sink holds.
 */
using System.Xml;
using SolvoTro.Logging;

namespace SolvoTro.Logging
{
	public interface ILogFilter
	{
		bool Loggable(LogRecord record);
	}

	public interface ILogFormatter
	{
		string Format(LogRecord record);
	}

	public interface ILogSink
	{
		void Log(LogRecord record);

		ILogFormatter Formatter
		{
			get;
			set; 
		}

        void ClearFilters();
        void AddLogFilter(ILogFilter filter);
		void RemoveLogFilter(ILogFilter filter);
		void Configure(XmlElement eLog);

		bool CanLog(int iLevel);
	}
}
