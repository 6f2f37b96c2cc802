/*
 * Declares kernel32 entry points for loading a DLL, finding an exported function's address,
 * freeing the module and setting the DLL search directory.
 */
using System;
using System.Runtime.InteropServices;

namespace VisualInstaller
{
	internal static class Win32NativeLibrary
    {
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// CharSet.Auto marshals this path as Unicode on current Windows, while the declarations
        /// above use the default ANSI marshalling.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern void SetDllDirectory(string lpPathName);        
    }
}
