/*
 * Declares the Windows kernel32 GetShortPathName function for managed callers.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace ZALLAFEN.Core.Engine.Utilities
{
    /// <summary>
    /// The caller supplies a StringBuilder with room for bufferSize characters. A zero return means
    /// failure, and because SetLastError is true the error code can be read from
    /// Marshal.GetLastWin32Error.
    /// </summary>
    public class Interop
    {

        /// <summary>
        /// Get the short path (8.3 format) from a long path. Working with short paths can help work around 
        /// problems coming from the MAX_PATH limitation of the Windows API.
        /// </summary>
        /// <param name="longPath"></param>
        /// <param name="ShortPath"></param>
        /// <param name="bufferSize"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = CharSet.Auto, EntryPoint = "GetShortPathName", ExactSpelling = false, SetLastError = true)]
        public static extern int GetShortPathName(string longPath, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder ShortPath, [MarshalAs(UnmanagedType.U4)] int bufferSize);

    }
}
