// Stand-in for UnityEngine.Networking: host-only server/client flags, network identities and byte-level NetworkWriter/NetworkReader (plain re-implementation for running without Unity).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// Always true here, whereas in Unity it is true only while a server is running.
        /// </summary>
        public static bool active => true;

        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkIdentity.Find(netId.Value);
    }

    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public NetworkInstanceId(uint value)
        {
            Value = value;
        }

        public uint Value { get; }
        public bool Equals(NetworkInstanceId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId o && o.Value == Value;
        public override int GetHashCode() => (int)Value;
        public override string ToString() => Value.ToString();
    }

    public class NetworkIdentity : MonoBehaviour
    {
        private static uint nextId;
        private static readonly Dictionary<uint, NetworkIdentity> live = new Dictionary<uint, NetworkIdentity>();
        private uint id;

        // Assigned when first read on a scene object; an asset has none.
        public NetworkInstanceId netId
        {
            get
            {
                if (id == 0 && this && gameObject != null && !gameObject.isAsset)
                {
                    id = ++nextId;
                    live[id] = this;
                }
                return new NetworkInstanceId(id);
            }
        }

        internal static GameObject Find(uint value)
        {
            if (live.TryGetValue(value, out NetworkIdentity ni))
            {
                if (ni)
                {
                    return ni.gameObject;
                }
                live.Remove(value);
            }
            return null;
        }
    }

    public class NetworkWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter w;

        public NetworkWriter()
        {
            w = new BinaryWriter(stream);
        }

        public byte[] ToArray() => stream.ToArray();

        public void Write(bool value) => w.Write(value);
        public void Write(byte value) => w.Write(value);
        public void Write(int value) => w.Write(value);
        public void Write(float value) => w.Write(value);

        // Packed length + 1 (0 marks null), then the UTF-8 bytes.
        public void Write(string value)
        {
            // UNet writes a 16-bit byte count and reads a zero count back as an empty string. Here
            // the count is packed and null round-trips as null, so the bytes differ from UNet's.
            if (value == null)
            {
                WritePackedUInt32(0);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WritePackedUInt32((uint)bytes.Length + 1);
            w.Write(bytes);
        }

        public void Write(Vector3 v) => Floats(v.x, v.y, v.z);

        private void Floats(params float[] values)
        {
            foreach (float f in values)
            {
                w.Write(f);
            }
        }

        public void Write(GameObject value) => Write(value ? value.GetComponent<NetworkIdentity>() : null);
        public void Write(NetworkIdentity value) => WritePackedUInt32(value ? value.netId.Value : 0u);
        public void WritePackedUInt32(uint value) => WritePackedUInt64(value);

        // Seven bits per byte, low bits first, high bit set when more bytes follow.
        public void WritePackedUInt64(ulong value)
        {
            // UNet's packed integers use a different variable-length layout, so these bytes can
            // only be read back by this stub's NetworkReader.
            do
            {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                w.Write(value != 0 ? (byte)(b | 0x80) : b);
            }
            while (value != 0);
        }
    }

    public class NetworkReader
    {
        private readonly byte[] buffer;
        private int pos;

        public NetworkReader(byte[] buffer)
        {
            this.buffer = buffer ?? new byte[0];
        }

        public NetworkReader(NetworkWriter writer)
            : this(writer.ToArray())
        {
        }

        private int Take(int n)
        {
            if (pos + n > buffer.Length)
            {
                throw new IndexOutOfRangeException($"NetworkReader: reading {n} bytes at {pos} is past the end ({buffer.Length})");
            }
            pos += n;
            return pos - n;
        }

        public bool ReadBoolean() => buffer[Take(1)] != 0;
        public byte ReadByte() => buffer[Take(1)];
        public int ReadInt32() => BitConverter.ToInt32(Ordered(4), 0);
        public float ReadSingle() => BitConverter.ToSingle(Ordered(4), 0);

        // Little-endian bytes in the machine's order.
        private byte[] Ordered(int n)
        {
            var b = new byte[n];
            Array.Copy(buffer, Take(n), b, 0, n);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(b);
            }
            return b;
        }

        public string ReadString()
        {
            uint n = ReadPackedUInt32();
            if (n == 0)
            {
                return null;
            }
            int len = (int)(n - 1);
            return Encoding.UTF8.GetString(buffer, Take(len), len);
        }

        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public GameObject ReadGameObject() => NetworkServer.FindLocalObject(ReadNetworkId());

        public uint ReadPackedUInt32()
        {
            ulong v = ReadPackedUInt64();
            if (v > uint.MaxValue)
            {
                throw new OverflowException("NetworkReader: packed value does not fit in 32 bits");
            }
            return (uint)v;
        }

        public ulong ReadPackedUInt64()
        {
            ulong v = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                byte b = ReadByte();
                v |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    return v;
                }
            }
            throw new FormatException("NetworkReader: bad packed integer");
        }
    }
}
