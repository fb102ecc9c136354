/*
 * Sends one player's Newt conversation flags from the server to clients, keyed by that player's
 * inventory net id, so a client can answer the interaction prompt without the server's talk
 * counters.
 */
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace NewtsBargain;

public class NewtTalkState : INetMessage
{
    private uint key;
    private bool intro;
    private bool chat;
    private bool first;

    public NewtTalkState()
    {
    }

    public NewtTalkState(uint key, bool intro, bool chat, bool first)
    {
        this.key = key;
        this.intro = intro;
        this.chat = chat;
        this.first = first;
    }

    public void Serialize(NetworkWriter writer)
    {
        writer.Write(key);
        writer.Write(intro);
        writer.Write(chat);
        writer.Write(first);
    }

    public void Deserialize(NetworkReader reader)
    {
        key = reader.ReadUInt32();
        intro = reader.ReadBoolean();
        chat = reader.ReadBoolean();
        first = reader.ReadBoolean();
    }

    public void OnReceived()
    {
        // The host already holds the real state, so only pure clients store this copy.
        if (!NetworkServer.active)
            Talk.ClientState(key, intro, chat, first);
    }
}
