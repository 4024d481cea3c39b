/*
 * A sequential-layout struct of six pointer-sized fields, meant to be marshaled to and from native
 * memory.
 */
using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;

namespace ZALLAFEN.Core.Engine.Utilities
{
    /// <summary>
    /// Basic process information, including the parent process id
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct ParentProcessUtilities
    {
        internal IntPtr Reserved1;
        internal IntPtr PebBaseAddress;
        internal IntPtr Reserved2_0;
        internal IntPtr Reserved2_1;
        internal IntPtr UniqueProcessId;
        /// <summary>
        /// Field order and pointer widths must stay as they are, because marshaling maps fields by
        /// position. Per the type summary, this last field holds the parent process id.
        /// </summary>
        internal IntPtr InheritedFromUniqueProcessId;
    }
}
