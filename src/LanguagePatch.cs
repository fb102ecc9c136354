/*
 * After Language.GetLocalizedStringByToken runs, replaces a null result or one that merely echoes
 * the token with the English text from Unlock.Tokens.
 */
namespace NewtsBargain
{
    using HarmonyLib;
    using RoR2;

    [HarmonyPatch(typeof(Language), nameof(Language.GetLocalizedStringByToken))]
    internal static class LanguagePatch
    {
        private static void Postfix(string __0, ref string __result)
        {
            if (__0 == null)
                return;

            // Only fill in tokens that came back missing or echoed.
            if ((__result != null) && (__result != __0))
                return;

            // Tokens not in the dictionary keep whatever result came back.
            if (Unlock.Tokens.TryGetValue(__0, out string english))
                __result = english;
        }
    }
}
