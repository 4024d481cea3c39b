/*
 * Delegate signature for passing a progress update as ProgressEventArgs.
 */
namespace ZALLAFEN.Core.Engine.Interfaces
{
    using ZALLAFEN.Core.Engine.EventObjects;
    
    public delegate void UpdateDelegate(ProgressEventArgs e);
}
