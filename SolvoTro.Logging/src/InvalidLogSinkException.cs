/*
 * Thrown by a sink that cannot log; when RemoveLogSink is true, LogHandler.Log removes that sink
 * after passing the current record to every sink.
 */
using System;

namespace SolvoTro.Logging
{
	public class InvalidLogSinkException:Exception
	{
        private bool _bRemove;
        public bool RemoveLogSink
        {
            get
            {
                return _bRemove;
            }
            set
            {
                _bRemove = value;
            }
        }

		public InvalidLogSinkException(string strMsg, bool bRemove):base(strMsg)
		{
            this.RemoveLogSink = bRemove;
		}
	}
}
