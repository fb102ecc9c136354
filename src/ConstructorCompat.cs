/*
 * Hooks a separately loaded constructor manager, found by type name, and picks which Newt line
 * each of its uses gets. The purchase patch calls OnUse first, which records whether this use may
 * speak and schedules the use line. DoAccident's prefix and postfix then bracket a window in which
 * the first AttemptGrantPickupDirectly call is classified by its pickup. If no grant arrives, the
 * postfix speaks the "none" line. All hooks share the static flags and the last accident time.
 */
using System;
using HarmonyLib;
using RoR2;
using UnityEngine;

namespace NewtsBargain {
    // Newt comments on the Lunar Constructor. It is optional, so it is patched by name and only if it is loaded.
    internal static class ConstructorCompat {
        /// <summary>
        /// Stays null when the type is absent; CauldronPatch checks this before calling
        /// GetComponent with it.
        /// </summary>
        internal static Type manager;
        private static bool inAccident, granted;

        internal static void Init(Harmony harmony) {
            manager = AccessTools.TypeByName("LunarConstructor.ConstructorManager");
            if (manager == null) return;
            try {
                harmony.Patch(AccessTools.Method(manager, "DoAccident"),
                    prefix: new HarmonyMethod(typeof(ConstructorCompat), nameof(AccidentPrefix)),
                    postfix: new HarmonyMethod(typeof(ConstructorCompat), nameof(AccidentPostfix)));
                harmony.Patch(AccessTools.Method(manager, "AttemptGrantPickupDirectly"),
                    postfix: new HarmonyMethod(typeof(ConstructorCompat), nameof(GrantPostfix)));
                Plugin.Log.LogInfo("Lunar Constructor found: Newt will comment on it.");
            } catch (Exception e) { Plugin.Log.LogError("Lunar Constructor hook failed: " + e); }
        }

        private static float lastAccident = -100f;
        private static bool speakThisUse = true;

        private static void AccidentPrefix() {
            inAccident = true; granted = false;
            // Stamped so the delayed use line in OnUse can tell that an accident followed the use.
            lastAccident = Time.time;
        }
        private static void AccidentPostfix() {
            // No grant at all
            if (inAccident && !granted && speakThisUse) NewtVoice.Say(NewtVoice.ConstructorNone, 1f);
            inAccident = false;
        }
        private static void GrantPostfix(UniquePickup __0) {
            try {
                // Only the first grant inside an accident is classified; grants outside DoAccident
                // are ignored.
                if (!inAccident || granted) return;
                granted = true;
                PickupDef def = PickupCatalog.GetPickupDef(__0.pickupIndex);
                Run run = Run.instance;
                Line[] pool;
                // The order matters: a decaying pickup counts as temporary whatever its tier, then
                // lunar, then the hex drop list, and anything else falls to void.
                if (__0.decayValue > 0f) pool = NewtVoice.ConstructorTemp;
                else if (def != null && def.isLunar) pool = NewtVoice.ConstructorLunar;
                else if (run && run.availableHexTierDropList != null
                         && run.availableHexTierDropList.Contains(__0.pickupIndex)) pool = NewtVoice.ConstructorHex;
                else pool = NewtVoice.ConstructorVoid;
                // Void lines ignore the every-other-use throttle; the other pools speak only on
                // uses OnUse allowed.
                if (pool == NewtVoice.ConstructorVoid || speakThisUse) NewtVoice.Say(pool, 1f);
            } catch (Exception e) { Plugin.Log.LogError(e); }
        }

        // Called from the purchase patch; speaks the use line after a moment unless an accident happened meanwhile.
        internal static void OnUse(bool speaks) {
            speakThisUse = speaks;
            float used = Time.time;
            // With a use at t=10, an accident at 10.5 leaves lastAccident 10.5, which is not below
            // 9.9, so nothing is said; an accident at t=5 still lets the line play.
            Plugin.Delay(1.2f, () => { if (speaks && lastAccident < used - 0.1f) NewtVoice.Say(NewtVoice.ConstructorUse, 0f); });
        }
    }
}
