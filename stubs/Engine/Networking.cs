// Stand-in for Unity's networking (UnityEngine.Networking): server state, spawning with net ids, identities, byte writer and reader.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId
    {
        readonly uint value;

        public NetworkInstanceId(uint value) { this.value = value; }

        public uint Value => value;
        public bool IsEmpty() => value == 0;

        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.value == b.value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.value != b.value;
        public override bool Equals(object obj) => obj is NetworkInstanceId other && value == other.value;
        public override int GetHashCode() => (int)value;
    }

    // Everything runs in one process: the host is also the only client.
    public static class NetworkServer
    {
        static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        static uint lastNetId;

        public static bool active { get; private set; }

        /// <summary>
        /// Unity's NetworkServer.Listen binds the given port, but this stub ignores the port and
        /// opens no socket: it only marks the server active and reports success.
        /// </summary>
        public static bool Listen(int serverPort) { active = true; return true; }

        // Gives the object's NetworkIdentity the next net id (from 1) and makes it findable by it.
        public static void Spawn(GameObject obj)
        {
            // Unity's Spawn logs an error and refuses when the server is not active, and it sends
            // spawn messages to clients; this stub does neither of these and only assigns a net
            // id.
            if (!obj) { Debug.LogError("NetworkServer.Spawn: the object is null."); return; }
            var identity = obj.GetComponent<NetworkIdentity>();
            if (!identity) { Debug.LogError("NetworkServer.Spawn: '" + obj.name + "' has no NetworkIdentity."); return; }
            if (!identity.id.IsEmpty() && spawned.ContainsKey(identity.id.Value)) return;
            identity.id = new NetworkInstanceId(++lastNetId);
            spawned[identity.id.Value] = identity;
        }

        public static void Destroy(GameObject obj) { if (obj) Object.Destroy(obj); }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
            => spawned.TryGetValue(netId.Value, out NetworkIdentity identity) && identity ? identity.gameObject : null;

        internal static void Forget(NetworkIdentity identity)
        {
            if (!identity.id.IsEmpty() && spawned.TryGetValue(identity.id.Value, out NetworkIdentity known) && ReferenceEquals(known, identity))
                spawned.Remove(identity.id.Value);
        }
    }

    public static class ClientScene
    {
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkServer.FindLocalObject(netId);
    }

    public class NetworkIdentity : MonoBehaviour
    {
        internal NetworkInstanceId id;

        public NetworkInstanceId netId => id;

        internal override void AfterClone() { id = default; }
        internal override void OnEngineDestroy() { NetworkServer.Forget(this); }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity => GetComponent<NetworkIdentity>();
        public NetworkInstanceId netId { get { var i = identity; return i ? i.netId : default; } }
    }

    // Little-endian bytes; strings as a ushort byte count and UTF-8 (null is written as empty).
    public class NetworkWriter
    {
        byte[] buffer = new byte[64];
        int position;

        public byte[] ToArray() { var copy = new byte[position]; Array.Copy(buffer, copy, position); return copy; }

        Span<byte> Take(int count)
        {
            if (position + count > buffer.Length) Array.Resize(ref buffer, Math.Max(buffer.Length * 2, position + count));
            var span = new Span<byte>(buffer, position, count);
            position += count;
            return span;
        }

        public void Write(byte value) { Take(1)[0] = value; }
        public void Write(bool value) { Take(1)[0] = value ? (byte)1 : (byte)0; }
        public void Write(ushort value) { BinaryPrimitives.WriteUInt16LittleEndian(Take(2), value); }
        public void Write(int value) { BinaryPrimitives.WriteInt32LittleEndian(Take(4), value); }
        public void Write(uint value) { BinaryPrimitives.WriteUInt32LittleEndian(Take(4), value); }

        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            if (bytes.Length > ushort.MaxValue) throw new IndexOutOfRangeException("NetworkWriter: string too long (" + bytes.Length + " bytes).");
            Write((ushort)bytes.Length);
            bytes.CopyTo(Take(bytes.Length));
        }

        public void Write(NetworkInstanceId value) { Write(value.Value); }
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        int position;

        public NetworkReader(byte[] buffer) { this.buffer = buffer ?? Array.Empty<byte>(); }

        ReadOnlySpan<byte> Take(int count)
        {
            if (position + count > buffer.Length)
                throw new IndexOutOfRangeException("NetworkReader: reading " + count + " bytes at " + position + " is past the end (" + buffer.Length + ").");
            var span = new ReadOnlySpan<byte>(buffer, position, count);
            position += count;
            return span;
        }

        public byte ReadByte() => Take(1)[0];
        public bool ReadBoolean() => Take(1)[0] != 0;
        public ushort ReadUInt16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
        public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
        public uint ReadUInt32() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));

        public string ReadString()
        {
            int count = ReadUInt16();
            return Encoding.UTF8.GetString(Take(count));
        }

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadUInt32());
    }
}
