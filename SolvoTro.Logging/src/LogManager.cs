/*
 * Keeps a process-wide registry that maps names to LogHandler objects. Configure fills it from
 * XML, and the static Log and CanLog helpers read from it. Each static call resolves its handler
 * through Instance, which first touches LoggingConfig.Instance, then looks up the name under a
 * lock on the dictionary. An unknown name makes Log a silent no-op and makes CanLog return false.
 * SimpleTraceListener sends trace output through the same lookup at DEBUG level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml;

namespace SolvoTro.Logging
{
	public class LogManager : MarshalByRefObject
	{
		static LogManager()
		{
			LogManager._instance = new LogManager();
            LoggingConfig config = LoggingConfig.Instance;
		}

        /// <summary>
        /// Every read and write locks on this dictionary itself, so registration and lookup from
        /// different threads do not interleave.
        /// </summary>
        Dictionary<string, LogHandler> _hashHandlers = new Dictionary<string, LogHandler>();
		private LogManager()
		{
		}

		public LogHandler GetHandler(string strName)
		{
            lock (_hashHandlers)
            {
                // An unregistered name yields null rather than an exception, and the static
                // helpers check for it.
                return _hashHandlers.ContainsKey(strName) ? _hashHandlers[strName] : null;
            }
		}

		public void AddHandler(string strName, LogHandler handler)
		{
            lock (_hashHandlers)
            {
                // Indexer assignment replaces any handler already registered under the same name
                // instead of throwing on a duplicate.
                _hashHandlers[strName] = handler;
            }
		}

        public ICollection<string> GetLoggerNames()
        {
            lock (_hashHandlers)
            {
                // The keys are copied into a new list while the lock is held, so the caller can
                // enumerate the result after release without seeing later additions.
                List<string> names = new List<string>();
                foreach (string name in _hashHandlers.Keys)
                {
                    names.Add(name);
                }
                return names;
            }
        }

		public static void Log(string strHandler, int iLevel, string strMsg)
		{
			LogHandler handler = Instance.GetHandler(strHandler);
			if (handler != null)
				handler.Log(iLevel, strMsg);
		}

		public static void Log(string strHandler, int iLevel, string strMsg, object objData)
		{
			LogHandler handler = Instance.GetHandler(strHandler);
			if (handler != null)
				handler.Log(iLevel, strMsg, objData);
		}

        public static bool CanLog(string strHandler, int iLevel)
        {
            LogHandler handler = Instance.GetHandler(strHandler);
            return handler != null && handler.CanLog(iLevel);
        }

		public static void Log(string strHandler, int iLevel, string strMsg, Exception ex)
		{
			LogHandler handler = Instance.GetHandler(strHandler);
			if (handler != null)
				handler.Log(iLevel, strMsg, ex);
		}

        public static LogManager Instance
        {
            get
            {
                // Any exception from LoggingConfig.Instance is discarded, so callers still receive
                // the manager.
                try
                {
                    LoggingConfig config = LoggingConfig.Instance;
                }
                catch (Exception)
                {
                }
                return _instance;
            }
        }
		public static void Configure(XmlElement eConfig)
		{
            XmlNodeList nlHandlers = eConfig.SelectNodes("logHandler");
            // The relative XPath selects only direct child elements named logHandler.
            foreach (XmlElement eHandler in nlHandlers)
            {
                // The handler is built before the name is checked, so an unnamed element still
                // runs LogHandler.Configure before the exception is thrown.
                LogHandler handler = LogHandler.Configure(eHandler);

                string sHandlerName = eHandler.GetAttribute("name");
                if (sHandlerName == null || sHandlerName.Length == 0)
                    throw new XmlException("logHandler element requires a name attribute.", null);

                LogManager.Instance.AddHandler(sHandlerName, handler);
            }

        }

		private static LogManager _instance;
	}

    /// <summary>
    /// Forwards all trace text to the named handler at Level.DEBUG; Write and WriteLine are treated
    /// alike, so no line break is added.
    /// </summary>
    public class SimpleTraceListener : TraceListener
    {
        private string _Handler;

        public SimpleTraceListener(string handler)
        {
            _Handler = handler;
        }

        public override void Write(string str)
        {
            LogManager.Log(_Handler, Level.DEBUG, str);
        }

        public override void WriteLine(string str)
        {
            LogManager.Log(_Handler, Level.DEBUG, str);
        }
    }
}
