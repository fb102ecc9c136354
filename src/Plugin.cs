/*
 * Sets up the mod when BepInEx loads it. Awake binds four config entries, removes config lines no
 * current setting claims, registers three R2API network message types, initialises the helper
 * classes, applies every attribute-driven Harmony patch in the assembly, and then passes the same
 * Harmony instance to three classes that patch by hand. Other code can use Delay for timed actions
 * and can read several settings whose Value never changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using RoR2;
using UnityEngine;

namespace NewtsBargain
{
    [BepInPlugin("evrotor.newtsbargain", "Newt's Bargain", "1.2.0")]
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.Viliger.EnemiesReturns", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("acanthi.LunarConstructor", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Awake assigns this before anything else, and Delay depends on it. Before Awake has run,
        /// Delay quietly drops its action.
        /// </summary>
        internal static Plugin Instance;
        internal static ManualLogSource Log;

        // Settings.
        internal static ConfigEntry<ElegyDrop> ElegyDrops;
        internal static ConfigEntry<bool> NewtSpeaks;
        internal enum ElegyDrop { NewtOnly, LunarPods, Everywhere }

        // The lunar equipment this mod also hands out.
        internal const string ElegyName = "LunarPortalOnUse";

        internal static ConfigEntry<bool> AlwaysTranslate;

        // Newt's remarks on what happens in his Bazaar.
        internal static ConfigEntry<bool> Chatter;
        /// <summary>
        /// These costs are fixed: Cost is 1, RefineCostValue is 3 and IrradiantCostValue is 1.
        /// </summary>
        internal static int Cost { get { return 1; } }
        internal static int RefineCostValue { get { return 3; } }
        internal static int IrradiantCostValue { get { return 1; } }

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            // Only the LunarPods and Everywhere classes at the end of this class read this
            // setting. With the default, LunarPods.Value is true and Everywhere.Value is false.
            ElegyDrops = Config.Bind("Elegy of Extinction", "Where Elegy drops", ElegyDrop.LunarPods,
                "NewtOnly: only Newt's barter (and Recyclers, once unlocked). "
              + "LunarPods: once unlocked, also Lunar Pods on stages (never the Bazaar's). "
              + "Everywhere: once unlocked, anywhere lunar equipment can drop.");
            NewtSpeaks = Config.Bind("Newt", "Newt speaks", true,
                "Newt talks in his own tongue in the Bazaar and can be talked to. Other mods' chat lines for him stay silent either way.");
            Chatter = Config.Bind("Newt", "Newt comments on the Bazaar", true,
                "Newt remarks on what happens in his shop: greetings, cauldrons, Lunar Buds, portals, being shot, kicking you out and so on. "
              + "Off: he only speaks when you talk to him, when you barter, and to hint at purifying void items or at Brother's Promise (Enemies Returns).");
            AlwaysTranslate = Config.Bind("Translation", "Always translate Newt", false,
                "Everyone understands Newt at all times. Set by the host.");

            // A config file saved by an older build keeps lines for settings this mod no longer has; this drops them.
            try
            {
                // Traverse finds OrphanedEntries by name. If it is missing or is not an
                // IDictionary, the cast gives null and nothing is saved. Any exception is logged
                // as a warning and loading goes on.
                var orphaned = Traverse.Create(Config).Property("OrphanedEntries").GetValue() as System.Collections.IDictionary;
                // The file is saved only when something was actually removed, so an unchanged
                // config is never rewritten.
                if (orphaned != null && orphaned.Count > 0) { orphaned.Clear(); Config.Save(); }
            }
            catch (Exception e) { Log.LogWarning("Couldn't tidy old config entries: " + e.Message); }

            // Each message type must be registered here before it can be sent or received over the
            // network.
            R2API.Networking.NetworkingAPI.RegisterMessageType<NewtFxMessage>();
            R2API.Networking.NetworkingAPI.RegisterMessageType<NewtChatMessage>();
            R2API.Networking.NetworkingAPI.RegisterMessageType<NewtTalkState>();
            TradeMenu.Init();
            Unlock.Init();
            PurifyHint.Init();
            RockHint.Init();
            EveryFew.Init();
            Talk.Init();

            var harmony = new Harmony("evrotor.newtsbargain");
            // Every type in this assembly is checked. Only types whose HarmonyPatch attribute sits
            // on the class itself are patched, because inherited attributes are not looked at.
            foreach (var t in typeof(Plugin).Assembly.GetTypes())
            {
                if (t.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0) continue;
                // A failed patch is logged, and the remaining types still get patched, so one
                // broken patch doesn't stop the rest.
                try { harmony.CreateClassProcessor(t).Patch(); }
                catch (Exception e) { Log.LogError("Patch " + t.Name + " failed: " + e); }
            }

            // These three run after the attribute patches and share the same Harmony instance and
            // id.
            Trade.Setup(harmony);
            NewtEvents.Init(harmony);
            ConstructorCompat.Init(harmony);
        }

        // Runs an action after the given number of seconds.
        internal static void Delay(float seconds, Action action)
        {
            // This uses Unity's bool conversion, so a destroyed or unset plugin drops the action
            // and no coroutine starts.
            if (Instance) Instance.StartCoroutine(DelayRoutine(seconds, action));
        }
        static IEnumerator DelayRoutine(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            // An exception from the action is logged here, so it doesn't escape the coroutine.
            try { action(); } catch (Exception e) { Log.LogError(e); }
        }

        // Settings the mod no longer offers, fixed on.
        internal static readonly On PearlTrade = Fixed.Yes;
        /// <summary>
        /// All seven of these fields point to the one On instance in Fixed.Yes, so their Value is
        /// always true.
        /// </summary>
        internal static readonly On UnkillableNewt = Fixed.Yes;
        internal static readonly On VoidReflect = Fixed.Yes;
        internal static readonly On TransmitterTranslates = Fixed.Yes;
        internal static readonly On Purify = Fixed.Yes;
        internal static readonly On Refine = Fixed.Yes;
        internal static readonly On WavyText = Fixed.Yes;
        internal static class Fixed
        {
            internal static readonly On Yes = new On();
        }
        internal class On
        {
            internal bool Value { get { return true; } }
        }

        /// <summary>
        /// LoreChance is always 50 and TalkFade is always 12f. Callers read them like config
        /// entries through Value.
        /// </summary>
        internal static class LoreChance { internal static int Value { get { return 50; } } }
        internal static class TalkFade { internal static float Value { get { return 12f; } } }
        internal static class OnlyFromNewt { internal static bool Value { get { return true; } } }
        /// <summary>
        /// The value is worked out each time it is read. With ElegyDrops set to NewtOnly, both this
        /// and Everywhere are false. With Everywhere, only the next class gives true.
        /// </summary>
        internal static class LunarPods { internal static bool Value { get { return ElegyDrops.Value == ElegyDrop.LunarPods; } } }
        internal static class Everywhere { internal static bool Value { get { return ElegyDrops.Value == ElegyDrop.Everywhere; } } }
        internal static class SilentNewt { internal static bool Value { get { return true; } } }
        /// <summary>
        /// TradesPerVisit is always 1. SilentNewt, OnlyFromNewt and ElegyNeedsLunar are always
        /// true.
        /// </summary>
        internal static class TradesPerVisit { internal static int Value { get { return 1; } } }
        internal static class ElegyNeedsLunar { internal static bool Value { get { return true; } } }
    }
}
