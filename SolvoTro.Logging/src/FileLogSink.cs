/*
 * Writes formatted records to a text file whose name comes from a pattern with date tokens and a
 * rotating "%u" index, and moves to a new file daily, on a size limit or at startup. The
 * constructors or Configure set the pattern and options; the constructors taking rotation flags,
 * or else the first Publish, call OpenLogFile, which finds the most recently written matching file
 * and either appends to it or advances the index and truncates the next file. Publish checks the
 * rotation conditions before each write, and Rotate closes and optionally gzips the current file
 * and opens the next one. Writer state is guarded by locking the sink instance.
 */
using System;
using System.IO;
using System.Xml;
using SolvoTro.Util.Xml;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.GZip;

namespace SolvoTro.Logging
{
	public class FileLogSink:BaseLogSink
	{
		//output stream for the log file
		private StreamWriter _writerCurrentLog = null;
		/// <summary>
		/// The file currently written, kept for size checks and for compression on rotation.
		/// </summary>
		private FileInfo _currentFile = null;
		// The day the current file was started: its creation time when appended to, else the time
		// it was truncated, since a reused file name may keep its old creation time.
		private DateTime _dtCurrentStarted;

        #region properties
        private string _strFileName;
        public string LogFileName 
        {
            get
            {
                return _strFileName;
            }
            set
            {
                _strFileName = value;
            }
        }
        private string _strFilePath;
        public string LogFilePath
        {
            get
            {
                return _strFilePath;
            }
            set
            {
                _strFilePath = value;
            }
        }
        /// <summary>
        /// Used only when LimitLogFileSize is true.
        /// </summary>
        private long _lMaxLogSizeBytes = 5248000; //default about 5MB
        public long MaxLogFileSize
        {
            get
            {
                return _lMaxLogSizeBytes;
            }
            set
            {
                _lMaxLogSizeBytes = value;
            }
        }
        private bool _bRotateOnStartup;
        public bool RotateOnStartup
        {
            get
            {
                return _bRotateOnStartup;
            }
            set
            {
                _bRotateOnStartup = value;
            }
        }
        private bool _bRotateDaily;
        public bool RotateDaily
        {
            get
            {
                return _bRotateDaily;
            }
            set
            {
                _bRotateDaily = value;
            }
        }
        private bool _bRotateOnSize;
        public bool LimitLogFileSize
        {
            get
            {
                return _bRotateOnSize;
            }
            set
            {
                _bRotateOnSize = value;
            }
        }
        private bool _bCompressOnRotate;
        public bool CompressAfterRotate
        {
            get
            {
                return _bCompressOnRotate;
            }
            set
            {
                _bCompressOnRotate = value;
            }
        }
        /// <summary>
        /// Number of "%u" indexes cycled through; after index MaxNumLogFiles-1 the next rotation
        /// reuses 0 and overwrites that file.
        /// </summary>
        private int _nMaxLogFiles = 10;
        public int MaxNumLogFiles
        {
            get
            {
                return _nMaxLogFiles;
            }
            set
            {
                _nMaxLogFiles = value;
            }
        }

        #endregion

		public FileLogSink():base()
		{
        }

        /// <summary>
        /// Sets only the path and pattern; the file is opened by the first Publish, which uses
        /// whatever rotation flags are set by then.
        /// </summary>
        public FileLogSink(string strPath, string strFileName)
        {
            _strFileName = strFileName;
            _strFilePath = strPath;
        }

        /// <summary>
        /// Opens the file at once, so settings changed afterwards apply only from the next rotation
        /// on.
        /// </summary>
        public FileLogSink(string strPath, string strFileName, bool bRotateDaily, bool bRotateOnStartup):this(strPath, strFileName)
        {
            _bRotateDaily = bRotateDaily;
            _bRotateOnStartup = bRotateOnStartup;

            OpenLogFile(!bRotateOnStartup);
        }

        /// <summary>
        /// Size rotation is enabled by this constructor, by setting LimitLogFileSize, or by
        /// "maxSize" in Configure.
        /// </summary>
        public FileLogSink(string strPath, string strFileName, bool bRotateDaily, bool bRotateOnStartup, long lMaxSize):this(strPath, strFileName, bRotateDaily, bRotateOnStartup)
        {
	        // Set after the chained constructor has already opened the file, so the limit takes
	        // effect from the first Publish on.
	        _bRotateOnSize = true;
			_lMaxLogSizeBytes = lMaxSize;
        }

