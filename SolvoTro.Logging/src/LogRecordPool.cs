using System;
using System.Diagnostics;
using System.Collections;

namespace SolvoTro.Logging
{
	/// <summary>
	/// A fixed-size shared pool that starts with 10 records. Release discards records beyond
	/// PoolSize, so the pool never holds more than that.
	/// </summary>
	public class LogRecordPool
	{
		private readonly static LogRecordPool _Instance = new LogRecordPool();
		public static LogRecordPool Instance
		{
			get
			{
				return LogRecordPool._Instance;
			}
		}
		
		private ArrayList _Pool;
		private int _PoolSize;

		//prevent people from making more than one
		private LogRecordPool()
		{
            _Pool = new ArrayList();
            _PoolSize = 10;
			for(int i=0; i<_PoolSize; ++i)
			{
				this.Release(new LogRecord());
			}
		}

		public int PoolSize
		{
			get
			{
				return _PoolSize;
			}
			set
			{
				// Shrinking the pool only lowers the cap; extra records fade out as Release
				// rejects them. Growing it adds new records outside the lock.
				int morePool = 0;
				lock(_Pool.SyncRoot)
				{
					if(value > _PoolSize)
					{
						morePool = value - _PoolSize;
					}
					_PoolSize = value;
				}

				//add more to pool if necessary
				if(morePool > 0)
				{
					for(int i=0; i<morePool; ++i)
					{
						this.Release(new LogRecord());
					}
				}
			}
		}

		/// <summary>
		/// Acquire a LogRecord from the pool. This is currently
		/// just a wrapper around a list of records.
		/// </summary>
		public LogRecord Acquire()
		{
            LogRecord rec = null;
            lock(_Pool.SyncRoot)
            {
                try
                {
                    // A single wait for up to 5 s. If the pool is still empty afterwards, the
                    // index access throws, is caught, and null is returned.
                    if( _Pool.Count == 0 )
                        System.Threading.Monitor.Wait(_Pool.SyncRoot, 5000);

                    rec = _Pool[0] as LogRecord;
                    _Pool.RemoveAt(0);
                }
                catch(Exception)
                {
                    Debug.WriteLine("Acquire on LogPool exception!");
                }
            }
			return rec;
		}
		/// <summary>
		/// Return a LogRecord to the pool.
		/// </summary>
		public void Release(LogRecord rec)
		{
            lock(_Pool.SyncRoot)
            {
                // A record returned when the pool is already full is discarded instead of being
                // pooled.
                if(_Pool.Count < _PoolSize)
                {
                    _Pool.Add(rec);
                    System.Threading.Monitor.Pulse(_Pool.SyncRoot);
                }
            }
		}
	}
}
