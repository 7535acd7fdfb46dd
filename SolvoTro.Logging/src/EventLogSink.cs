/*
 * Writes records to the Windows event log under a configured source. Configure reads eventSource
 * and logName after the base settings, creates the source in that log when it does not yet exist,
 * and throws ArgumentNullException naming whichever parameter is missing. Log applies the filters,
 * formats the record when a Formatter is set, and writes only if the source exists; otherwise the
 * record is dropped silently.
 */
using System;
using System.Xml;
using SolvoTro.Util.Xml;
using System.Diagnostics;

namespace SolvoTro.Logging
{
	public class EventLogSink:BaseLogSink
	{
        private string _EventSource;
        public string EventSource
        {
            get
            {
                return _EventSource;
            }
            set
            {
                _EventSource = value;
            }
        }

        private string _LogName;
        public string LogName
        {
            get
            {
                return _LogName;
            }
            set
            {
                _LogName = value;
            }
        }

		public EventLogSink():base()
		{
		}

		#region ILogSink Members
		public override void Log(LogRecord record)
		{
			if(!this.ApplyFilters(record))
			{
				return;
			}

			string strMsg = null;

			if(this.Formatter != null)
			{
				strMsg = this.Formatter.Format(record);
			}
			else
			{
				strMsg = record.Message;
			}
            // Checked on every record, so a source created later starts receiving entries without
            // reconfiguring.
            if(EventLog.SourceExists(EventSource))
            {
                EventLog.WriteEntry(EventSource, strMsg);
            }
		}
		#endregion

		#region IConfigurationHandler Members
		public override void Configure(XmlElement eLog)
		{
			base.Configure (eLog);

			            //read the Eventlog-sink specific configuration
            //level and format are read in the base class.
            foreach(XmlNode child in eLog.ChildNodes)
            {
                // Every child node is visited, not only elements, and a later element with the
                // same name overwrites the earlier value.
                string strNodeValue = PathUtils.GetNodeValue(child);
                if(child.Name.Equals("eventSource"))
                {
                    EventSource = strNodeValue;
                }
                else if(child.Name.Equals("logName"))
                {
                    LogName = strNodeValue;
                }
            }

            //now check that the sink source is created.
            if(EventSource != null && LogName != null)
            {
                if(!EventLog.SourceExists(EventSource))
                {
                    try
                    {
                        // Creating a source usually needs administrative rights; a failure is only
                        // traced, and Log then drops entries until the source exists.
                        EventLog.CreateEventSource(EventSource, LogName);	
                    }
                    catch(Exception)
                    {
                        Trace.WriteLine("Failed to create event source: "+EventSource+" with log name="+LogName);
                    }
                }
                else
                {
                    Console.WriteLine("WARNING: EventSource ("+EventSource+") already exists.");
                }
            }
            else
            {
                throw new ArgumentNullException(EventSource == null ?"eventSource":"logName","EventLogSink requires both the eventSource and the logName parameters.");
            }
		}
		#endregion
	}
}
