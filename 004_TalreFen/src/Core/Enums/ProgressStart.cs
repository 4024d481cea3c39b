namespace TalreFen.Core.Enums
{
    /// <summary>
    /// Slots of the instruction that starts a file transfer.
    /// </summary>
    public enum ProgressStart
    {
        BlockSize
    }
}
