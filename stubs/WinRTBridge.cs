// Stand-in for the Unity engine's Windows Store bridge: objects handed to and from native code
// as GC handles, with handle 0 standing for null.
using System;
using System.Runtime.InteropServices;

namespace WinRTBridge
{
    public static class GCHandledObjects
    {
        public static long ObjectToGCHandle(object value)
        {
            return value == null ? 0 : (long)GCHandle.ToIntPtr(GCHandle.Alloc(value));
        }

        public static object GCHandleToObject(long handle)
        {
            return handle == 0 ? null : GCHandle.FromIntPtr((IntPtr)handle).Target;
        }

        public static object GCHandleToPinnedArrayObject(long handle)
        {
            return GCHandleToObject(handle);
        }
    }
}
