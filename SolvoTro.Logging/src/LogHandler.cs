using System;
using System.Collections;
using System.Threading;
using SolvoTro.Util.Xml;
using System.Reflection;

namespace SolvoTro.Logging
{
    using System.Xml;
	using System.Runtime.Remoting.Lifetime;

	/// <summary>
	/// Utility class for logging. Maintains an ArrayList
	/// of ILogSink objects that can be attached to. In addition
	/// this class provides log creation methods.
	/// </summary>
	public class LogHandler : MarshalByRefObject
	{
	    //container for all sinks
		private ArrayList _listSinks = new ArrayList();
		/// <summary>
		/// Every acquire uses a timeout of 1000 ms. If the timeout expires, ReaderWriterLock throws
		/// ApplicationException, which propagates to the caller.
		/// </summary>
		private ReaderWriterLock _rwlock = new ReaderWriterLock();
		
        /// <summary>
        /// Constructor.
        /// </summary>
		public LogHandler()
		{
		}

		#region Management of ILogSinks
		/// <summary>
		/// Add a sink to our list of sinks.
		/// </summary>
		/// <param name="sink">ILogSink derived class.</param>
		public void AddSink(ILogSink sink)
		{
			_rwlock.AcquireWriterLock(1000);
			try
			{
				_listSinks.Add(sink);
			}
			finally
			{
				_rwlock.ReleaseLock();
			}
		}

		/// <summary>
		/// Remove a sink from our list.
		/// </summary>
		public void RemoveSink(ILogSink sink)
		{
			_rwlock.AcquireWriterLock(1000);
			try
			{
				_listSinks.Remove(sink);
			}
			finally
			{
				_rwlock.ReleaseLock();
			}
		}

		/// <summary>
		/// Remove all sinks from our list.
		/// </summary>
		public void ClearSinks()
		{
			_rwlock.AcquireWriterLock(1000);
			try
			{
				_listSinks.Clear();
			}
			finally
			{
				_rwlock.ReleaseLock();
			}
		}
		#endregion

		#region publishing log records
		/// <summary>
		/// Fans the record out to every sink. A sink that throws InvalidLogSinkException with
		/// RemoveLogSink set is removed after the loop, because the list cannot change during
		/// foreach. Any other exception type propagates and stops the remaining sinks.
		/// </summary>
		private void Log(LogRecord rec)
		{
			_rwlock.AcquireReaderLock(1000);
			try
			{
				//ArrayList of LogSinks that need to be removed
				ArrayList listBadSinks = null;
				foreach(ILogSink sink in _listSinks)
				{
					try
					{
						sink.Log(rec);
					}
					catch(InvalidLogSinkException ex)
					{
						//check if this sink should be removed
						if(ex.RemoveLogSink)
						{
							if(listBadSinks == null)
							{
								listBadSinks = new ArrayList();
							}
							listBadSinks.Add(sink);
						}
					}
				}

				//now check if there are sinks that need to get removed
				if(listBadSinks != null)
				{
					// Upgrading to the writer lock can let other writers run first. Remove on a
					// sink that is already gone does nothing.
					_rwlock.UpgradeToWriterLock(1000);
					foreach(ILogSink sink in listBadSinks)
					{
						_listSinks.Remove(sink);
					}
				}
			}
			finally
			{
				_rwlock.ReleaseLock();
			}
		}

		public void Log(int iLevel, string strMessage)
		{
			// Acquire returns null when the pool stays empty for 5 s. In that case the message is
			// silently dropped.
			LogRecord rec = LogRecordPool.Instance.Acquire();
			if(rec != null)
			{
				try
				{
					rec.Level = iLevel;
					rec.Message = strMessage;
					rec.Data = null;
					rec.Ex = null;
					this.Log(rec);
				}
				finally
				{
					// The record goes back to the pool once all sinks have returned, so sinks must
					// not keep a reference to it.
					LogRecordPool.Instance.Release(rec);
				}
			}
		}

