/*
 * Numbers panel update kinds; InfoML shares DateTime's value and Error shares Account's, so each
 * pair compares equal.
 */
using System;

namespace TalreFen.Core.Enums
{
    public enum PanelUpdateType
    {
        Header=0,
        DateTime=1,
        Account=2,
        InfoML=1,
        Error=2,
        TransferProgress=3,
        InfoStatus=21,
        ErrorStatus=22
    }
}