        /// <summary>
        /// Values are compared exactly, so only lower-case "true" turns on startup, daily or
        /// compress rotation. Configure does not open the file itself.
        /// </summary>
        public override void Configure(XmlElement eLog)
        {
            base.Configure (eLog);

            //read the file-sink specific configuration
            //level and format are read in the base class.
            foreach(XmlNode child in eLog)
            {
                if(child.NodeType == XmlNodeType.Element)
                {
                    XmlElement childElement = (XmlElement)child;
                    string strChildValue = PathUtils.GetNodeValue(childElement);
                    if(childElement.Name == "path")
                    {
                        LogFilePath = strChildValue;     
                    }
                    else if(childElement.Name == "name")
                    {
                        LogFileName = strChildValue;
                    }
                    else if(childElement.Name == "startup")
                    {
                        RotateOnStartup = strChildValue == "true";
                    }
                    else if(childElement.Name == "maxLog")
                    {
                        try
                        {
                            // A missing or non-numeric maxLog throws XmlException and ends
                            // configuration.
                            MaxNumLogFiles = Int32.Parse(strChildValue);
                        }
                        catch(Exception)
                        {
                            throw new XmlException("Invalid format for maxLog: arg="+strChildValue);
                        }
                    }
                    else if(childElement.Name == "daily")
                    {
                        RotateDaily = strChildValue == "true";
                    }
                    else if(childElement.Name == "maxSize")
                    {
                        try
                        {
                            // A trailing K, M or G in either case multiplies by 1024, 1048576 or
                            // 1073741824, e.g. "10M" gives 10485760 bytes and "512" gives 512. A
                            // one-character value is parsed as a plain number. A bad or missing
                            // value is traced and leaves size rotation as it was.
                            long lMultiplier = 1;
                            if(strChildValue.Length>1)
                            {
                                char ch = strChildValue[strChildValue.Length-1];
                                if(ch == 'M' || ch == 'm')
                                {
                                    lMultiplier = 1024*1024;
                                    strChildValue = strChildValue.Substring(0,strChildValue.Length-1);
                                }
                                else if(ch == 'G' || ch == 'g')
                                {
                                    lMultiplier = 1024*1024*1024;
                                    strChildValue = strChildValue.Substring(0,strChildValue.Length-1);
                                }
                                else if(ch == 'K' || ch == 'k')
                                {
                                    lMultiplier = 1024;
                                    strChildValue = strChildValue.Substring(0,strChildValue.Length-1);
                                }
                            }
                            MaxLogFileSize = Int64.Parse(strChildValue) * lMultiplier;
                            LimitLogFileSize = true;
                        }
                        catch(Exception)
                        {
                            System.Diagnostics.Trace.WriteLine("Invalid format for MaxLogSize: value="+strChildValue);
                        }
                    }
                    else if(childElement.Name=="compress")
                    {
                        CompressAfterRotate = strChildValue == "true";
                    }
                }
            }
		}

		public override void Log(LogRecord record)
		{
			if(!ApplyFilters(record))
			{
				return;
			}

			string strRecMsg = null;

			if(Formatter != null)
			{
				strRecMsg = Formatter.Format(record);
			}
			else
			{
				strRecMsg = record.Message;
			}

            Publish (strRecMsg);
		}

        protected virtual void Publish(string strMsg)
        {
			// The first write opens the file as the constructor does: it appends unless
			// RotateOnStartup is set, which advances the "%u" index and truncates the target.
			lock(this)
			{
				//first check if logging to us is ok
				if(_writerCurrentLog == null)
				{
                    //this happens the first time something is logged
                    //or if there is some sort of problem with it.
					try 
					{ 
						// The lock is held across OpenLogFile, which takes it again, as Monitor
						// allows. A failure is rethrown with RemoveLogSink true, so LogHandler
						// drops this sink.
						OpenLogFile(!_bRotateOnStartup);
					}
					catch(Exception ex)
					{
						throw new InvalidLogSinkException("FileLogSink is no longer valid for writing because: "+ex.ToString(), true);
					}
				}
				else
				{
					if(_bRotateDaily)
					{
						// Compares the calendar day the file was started with today, so the first
						// record after midnight triggers rotation; the notice goes into the old
						// file before it is closed.
						if(_dtCurrentStarted.Date != DateTime.Now.Date)
						{
							//then rotate the file
							_writerCurrentLog.WriteLine("[Log daily rotation triggers on "+DateTime.Now.ToShortDateString()+" at "+DateTime.Now.ToLongTimeString()+"]");
							Rotate();
						}
					}

					if(_bRotateOnSize)
					{
						// FileInfo caches Length, so it is refreshed to see the bytes written.
						this._currentFile.Refresh();
						// Checked before writing, so a file can pass the limit by one message plus
						// the notice, e.g. limit 1000 and 990 bytes written with a 50-byte message
						// leave 1040 bytes, and the next write rotates.
						if(this._currentFile.Length >= this.MaxLogFileSize)
						{
							_writerCurrentLog.WriteLine("[Log size limit reached on "+DateTime.Now.ToShortDateString()+" at "+DateTime.Now.ToLongTimeString()+"]");
							Rotate();
						}
					}
				}

				// Flushed after every line, so the next size check sees all written bytes.
				_writerCurrentLog.WriteLine(strMsg);
				_writerCurrentLog.Flush();
			}
		}

