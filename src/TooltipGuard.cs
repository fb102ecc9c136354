/*
 * Runs before the logbook builds a pickup tooltip and repairs the pickup's unlockable if either of
 * its text callbacks is null. A missing how-to-unlock callback is logged and replaced with one
 * returning the UNIDENTIFIED string. A missing unlocked callback is replaced with one returning
 * the unlockable's name token, or an empty token if that is null.
 */
namespace NewtsBargain
{
    using HarmonyLib;
    using RoR2;
    using RoR2.UI.LogBook;

    // Fills in missing unlock text so the logbook tooltip doesn't throw.
    [HarmonyPatch(typeof(LogBookController), nameof(LogBookController.GetPickupTooltipContent))]
    internal static class TooltipGuard
    {
        private static void Prefix(ref Entry __0)
        {
            try
            {
                // Entries whose extraData isn't a PickupIndex pass through untouched.
                if ((__0 == null) || !(__0.extraData is PickupIndex index))
                    return;

                PickupDef pickup = PickupCatalog.GetPickupDef(index);
                UnlockableDef u = (pickup != null) ? pickup.unlockableDef : null;
                if (!u)
                    return;

                if (u.getHowToUnlockString == null)
                {
                    Plugin.Log.LogWarning(
                        $"Unlockable '{u.cachedName}' on {pickup.internalName} had no unlock text; filled it in so the logbook doesn't break.");
                    // The callback is written onto the shared UnlockableDef, so the fix persists
                    // and the warning is logged at most once per unlockable.
                    u.getHowToUnlockString = () => Language.GetString("UNIDENTIFIED");
                }
                if (u.getUnlockedString == null)
                    u.getUnlockedString = () => Language.GetString(u.nameToken ?? string.Empty);
            }
            catch (System.Exception e) { Plugin.Log.LogError(e); }
        }
    }
}
