/*
 * Factory that builds RRBuildInfo objects around an existing native pointer. Both methods use the
 * native-pointer constructor, and args is never read.
 */
using System;

namespace UnityEngine.Internal.Types
{
    public sealed class RRBuildInfoType : UnityEngine.Internal.__n0b3ddcca6940037450863792
    {
        public override object CreateInstance(UIntPtr nativePointer)
        {
            return new RR_BuildInfo.RRBuildInfo(nativePointer);
        }

        public override unsafe object CreateInstanceAndInvokeDefaultConstructor(UIntPtr nativePointer, long* args)
        {
            return new RR_BuildInfo.RRBuildInfo(nativePointer);
        }

    }

}
