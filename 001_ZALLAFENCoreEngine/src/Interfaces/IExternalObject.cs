/*
 * Contract for objects that report errors through ErrorOccured and OnError and return an inner
 * object.
 */
using System;

namespace ZALLAFEN.Core.Engine.Interfaces
{
    using ZALLAFEN.Core.Engine.EventObjects;

    public interface IExternalObject
    {
        event EventHandler<ErrorEventArgs> ErrorOccured;
        void OnError(ErrorEventArgs e);

        Object GetBaseObject();

    }

}
