/*
 * Numbers the kinds of menu entry from 0 to 4, in order.
 */
namespace TalreFen.Core.Enums
{
    public enum MenuType
    {
        Folder = 0,
        Screen = 1,
        Program = 2,
        Other = 3,
        Root = 4
    }
}
