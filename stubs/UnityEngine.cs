// Stand-in for the Unity engine: the few engine types that the build-info record uses.
using System;
using System.IO;
using UnityEngine.Serialization;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class ScriptableObject
    {
        public ScriptableObject()
        {
        }

        protected ScriptableObject(UIntPtr nativePointer)
        {
        }

        public virtual void Unity_Serialize(int depth)
        {
        }

        public virtual void Unity_Deserialize(int depth)
        {
        }

        public virtual void Unity_RemapPPtrs(int depth)
        {
        }

        public virtual void Unity_NamedSerialize(int depth)
        {
        }

        public virtual void Unity_NamedDeserialize(int depth)
        {
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Finds name.asset in any folder called Resources under Assets/ in the current directory
        /// and fills a new T from its named text; null when there is none.
        /// </summary>
        public static T Load<T>(string name) where T : ScriptableObject, new()
        {
            if (!Directory.Exists("Assets"))
            {
                return null;
            }
            foreach (string folder in Directory.EnumerateDirectories("Assets", "Resources", SearchOption.AllDirectories))
            {
                string file = Path.Combine(folder, name + ".asset");
                if (File.Exists(file))
                {
                    SerializedNamedStateReader.Instance.SetText(File.ReadAllText(file));
                    T asset = new T();
                    asset.Unity_NamedDeserialize(0);
                    return asset;
                }
            }
            return null;
        }
    }
}

namespace UnityEngine.Internal
{
    /// <summary>
    /// A factory that the engine takes from UnityTypeResolver to create objects of one type.
    /// </summary>
    public abstract class __n0b3ddcca6940037450863792
    {
        public abstract object CreateInstance(UIntPtr nativePointer);

        public abstract unsafe object CreateInstanceAndInvokeDefaultConstructor(UIntPtr nativePointer, long* args);
    }
}
