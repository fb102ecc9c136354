/*
 * Hooks every public static Chat.SendBroadcastChat overload whose first parameter is a
 * ChatMessageBase and runs one prefix on each outgoing message. While VoidReflectDeathPatch.active
 * is set, the prefix points a death-quote message's baseToken at VoidReflectPatch.DeathToken
 * before the message is sent. SilentNewt.Blocked then decides whether the original send runs at
 * all.
 */
namespace NewtsBargain
{
    using System.Collections.Generic;
    using System.Reflection;
    using HarmonyLib;
    using RoR2;

    [HarmonyPatch]
    internal static class ChatPatch
    {
        // Every overload whose first parameter is a message object.
        private static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (MethodInfo m in typeof(Chat).GetMethods(BindingFlags.Public | BindingFlags.Static))
                if ((m.Name == (nameof(Chat.SendBroadcastChat)))
                    && (m.GetParameters().Length >= 1)
                    && typeof(ChatMessageBase).IsAssignableFrom(m.GetParameters()[0].ParameterType))
                    yield return m;
        }

        /// <summary>
        /// __0 binds the first argument by position, so this one prefix fits every overload that
        /// TargetMethods yields.
        /// </summary>
        private static bool Prefix(ChatMessageBase __0)
        {
            try
            {
                if (VoidReflectDeathPatch.active && (__0 != null))
                {
                    // Repoint the death-quote token just before the line is sent.
                    var token = Traverse.Create(__0).Field("baseToken");
                    string current = token.GetValue<string>();
                    // A null token, or one that doesn't start with the prefix under ordinal
                    // comparison, is left as it was.
                    if ((current != null) && current.StartsWith("PLAYER_DEATH_QUOTE", System.StringComparison.Ordinal))
                        token.SetValue(VoidReflectPatch.DeathToken);
                }

                return !(SilentNewt.Blocked(__0));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError(e);
                // Returning true on any error lets the stock send go ahead, so a failure here
                // never swallows a chat line.
                return true;
            }
        }
    }
}
