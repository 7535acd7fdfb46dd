using System;
using System.Xml;
using SolvoTro.Util.Xml;

namespace SolvoTro.Logging
{
	/// <summary>
	/// Writes formatted messages to stdout, or to stderr when "useStdErr" is "true" in any case.
	/// </summary>
	public class ConsoleLogSink:BaseLogSink
	{
        private bool _UseStdErr;

		public ConsoleLogSink():base()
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

            if(_UseStdErr)
            {
                Console.Error.WriteLine(strMsg);
            }
            else
            {
                Console.Out.WriteLine(strMsg);
            }
		}
		#endregion

		#region IConfigurationHandler Members
		public override void Configure(XmlElement eLog)
		{
			base.Configure (eLog);
						
            //read the console-sink specific configuration
            //level and format are read in the base class.
            foreach(XmlNode child in eLog.ChildNodes)
            {
                string strNodeValue = PathUtils.GetNodeValue(child);
                // Every child node is visited here, not only elements. An empty value leaves stdout.
                if(child.Name.Equals("useStdErr") && strNodeValue != null && strNodeValue.ToLower().Trim().Equals("true"))
                {
                    _UseStdErr = true;
                }
            }
        }
		#endregion
	}
}
