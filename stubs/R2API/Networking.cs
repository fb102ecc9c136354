// Stand-in for R2API's networking module: message registration and delivery through NetworkWriter/NetworkReader bytes.
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx;
using BepInEx.Logging;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace R2API.Networking
{
    [Flags]
    public enum NetworkDestination : byte
    {
        Clients = 1
    }

    [BepInPlugin(NetworkingAPI.PluginGUID, NetworkingAPI.PluginName, NetworkingAPI.PluginVersion)]
    public sealed class NetworkingPlugin : BaseUnityPlugin
    {
    }

    public static class NetworkingAPI
    {
        public const string PluginGUID = "com.bepis.r2api.networking";
        public const string PluginName = "R2API.Networking";
        public const string PluginVersion = "1.0.0";

        internal static readonly ManualLogSource Log = new ManualLogSource("R2API");

        private static readonly Dictionary<int, Type> messageTypes = new Dictionary<int, Type>();

        // Registers the type under a stable hash of its full name. False when it was already registered.
        public static bool RegisterMessageType<TMessage>() where TMessage : INetMessage, new()
        {
            int hash = TypeHash(typeof(TMessage));
            if (messageTypes.ContainsKey(hash)) return false;
            messageTypes[hash] = typeof(TMessage);
            return true;
        }

        // Everything runs in one process: while the server runs, this process is also the only client and
        // receives the bytes once.
        internal static void Send(INetMessage message, NetworkDestination destination)
        {
            var type = message.GetType();
            if (!NetworkServer.active)
            {
                Log.LogWarning(type.FullName + " not sent to " + destination + ": no server or client is running.");
                return;
            }

            var writer = new NetworkWriter();
            writer.Write(TypeHash(type));
            message.Serialize(writer);
            Receive(writer.ToArray(), type);
        }

        // The receiving side: the header picks the registered type, a new instance reads the rest and runs.
        // sentType is only used to name the message in the log.
        private static void Receive(byte[] bytes, Type sentType)
        {
            var reader = new NetworkReader(bytes);
            int hash = reader.ReadInt32();
            Type type;
            if (!messageTypes.TryGetValue(hash, out type))
            {
                Log.LogError("Received a message with unregistered type hash " + hash + " (" + sentType.FullName
                    + "); it is dropped. Register it with NetworkingAPI.RegisterMessageType.");
                return;
            }
            try
            {
                var message = (INetMessage)Activator.CreateInstance(type);
                message.Deserialize(reader);
                message.OnReceived();
            }
            catch (Exception e)
            {
                Log.LogError("Handling " + type.FullName + " failed: " + e);
            }
        }

        // FNV-1a over the UTF-8 bytes of the full name: the same on every machine and every run.
        private static int TypeHash(Type type)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(type.FullName))
            {
                hash ^= b;
                hash = unchecked(hash * 16777619);
            }
            return unchecked((int)hash);
        }
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }

    public static class NetMessageExtensions
    {
        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            NetworkingAPI.Send(message, destination);
        }
    }
}
