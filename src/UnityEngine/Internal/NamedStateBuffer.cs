/*
 * Holds the zero-terminated field names whose byte offsets RRBuildInfo passes to its named
 * serialization methods.
 */
namespace UnityEngine.Internal
{
    internal static class NamedStateBuffer
    {
    	internal static byte[] Bytes = System.Text.Encoding.ASCII.GetBytes("yearOfBuild\0monthOfBuild\0dayOfBuild\0hourOfBuild\0minuteOfBuild\0debugBuild\0runBuild\0cheatBuild\0adTestBuild\0solutionBuild\0buildPackages\0revision\0gameVersion\0isContentBuild\0scenes\0");
	}
}