        /// <summary>
        /// Turns the name pattern into a literal file name and a regex, finds the matching file
        /// written most recently, chooses the "%u" index, then replaces any open writer with one on
        /// the chosen file. bAppend true keeps the latest file's index; false moves to the next
        /// index modulo MaxNumLogFiles and truncates that file.
        /// </summary>
        private void OpenLogFile(bool bAppend)
        {
            //construct a regex pattern from our file-name. This is used for finding the
            //file with the latest write.
            string strLogRegEx = "";
            string strLogName = ""; 
            DateTime now = DateTime.Now;
            // Example: "app%u.log" yields the regex "app(?<uid>[0-9]+)\.log" and the name
            // "app%u.log". Date tokens insert the current year, month, day or day of year into
            // both strings alike, with a leading zero below 10 for all but the year. A "%" before
            // an unknown letter is dropped along with it, and a final "%" stays literal.
            for(int i=0; i<_strFileName.Length; ++i)
            {
                char ch = _strFileName[i];
                if(ch == '%' && (i+1)<_strFileName.Length)
                {
                    char nextCh = _strFileName[++i];
                    switch(nextCh)
                    {
                        case 'D': //full file date: YYYYMMDD
                            strLogRegEx+=now.Year; 
                            strLogName+=now.Year; 
                            if(now.Month < 10) { strLogRegEx+='0'; strLogName+='0'; }
                            strLogRegEx+=now.Month; 
                            strLogName+=now.Month;
                            if(now.Day < 10) { strLogRegEx+='0'; strLogName+='0'; }
                            strLogRegEx+=now.Day; 
                            strLogName+=now.Day;
                            break;
                        case 'd': //day only
                            if(now.Day < 10) 
                            { 
                                strLogRegEx+='0'; 
                                strLogName+='0'; 
                            }
                            strLogRegEx+=now.Day;
                            strLogName+=now.Day;
                            break;
                        case 'u': //uniquely numbered file name with up to maxLog # 
                            strLogRegEx += @"(?<uid>[0-9]+)";
                            strLogName += "%u";
                            break;
                        case 'y': //year only
                            strLogRegEx+=now.Year;
                            strLogName+=now.Year;
                            break;
                        case 'm': //month only
                            if(now.Month < 10) 
                            { 
                                strLogRegEx+='0'; 
                                strLogName+='0'; 
                            }
                            strLogRegEx+=now.Month;
                            strLogName+=now.Month;
                            break;
                        case 'j': //julian day only
                            if(now.DayOfYear < 10) 
                            { 
                                strLogRegEx+='0'; 
                                strLogName+='0'; 
                            }
                            strLogRegEx+=now.DayOfYear;
                            strLogName+=now.DayOfYear;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // Only these three characters are escaped; others reach the regex as written,
                    // and the regex is unanchored, so any file name containing a match counts.
                    if(ch == '.' || ch == '*' || ch == '+')
                    {
                        strLogRegEx+='\\';
                    }
                    strLogRegEx+=ch;
                    strLogName+=ch;
                }
            }

            //now check that we have a valid path
            DirectoryInfo dir = null;
            FileInfo[] files = null;
            try
            {
                // A null path means the working directory; a missing directory is created, and a
                // failure there reaches the handler below as DirectoryNotFoundException.
                if(_strFilePath == null)
                {
                    dir = new DirectoryInfo(".");
                }
                else
                {
                    dir = new DirectoryInfo(_strFilePath);
                    //if it doesn't exist, try to create it!
                    if(!dir.Exists)
                    {
                        try
                        {
                            dir.Create();
                        }
                        catch(Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("Failed to create directory path="+_strFilePath);
                            throw new DirectoryNotFoundException("Failed to create directory", ex);
                        }
                    }
                }

                //get all file entries in directory
                files = dir.GetFiles();
            }
            catch(DirectoryNotFoundException)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: Failed to read directory: '"+_strFilePath+"'");
                System.Diagnostics.Trace.WriteLine("WARNING: Defaulting to local directory.");

                //default to local directory     
                _strFilePath = ".";
                try
                {
                    dir = new DirectoryInfo(".");
                    files = dir.GetFiles();
                }
                catch(Exception)
                {
                    System.Diagnostics.Trace.WriteLine("Failed to open local directory for log file.");
                    throw new InvalidLogSinkException("FileLogSink is not configured correctly for path="+_strFilePath+" and file="+_strFileName, true);
                }
            }

            //create regex to find files that match our pattern, and then find the one
            //with the latest write time.
            Regex logFilePattern = new Regex(strLogRegEx);
            FileInfo maxFile = null;
            int maxID = -1;
            foreach(FileInfo tempFile in files)
            {
                DateTime writeTime = tempFile.LastWriteTime;
                Match matchitem = logFilePattern.Match(tempFile.Name);
                if(matchitem.Success)
                {
                    // Only the most recently written match counts, and its uid group gives the
                    // index. Without "%u" in the pattern the group is empty, so parsing fails, is
                    // traced, and maxID keeps its previous value.
                    if(maxFile == null || writeTime > maxFile.LastWriteTime)
                    {
                        string strID = matchitem.Groups["uid"].Value;
                        maxFile = tempFile;
                        try
                        {
                            maxID = Int32.Parse(strID);
                        }
                        catch(Exception)
                        {
                            System.Diagnostics.Trace.WriteLine("ERROR: Failed to parse ID="+strID);
                            //ignore
                        }
                    }
                }
            }

            if(!bAppend)
            {
                // Example with MaxNumLogFiles 10: a latest file app9.log gives index 0, and no
                // match gives -1+1 = 0. A MaxNumLogFiles of 0 makes this modulo throw
                // DivideByZeroException.
                maxID = (maxID+1)%_nMaxLogFiles;
            }

            // When appending with no matching file, the first index, 0, is used.
            strLogName = strLogName.Replace("%u",Math.Max(maxID,0).ToString());
            //now we have our index to use
            {
                string strFullPath = "";
                // With a null path the name stays relative to the working directory.
                if(_strFilePath != null)
                {
                    strFullPath+=_strFilePath;
                    // The platform's separator, so FileInfo finds the file under Mono too. A path
                    // of "." is used after falling back from an unreadable directory.
                    strFullPath+=Path.DirectorySeparatorChar;
                }
                strFullPath+=strLogName;

                lock(this)
                {
                    //check if we need to clean up our current log
                    if(_writerCurrentLog != null)
                    {
                        _writerCurrentLog.Close();
                        _writerCurrentLog = null;

                        if(CompressAfterRotate)
                        {
                            CompressLog(_currentFile);
                        }
                    }

                    _currentFile = new FileInfo(strFullPath);
                    // bAppend false truncates any existing file at this index, which is how the
                    // oldest rotated log is overwritten.
                    _writerCurrentLog = new StreamWriter(strFullPath,bAppend);
                    // With daily rotation, an appended file created on an earlier day rotates on
                    // its first write today.
                    _dtCurrentStarted = bAppend ? _currentFile.CreationTime : now;
                    // Runs under the same lock; the writer is now set, so Publish runs its
                    // rotation checks and writes this start line.
                    Publish ("[Log started "+now.ToShortDateString()+" "+now.ToLongTimeString()+"]");
                }
            }
        }

