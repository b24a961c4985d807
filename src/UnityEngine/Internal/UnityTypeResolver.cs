/*
 * Maps type id 950 to a new GC handle for an RRBuildInfoType factory. Any other id gives
 * IntPtr.Zero.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine.Internal.Types;

namespace UnityEngine.Internal
{
	public static class UnityTypeResolver
	{
		public static IntPtr GetUnityType(int id)
		{
			if (id == 950)
			{
				return GCHandle.ToIntPtr(GCHandle.Alloc(new RRBuildInfoType()));
			}
			return IntPtr.Zero;
		}
	}
}
