/*
 * Event data holding a progress value, description and type. The two-argument constructor sets
 * only the value and description, so ProgressType stays zero.
 */
using System;

namespace ZALLAFEN.Core.Engine.EventObjects
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs()
        {
        }

        public ProgressEventArgs(int value, String description)
        {
            this.ProgressValue = value;
            this.ProgressDescription = description;
        }

        public int ProgressType { get; set; }
        public int ProgressValue { get; set; }
        public String ProgressDescription { get; set; }
    }

}