		public void Log(int iLevel, string strMessage, object objData)
		{
			LogRecord rec = LogRecordPool.Instance.Acquire();
			if(rec != null)
			{
				try
				{
					rec.Level = iLevel;
					rec.Message = strMessage;
					rec.Data = objData;
					rec.Ex = null;
					this.Log(rec);
				}
				finally
				{
					LogRecordPool.Instance.Release(rec);
				}
			}
		}

		public void Log(int iLevel, string strMessage, Exception ex)
		{
			LogRecord rec = LogRecordPool.Instance.Acquire();
			if(rec != null)
			{
				try
				{
					rec.Level = iLevel;
					rec.Message = strMessage;
					rec.Data = null;
					rec.Ex = ex;
					Log(rec);
				}
				finally
				{
					LogRecordPool.Instance.Release(rec);
				}
			}
		}

		/// <summary>
		/// Determines if logging is possible.
		/// </summary>
		public bool CanLog(int iLevel)
		{
			// Returns true when any sink's level check passes. An empty handler reports false.
			_rwlock.AcquireReaderLock(1000);
			try
			{
				foreach(ILogSink sink in _listSinks)
				{
					if(sink.CanLog(iLevel))
					{
						return true;
					}
				}
			}
			finally
			{
				_rwlock.ReleaseLock();
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Builds a handler from each "logSink" child. A sink that cannot be created or configured
		/// is skipped and the failure traced; only a missing className throws.
		/// </summary>
		public static LogHandler Configure(XmlElement eConfig)
        {
            LogHandler handler = new LogHandler();

            //each element, like 'logSink' is part of the collection
            //of logging mechanisms.
            XmlNodeList sinks = eConfig.SelectNodes("logSink");
            foreach(XmlElement eSink in sinks)
            {
                string strSinkClassName = null;
                string strSinkAssemblyName = null;
                XmlElement eSinkConfiguration = null;
                foreach(XmlNode child in eSink.ChildNodes)
                {
                    //the current structure that we expect is:
                    //
                    //<config>
                    //  <className assembly='optional'>value</className>
                    //  <config>
                    //     [any child element needed]
                    //  </config>
                    //</config>

                    if(child.Name.Equals("className"))
                    {
                        //get the class name of the sink
                        strSinkClassName = PathUtils.GetNodeValue(child);
                        if(strSinkClassName != null)
                        {
                            strSinkClassName = strSinkClassName.Trim();

                            //look if it's in a different assembly, we need to get the element
                            XmlElement elemChild = child as XmlElement;
                            if(elemChild.HasAttribute("assembly"))
                            {
                                strSinkAssemblyName = elemChild.GetAttribute("assembly").Trim();
                                if(strSinkAssemblyName.Length == 0)
                                {
                                    strSinkAssemblyName = null;
                                }
                            }  
                        }
                    }
                    else if(child.Name.Equals("config"))
                    {
                        //this is any child configuration stuff to hook into the sink.
                        eSinkConfiguration = child as XmlElement;
                    }
                }

                //make sure we have a class name to use.
                if(strSinkClassName == null || strSinkClassName.Length == 0)
                {
                    throw new XmlException("logSink element requires the className element.");
                }

                try
                {
                    //make an instance of our type
                    Type sinkType = null;
                    if(strSinkAssemblyName != null)
                    {
                        Assembly asm = Assembly.Load(strSinkAssemblyName);
                        sinkType = asm.GetType(strSinkClassName);
                    }
                    else
                    {
                        sinkType = Type.GetType(strSinkClassName);
                    }

                    //otherwise try to create it:
                    ILogSink instance = (ILogSink)Activator.CreateInstance(sinkType);
                    if(eSinkConfiguration != null)
                    {
                        instance.Configure(eSinkConfiguration);
                    }
                    handler.AddSink(instance);
                }
                catch(Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Failed to create log sink "+strSinkClassName+": "+ex.Message);
                }
            }

            return handler;
        }
	}
}
