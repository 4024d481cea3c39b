/*
 * Progress snapshot of a framed transfer: bytes done out of total.
 */
using System;

namespace Ellano.Core.Engine
{
    public class SocketDataEvent
    {
        public SocketDataEvent(long bytesDone, long totalBytes)
        {
            this.Done = bytesDone;
            this.Total = totalBytes;
        }

        /// <summary>
        /// Rounded to a whole percent; 8192 of 16384 gives 50.
        /// </summary>
        public decimal Percentage
        {
            get
            {
                return Convert.ToDecimal(Math.Round(Convert.ToDouble(Done) / Total * 100));
            }
        }
        public long Done { get; set;}

        public long Total {get;set;}
    }
}
