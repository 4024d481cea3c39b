/*
 * Carries an exception and an AutoCloseOnSuccess flag to ProgressReporterBase.CloseProgress and to
 * CloseDelegate callbacks.
 */
using System;

namespace ZALLAFEN.Core.Engine.EventObjects
{
    public class ProgressCloseEventArgs : EventArgs
    {
        public ProgressCloseEventArgs(Exception exception, Boolean autoClose)
        {
            this.Exception = exception;
            this.AutoCloseOnSuccess = autoClose;
        }

        public Exception Exception { get; set; }
        public Boolean AutoCloseOnSuccess { get; set; }
    }

}
