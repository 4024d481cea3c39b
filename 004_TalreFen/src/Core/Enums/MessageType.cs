/*
 * Numbers message kinds in two ranges, 0 to 5 and 20 to 24, with every value set explicitly.
 */
using System;

namespace TalreFen.Core.Enums
{
    public enum MessageType
    {
        Info = 0,
        Error = 1,
        Question = 2,
        Progress = 3,
        TransferProgress=4,
        ErrorRevert = 5,
        ClearStatus = 20,
        InfoStatus = 21,
        ErrorStatus = 22,
        ErrorRevertStatus = 23,
        ErrorUnique = 24
    }
}
