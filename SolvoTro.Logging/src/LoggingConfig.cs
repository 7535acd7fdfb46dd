using System.Configuration;
using System.Xml;

namespace SolvoTro.Logging
{
	/// <summary>
	/// Configuration section handler. The first Create passes the whole section to
	/// LogManager.Configure; the handler itself carries no other state.
	/// </summary>
	public class LoggingConfig: IConfigurationSectionHandler
	{
        private static string SECTION_NAME = "solvotro.config/logging";
        private static bool _Configured;
        public static string ConfigSectionName
        {
            set
            {
                // Must be set before the first Instance read. The section is applied once per
                // process.
                LoggingConfig.SECTION_NAME = value;
            }
        }
        
        public static LoggingConfig Instance
        {
            get
            {
                return (LoggingConfig)ConfigurationSettings.GetConfig(SECTION_NAME);
            }
        }

		public LoggingConfig()
		{
		}

		#region IConfigurationSectionHandler Members
		public object Create(object parent, object configContext, System.Xml.XmlNode section)
		{
            // Mono's configuration system runs Create on every read of the section, and
            // LogManager.Configure reads it again; only the first call configures.
            lock(typeof(LoggingConfig))
            {
                if(_Configured)
                    return this;
                _Configured = true;
            }
            LogManager.Configure(section as XmlElement);

            return this;
        }
		#endregion

        public LogManager Manager
        {
            get 
            {
                return LogManager.Instance;
            }
        }
    }
}
