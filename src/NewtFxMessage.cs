/*
 * Tells every client to play a Newt effect on a networked object, chosen by a mode byte. Receivers
 * look the object up by net id and do nothing if it isn't found.
 */
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace NewtsBargain;

public class NewtFxMessage : INetMessage
{
    internal const string VoiceSound = "Play_newtShopkeep_VO";

    private NetworkInstanceId id;
    private byte mode;

    public NewtFxMessage()
    {
    }

    public NewtFxMessage(NetworkInstanceId id, byte mode = 0)
    {
        this.id = id;
        this.mode = mode;
    }

    public void Serialize(NetworkWriter writer)
    {
        writer.Write(id);
        writer.Write(mode);
    }

    public void Deserialize(NetworkReader reader)
    {
        id = reader.ReadNetworkId();
        mode = reader.ReadByte();
    }

    public void OnReceived()
    {
        try
        {
            var owner = Util.FindNetworkObject(id);
            if (!owner) return;
            // Mode 2 only invokes the achievement's Traded callback. Mode 1 plays the voice sound,
            // 3 the talk animation, 4 the effect plus PurifyStomp, and any other value the plain
            // effect.
            if (mode == 2)
            {
                NewtsBargainAchievement.Traded?.Invoke(owner);
                return;
            }
            if (mode == FxKind.Speak) Util.PlaySound(VoiceSound, owner);
            else if (mode == 3) Trade.PlayTalk(owner);
            else if (mode == 4)
            {
                Trade.PlayFx(owner);
                Trade.PurifyStomp(owner);
            }
            else Trade.PlayFx(owner);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError(e);
        }
    }

    internal static void Send(GameObject newt, byte mode)
    {
        // Objects without a NetworkIdentity are skipped silently, because clients could only
        // resolve them by that net id.
        var ni = newt ? newt.GetComponent<NetworkIdentity>() : null;
        if (ni) new NewtFxMessage(ni.netId, mode).Send(R2API.Networking.NetworkDestination.Clients);
    }
}

/// <summary>
/// Named modes for NewtFxMessage.Send.
/// </summary>
internal static class FxKind
{
    internal const byte Speak = 1;
}
