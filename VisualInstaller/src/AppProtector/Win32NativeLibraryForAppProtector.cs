/*
 * Declares kernel32's SetDllDirectory, which changes the directory the process searches for DLLs.
 */
using System.Runtime.InteropServices;

namespace AppProtector
{
    internal static class Win32NativeLibraryForAppProtector
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDllDirectory(string lpPathName);
    }
}