        /// <summary>
        /// Called from Publish with the lock already held; it ends by opening the next index with
        /// truncation.
        /// </summary>
        private void Rotate()
        {
            lock(this)
            {
                if(_writerCurrentLog != null)
                {
                    _writerCurrentLog.Flush();
                    _writerCurrentLog.Close();
                }
                _writerCurrentLog = null;

                if(CompressAfterRotate)
                {
                    CompressLog(_currentFile);
                }
            }

            //open a new log
            OpenLogFile(false);
        }

        /// <summary>
        /// Reads the closed log whole into one buffer and writes it through a GZip stream to the
        /// same name plus ".gz"; File.Create overwrites an existing .gz, and the uncompressed file
        /// stays in place.
        /// </summary>
        private void CompressLog(FileInfo fpLog)
        {
            Stream zipFile = new GZipOutputStream(File.Create(fpLog.FullName+".gz"));

            FileStream currFile = fpLog.OpenRead();
            byte[] buf = new byte[currFile.Length];
            int sumLen = 0;
            while(sumLen < currFile.Length)
            {
                int len = currFile.Read(buf,0,(int)(currFile.Length));
                if(len < 1)
                {
                    break;
                }    
            
                zipFile.Write(buf,0,len);
                sumLen+=len;
            }

            //have to make sure everything gets written out.
            zipFile.Close();
            currFile.Close();
        }

        /// <summary>
        /// on finalization close our log file.
        /// </summary>
        ~FileLogSink()
        {
            // Any exception while flushing is swallowed, since one escaping a finalizer ends the
            // process.
            if(_writerCurrentLog != null)
            {
                try
                {
                    _writerCurrentLog.Flush();
                    _writerCurrentLog.Close();
                }
                catch(Exception)
                {
                }
            }
        }
	}
}
