/*
 * Carries a chat line from the server to every client, and only the machine whose local player
 * matches the target network user shows it. When TalkFade is positive and the line isn't marked
 * keep, the receiver schedules its removal after that many seconds. Removal finds the stored entry
 * in Chat's private log by reflection, deletes it, and has each enabled ChatBox rebuild and
 * scroll.
 */
using System.Reflection;
using HarmonyLib;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.UI;
using UnityEngine.Networking;

namespace NewtsBargain;

public class NewtChatMessage : INetMessage
{
    private NetworkInstanceId user;
    private string text;
    private bool keep;

    public NewtChatMessage()
    {
    }

    public NewtChatMessage(NetworkInstanceId user, string text, bool keep)
    {
        this.user = user;
        this.text = text;
        this.keep = keep;
    }

    /// <summary>
    /// Writes user, text and keep in the order Deserialize reads them back.
    /// </summary>
    public void Serialize(NetworkWriter writer)
    {
        writer.Write(user);
        writer.Write(text);
        writer.Write(keep);
    }

    private static readonly FieldInfo logField
        = AccessTools.Field(typeof(Chat), "log");

    private static readonly MethodInfo buildChat
        = AccessTools.Method(typeof(ChatBox), "BuildChat");

    private static readonly MethodInfo scrollToBottom
        = AccessTools.Method(typeof(ChatBox), "ScrollToBottom");

    /// <summary>
    /// Removes only the newest log entry equal to text, so an earlier identical line stays, and
    /// nothing changes if the entry is already gone. Chat boxes are redrawn by invoking their
    /// private BuildChat and ScrollToBottom.
    /// </summary>
    private static void RemoveFromChat(string text)
    {
        try
        {
            var log = logField?.GetValue(null) as System.Collections.Generic.List<string>;
            if (log == null) return;
            var idx = log.LastIndexOf(text);
            if (idx < 0) return;
            log.RemoveAt(idx);
            foreach (var box in UnityEngine.Object.FindObjectsOfType<ChatBox>())
            {
                if (!box || !box.enabled) continue;
                buildChat?.Invoke(box, null);
                scrollToBottom?.Invoke(box, null);
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError(e);
        }
    }

    public void Deserialize(NetworkReader reader)
    {
        user = reader.ReadNetworkId();
        text = reader.ReadString();
        keep = reader.ReadBoolean();
    }

    public void OnReceived()
    {
        try
        {
            foreach (var user in NetworkUser.readOnlyLocalPlayersList)
                if (user && user.netId == this.user)
                {
                    Chat.AddMessage(text);
                    float fade = Plugin.TalkFade.Value;
                    if (fade > 0 && !keep)
                    {
                        var log = logField?.GetValue(null)
                            as System.Collections.Generic.List<string>;
                        // Reads the log's last entry right after AddMessage instead of reusing
                        // text, because the stored string can differ: WaveStripPatch's prefix may
                        // rewrite it, and RemoveFromChat needs an exact match.
                        string stored = log != null && log.Count > 0
                            ? log[log.Count - 1] : text;
                        Plugin.Delay(fade, () => RemoveFromChat(stored));
                    }
                    return;
                }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError(e);
        }
    }
}
