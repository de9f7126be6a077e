/*
 * Imports kernel32's AllocConsole, which gives the process a console window.
 */
using System.Runtime.InteropServices;

namespace pelreNo
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        public static extern bool AllocConsole();
    }
}
