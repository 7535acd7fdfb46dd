 /*
  * Shared base for log sinks: it keeps an optional formatter and a locked list of filters, and
  * reads the common level, formatter and filter settings from XML. Derived sinks implement Log by
  * calling ApplyFilters first and then the Formatter if one is set, as the console, event log and
  * file sinks do. CanLog answers LogHandler's pre-check from the level filters alone, while
  * ApplyFilters runs every filter on an actual record. Overrides of Configure call it first, so
  * filters and formatter exist before sink-specific settings are read.
  */
 using System;
using System.Collections;
using System.Xml;
using SolvoTro.Util.Xml;
using System.Reflection;

namespace SolvoTro.Logging
{
    public abstract class BaseLogSink:ILogSink
    {
        public BaseLogSink()
        {
        }

        /// <summary>
        /// Null until set or configured, in which case derived sinks log the record's Message
        /// unformatted.
        /// </summary>
        private ILogFormatter _formatter;

        public ILogFormatter Formatter
        {
            // The setter locks the sink instance itself, the same object FileLogSink locks while
            // writing; the getter reads without a lock.
            set
            {
                lock(this)
                {
                    _formatter = value;
                }
            }
            get
            {
                return _formatter;
            }
        }

        #region ILogSink Members

        /// <summary>
        /// Returns true when there are no filters, or when any LogLevelFilter has a LogLevel at or
        /// below iLevel. Other filter types are ignored here, so a list holding only non-level
        /// filters answers false. Example: filters at 10 and 30 with iLevel 20 pass on the first.
        /// </summary>
        public bool CanLog(int iLevel)
        {
            lock(_listFilters.SyncRoot)
            {
                if(_listFilters.Count == 0)
                {
                    //if no filters, assume ok.
                    return true;
                }
                else
                {
                    //can log if one of our filters
                    //specifies the level is ok.
                    foreach(ILogFilter filter in _listFilters)
                    {
                        if(filter is LogLevelFilter)
                        {
                            LogLevelFilter llfilter = (LogLevelFilter)filter;
                            if(llfilter.LogLevel <= iLevel)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion
        
        #region filter management
        /// <summary>
        /// Filters in insertion order; every access locks its SyncRoot, so filters can change while
        /// other threads log.
        /// </summary>
        private ArrayList _listFilters = new ArrayList();

        public void ClearFilters()
        {
            lock(_listFilters.SyncRoot)
            {
                _listFilters.Clear();
            }
        }

        public void AddLogFilter(ILogFilter filter)
        {
            lock(_listFilters.SyncRoot)
            {
                _listFilters.Add(filter);
            }
        }

        public void RemoveLogFilter(ILogFilter filter)
        {
            lock(_listFilters.SyncRoot)
            {
                _listFilters.Remove(filter);
            }
        }

        /// <summary>
        /// Loops through filters. Logging is ok only if every filter passes.
        /// </summary>
        protected bool ApplyFilters(LogRecord rec)
        {
            // An empty list passes every record, and the first refusal ends the loop, so later
            // filters are not consulted.
            lock(_listFilters.SyncRoot)
            {
                foreach(ILogFilter filter in _listFilters)
                {
                    if(!filter.Loggable(rec))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion

        #region ILogSink Members
        public abstract void Log(LogRecord record);

        /// <summary>
        /// Only element children whose value is not null are read; unknown names are ignored so
        /// derived sinks can read their own settings from the same element.
        /// </summary>
        public virtual void Configure(XmlElement eLog)
        {
            //read the basic configuration for Level and Format
            //derived classes are repsonsible for reading any
            //specific configuration.
            foreach(XmlNode child in eLog.ChildNodes)
            {
                if(child.NodeType == XmlNodeType.Element)
                {
                    string strNodeValue = PathUtils.GetNodeValue(child);
                    if(strNodeValue == null)
                    {
                        continue;
                    }

                    if(child.Name.Equals("level"))
                    {
                        int iLevel = Int32.MaxValue;
                        if(strNodeValue == "debug")
                        {
                            iLevel = Level.DEBUG;
                        }
                        else if(strNodeValue == "error")
                        {
                            iLevel = Level.ERROR;
                        }
                        else if(strNodeValue == "info")
                        {
                            iLevel = Level.INFO;
                        }
                        else if(strNodeValue == "all")
                        {
                            iLevel = Level.ALL;
                        }
                        else if(strNodeValue == "none")
                        {
                            iLevel = Level.NONE;
                        }
                        else if(strNodeValue == "warn")
                        {
                            iLevel = Level.WARNING;
                        }
                        else
                        {
                            //hopefully it's just a number
                            try
                            {
                                // Any other text must be an integer, e.g. "15" passes levels 15
                                // and up, which are WARNING and ERROR but not INFO. Anything else
                                // becomes an XmlException that ends configuration.
                                iLevel = Int32.Parse(strNodeValue);
                            }
                            catch(Exception)
                            {
                                throw new XmlException("Invalid format for logging level, expected known string or int-value, but found '"+strNodeValue+"'");
                            }
                        }

                        // Each level element adds another filter. ApplyFilters needs all of them
                        // to pass, so the highest level governs logging, while CanLog passes if
                        // the lowest does.
                        AddLogFilter(new LogLevelFilter(iLevel));
                    }
                    else if(child.Name.Equals("formatter"))
                    {
                        XmlElement formatterElement = child as XmlElement;
                        //look for any assembly reference
                        Type foundType = null;
                        // Failures such as an unloadable assembly, a wrong type or no public
                        // parameterless constructor are traced and skipped, keeping the previous
                        // formatter.
                        try
                        {
                            //find the formatter
                            if(formatterElement.HasAttribute("assembly"))
                            {
                                // With an assembly attribute the type is looked up in that
                                // assembly; otherwise Type.GetType needs an assembly-qualified
                                // name unless the type is in the calling assembly or mscorlib.
                                Assembly asm = Assembly.Load(formatterElement.GetAttribute("assembly"));
                                foundType = asm.GetType(strNodeValue);
                            }
                            else
                            {
                                foundType = Type.GetType(strNodeValue);
                            }

                            //if we found it, then instantiate
                            //and set this object's formatter.
                            if(foundType != null)
                            {
                                ILogFormatter f = (ILogFormatter)Activator.CreateInstance(foundType);
                                this.Formatter = f;
                            }
                        }
                        catch(Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("Failed to add formatter because: "+ex.Message);
                        }
                    }
                    else if(child.Name.Equals("filter"))
                    {
                        XmlElement filterElement = child as XmlElement;
                        //look for any assembly reference
                        Type foundType = null;
                        try
                        {
                            //find the filter
                            if(filterElement.HasAttribute("assembly"))
                            {
                                Assembly asm = Assembly.Load(filterElement.GetAttribute("assembly"));
                                foundType = asm.GetType(strNodeValue);
                            }
                            else
                            {
                                foundType = Type.GetType(strNodeValue);
                            }

                            //if we found it, then instantiate
                            //and add it to this object's filters.
                            if(foundType != null)
                            {
                                // The filter needs a public parameterless constructor and is
                                // appended after any filters read earlier in document order.
                                ILogFilter f = (ILogFilter)Activator.CreateInstance(foundType);
                                AddLogFilter(f);
                            }
                        }
                        catch(Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("Failed to add logging filter because: "+ex.Message);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
