using System.Configuration;
using System.Xml;

namespace SolvoTro.Logging
{
	/// <summary>
	/// Configuration section handler. Create passes the whole section to LogManager.Configure, and
	/// the handler itself carries no state.
	/// </summary>
	public class LoggingConfig: IConfigurationSectionHandler
	{
        private static string SECTION_NAME = "solvotro.config/logging";
        public static string ConfigSectionName
        {
            set
            {
                // Must be set before the first Instance read. The configuration system caches the
                // section object after it is first loaded.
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
