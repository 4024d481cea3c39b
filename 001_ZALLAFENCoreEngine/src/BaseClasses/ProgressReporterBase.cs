/*
 * Holds the progress state of an operation in one shared ProgressEventArgs object, read and
 * written through Value, ProgressType and Description. It also keeps the caller's argument array
 * and IProgressEvent control for subclasses. Subclasses decide how updates and closing reach the
 * control. The base versions only copy values into the shared state.
 */
using System;

using ZALLAFEN.Core.Engine.Interfaces;
using ZALLAFEN.Core.Engine.EventObjects;

namespace ZALLAFEN.Core.Engine.BaseClasses
{
    public abstract class ProgressReporterBase
    {
        protected ProgressEventArgs progObject = new ProgressEventArgs();
        protected object[] args;
        protected IProgressEvent progressControl;
        
        protected ProgressReporterBase(int type, object[] parms, IProgressEvent control)
        {
            // The constructor replaces the field's initial object, so ProgressType starts out as
            // the given type.
            progObject = new ProgressEventArgs() { ProgressType = type };
            this.progressControl = control;
            this.args = parms;
        }

        public virtual void UpdateProgress(ProgressEventArgs e)
        {
            progObject.ProgressDescription = e.ProgressDescription;
            progObject.ProgressValue = e.ProgressValue;
            progObject.ProgressType = e.ProgressType;
        }

        /// <summary>
        /// This overload stamps the reporter's current ProgressType onto the new args, so the copy
        /// in the other overload leaves the type unchanged.
        /// </summary>
        public virtual void UpdateProgress(int value, String desc)
        {
            var p = new ProgressEventArgs(value, desc) { ProgressType = this.ProgressType };
            this.UpdateProgress(p);
        }

        public virtual void Complete()
        {

        }

        /// <summary>
        /// Subclasses must supply closing; the base class never calls it.
        /// </summary>
        public abstract void CloseProgress(ProgressCloseEventArgs e);

        public virtual Int32 Value { 
            get { return this.progObject.ProgressValue; }
            set { this.progObject.ProgressValue = value; }
        }
        public virtual Int32 ProgressType { 
            get { return this.progObject.ProgressType; }
            set { this.progObject.ProgressType = value; }
        }

        public virtual String Description { 
            get { return this.progObject.ProgressDescription; }
            set { this.progObject.ProgressDescription = value; }
        }

        public virtual object[] Args { 
            get { return this.args; }
            set { this.args = value; }
        }

    }
}
