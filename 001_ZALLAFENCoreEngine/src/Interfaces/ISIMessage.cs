/*
 * Contract for messages that carry an error as ErrorEventArgs.
 */
namespace ZALLAFEN.Core.Engine.Interfaces
{
    using ZALLAFEN.Core.Engine.EventObjects;
    

    public interface ISIMessage
    {
        ErrorEventArgs Error { get; set; }
    }
}
