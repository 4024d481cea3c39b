using System;

namespace TalreFen.Core.Enums
{
    /// <summary>
    /// Enumerator for the Server Communication Type
    /// </summary>
    public enum ServerCommsType
    {
        /// <summary>
        /// None means no communication. Types 1 and 2 differ only in whether the call waits for the
        /// UTime cell.
        /// </summary>
        None=0,
        /// <summary>
        /// Communication Without Waiting for the UTime Cell to Appear
        /// </summary>
        Communicate_NoCellArrive = 1,
        /// <summary>
        /// Communication with Waiting for the UTime Cell to Appear
        /// </summary>
        Communicate_CellArrive = 2
    }
}
