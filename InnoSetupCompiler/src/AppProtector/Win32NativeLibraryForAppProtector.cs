using System.Runtime.InteropServices;


namespace AppProtector
{
    // Wraps various Win32 functions which expose native functionality.
    internal static class Win32NativeLibraryForAppProtector
    {
        /// <summary>
        /// Adds this folder to the DLL search path used for later native loads; passing null
        /// restores the default search order.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDllDirectory(string lpPathName);
    }
}
