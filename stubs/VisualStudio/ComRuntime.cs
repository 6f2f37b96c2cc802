// Stand-in for the COM runtime's part in handing an object across an interface pointer.
// In Visual Studio, Marshal.GetTypedObjectForIUnknown on the pointer of a managed object's COM
// callable wrapper gives that object back (the editor's method tip window, which the language
// service's MethodData gets from SLocalRegistry through Package.CreateInstance). Mono 6.8's
// GetTypedObjectForIUnknown recurses until the stack overflows for any pointer
// (ComInteropProxy.CanCastTo casts the proxy to __ComObject, which calls CanCastTo again).
// A prefix (Lib.Harmony) gives back the managed object behind a pointer when there is one, as
// the COM runtime does, and leaves every other pointer to Mono.
// Strings handed to the editor as "Auto" (Marshal.StringToCoTaskMemAuto, as the SDK's Source
// does when it edits the buffer) are UTF-16 on Windows, where Visual Studio runs; Mono on Linux
// makes them UTF-8, which the buffer would read as UTF-16: a prefix makes them UTF-16.
using System;
using System.Runtime.InteropServices;
using HarmonyLib;

namespace VisualStudioStandIn
{
    public static class ComRuntime
    {
        private static bool sApplied;

        /// <summary>Patches Marshal.GetTypedObjectForIUnknown once per process.</summary>
        public static void Apply()
        {
            if (sApplied)
                return;
            sApplied = true;
            new Harmony("VisualStudioStandIn.ComRuntime").Patch(
                typeof(Marshal).GetMethod("GetTypedObjectForIUnknown", new[] { typeof(IntPtr), typeof(Type) }),
                prefix: new HarmonyMethod(typeof(ComRuntime).GetMethod("GetTypedObjectForIUnknown")));
            new Harmony("VisualStudioStandIn.ComRuntime").Patch(
                typeof(Marshal).GetMethod("StringToCoTaskMemAuto", new[] { typeof(string) }),
                prefix: new HarmonyMethod(typeof(ComRuntime).GetMethod("StringToCoTaskMemAuto")));
        }

        /// <summary>A string in task memory as Windows gives it for Auto: UTF-16.</summary>
        public static bool StringToCoTaskMemAuto(string s, ref IntPtr __result)
        {
            __result = Marshal.StringToCoTaskMemUni(s);
            return false;
        }

        /// <summary>The managed object behind the pointer, when it is one; else Mono's own answer.</summary>
        public static bool GetTypedObjectForIUnknown(IntPtr pUnk, ref object __result)
        {
            object managed = pUnk == IntPtr.Zero ? null : Marshal.GetObjectForIUnknown(pUnk);
            if (managed == null || Marshal.IsComObject(managed))
                return true;
            __result = managed;
            return false;
        }
    }
}
