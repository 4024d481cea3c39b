/*
 * Event data that pairs an exception with a PreString text, both set by the constructor.
 */
using System;

namespace ZALLAFEN.Core.Engine.EventObjects
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(String preString, Exception exception)
        {
            this.PreString = preString;
            this.Exception = exception;
        }

        public Exception Exception { get; set; }
        public String PreString { get; set; }
    }

}
