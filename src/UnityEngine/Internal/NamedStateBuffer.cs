namespace UnityEngine.Internal
{
    /// <summary>
    /// Shared field-name bytes that the named serializers index by fixed offsets.
    /// </summary>
    internal static class NamedStateBuffer
    {
    	internal static byte[] Bytes;
	}
}
