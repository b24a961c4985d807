// Stand-in for the Unity engine's serialization streams. The binary stream is a byte buffer; the
// named stream is plain text, one "name: value" line a field and "- value" for unnamed elements.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine.Serialization
{
    public interface IUnitySerializable
    {
    }

    public sealed class SerializedStateWriter
    {
        public static readonly SerializedStateWriter Instance = new SerializedStateWriter();

        private MemoryStream buffer = new MemoryStream();

        public void WriteInt32(int value)
        {
            buffer.Write(BitConverter.GetBytes(value));
        }

        public void WriteBoolean(bool value)
        {
            buffer.WriteByte(value ? (byte)1 : (byte)0);
        }

        public void WriteString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
            WriteInt32(bytes.Length);
            buffer.Write(bytes);
        }

        public void Align()
        {
            while (buffer.Length % 4 != 0)
            {
                buffer.WriteByte(0);
            }
        }

        /// <summary>
        /// Hands the host what was written and starts a new buffer.
        /// </summary>
        public byte[] TakeBytes()
        {
            byte[] bytes = buffer.ToArray();
            buffer = new MemoryStream();
            return bytes;
        }
    }

    public sealed class SerializedStateReader
    {
        public static readonly SerializedStateReader Instance = new SerializedStateReader();

        private byte[] bytes = new byte[0];
        private int position;

        public void SetBytes(byte[] value)
        {
            bytes = value;
            position = 0;
        }

        public int ReadInt32()
        {
            int value = BitConverter.ToInt32(bytes, position);
            position += 4;
            return value;
        }

        public bool ReadBoolean()
        {
            return bytes[position++] != 0;
        }

        public object ReadString()
        {
            int length = ReadInt32();
            string value = Encoding.UTF8.GetString(bytes, position, length);
            position += length;
            return value;
        }

        public void Align()
        {
            position = (position + 3) / 4 * 4;
        }
    }

    public sealed class SerializedNamedStateWriter
    {
        public static readonly SerializedNamedStateWriter Instance = new SerializedNamedStateWriter();

        private StringBuilder text = new StringBuilder();

        /// <summary>
        /// What a line starts with: the null-terminated ASCII name that the pointer points to, or
        /// "-" for an unnamed element.
        /// </summary>
        internal static string LinePrefix(IntPtr name)
        {
            return (name == IntPtr.Zero ? "-" : Marshal.PtrToStringAnsi(name) + ":") + " ";
        }

        private void WriteLine(object value, IntPtr name)
        {
            text.Append(LinePrefix(name)).Append(value).Append('\n');
        }

        public void WriteInt32(int value, IntPtr name)
        {
            WriteLine(value, name);
        }

        public void WriteBoolean(bool value, IntPtr name)
        {
            WriteLine(value, name);
        }

        public void WriteString(string value, IntPtr name)
        {
            WriteLine(value, name);
        }

        public void Align()
        {
        }

        public void BeginSequenceGroup(IntPtr name, int count)
        {
            WriteLine(count, name);
        }

        public void EndMetaGroup()
        {
        }

        /// <summary>
        /// Hands the host what was written and starts a new text.
        /// </summary>
        public string TakeText()
        {
            string value = text.ToString();
            text = new StringBuilder();
            return value;
        }
    }

    public sealed class SerializedNamedStateReader
    {
        public static readonly SerializedNamedStateReader Instance = new SerializedNamedStateReader();

        private Queue<string> lines = new Queue<string>();

        public void SetText(string value)
        {
            lines = new Queue<string>(value.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Takes the next line and returns its value; throws when the line is not under the name
        /// asked for.
        /// </summary>
        private string ReadLine(IntPtr name)
        {
            string prefix = SerializedNamedStateWriter.LinePrefix(name);
            string line = lines.Count > 0 ? lines.Dequeue() : "";
            if (!line.StartsWith(prefix, StringComparison.Ordinal))
            {
                throw new InvalidDataException("Expected '" + prefix + "' but found '" + line + "'");
            }
            return line.Substring(prefix.Length);
        }

        public int ReadInt32(IntPtr name)
        {
            return int.Parse(ReadLine(name));
        }

        public bool ReadBoolean(IntPtr name)
        {
            return bool.Parse(ReadLine(name));
        }

        public object ReadString(IntPtr name)
        {
            return ReadLine(name);
        }

        public void Align()
        {
        }

        public int BeginSequenceGroup(IntPtr name)
        {
            return ReadInt32(name);
        }

        public void EndMetaGroup()
        {
        }
    }
}
