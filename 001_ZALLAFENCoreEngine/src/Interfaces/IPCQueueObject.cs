/*
 * Contract for objects whose work starts with one parameterless Process call.
 */
namespace ZALLAFEN.Core.Engine.Interfaces
{
    public interface IPCQueueObject
    {
        void Process();
    }
}
