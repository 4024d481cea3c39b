/*
 * An enumeration with a single member, BlockSize, whose value is zero.
 */
namespace TalreFen.Core.Enums
{
    public enum ProgressStart
    {
        BlockSize
    }
}
