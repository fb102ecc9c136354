/*
 * Recognises the game's own Newt chat messages by their base token, read through reflection, while
 * the SilentNewt setting is on.
 */
using HarmonyLib;
using RoR2;

namespace NewtsBargain;

internal static class SilentNewt
{
    internal static bool Blocked(ChatMessageBase msg)
    {
        // Nothing is blocked while NewtVoice.Speaking is set.
        if (NewtVoice.Speaking || !Plugin.SilentNewt.Value || msg == null) return false;
        string token = Traverse.Create(msg).Field("baseToken").GetValue<string>();
        if (string.IsNullOrEmpty(token)) return false;
        return token.StartsWith("ENEMIES_RETURNS_JUDGEMENT_NEWT", System.StringComparison.Ordinal)
            || token.IndexOf("SHOPKEEPER", System.StringComparison.OrdinalIgnoreCase) >= 0
            || token.IndexOf("NEWT_", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

}
