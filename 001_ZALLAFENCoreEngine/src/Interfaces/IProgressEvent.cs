/*
 * Contract exposing settable update and close callbacks, the pair ProgressReporterBase keeps as
 * its progress control.
 */
namespace ZALLAFEN.Core.Engine.Interfaces
{
    using ZALLAFEN.Core.Engine.EventObjects;

    public delegate void CloseDelegate(ProgressCloseEventArgs e);
    
    public interface IProgressEvent
    {
        UpdateDelegate OnUpdateProgress { get; set; }
        CloseDelegate OnCloseProgress { get; set; }
    }
}
