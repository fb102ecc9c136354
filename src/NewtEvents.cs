using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;

namespace NewtsBargain {
    internal static class NewtEvents {
        internal static void Init(Harmony harmony) {
            // Both flags are per stage. Without the reset, one kickout would silence every later
            // farewell in the run.
            Stage.onServerStageBegin += _ => { KickPatch.kickedThisStage = false; Trade.ResetVisit(); };

            // The Artificer's unlock on the moon gets its own line, if the event is there to subscribe to.
            try {
                // The type is looked up by name. If it or its static onOpened event is absent, no
                // handler is added and nothing is logged.
                var locked = AccessTools.TypeByName("EntityStates.LockedMage.UnlockingMage");
                var ev = locked != null ? locked.GetEvent("onOpened", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static) : null;
                if (ev != null)
                    ev.AddEventHandler(null, (Action<Interactor>)(_ => {
                        // Only the server speaks.
                        if (NetworkServer.active) NewtVoice.Say(NewtVoice.Artificer, 2f); }));
            } catch (Exception e) { Plugin.Log.LogError("Artificer hook failed: " + e); }

            // Newt reacts to the visitors leaving the bazaar.
            SceneExitController.onBeginExit += OnBeginExit;
        }

        internal static bool IsBazaar() {
            var scene = SceneCatalog.GetSceneDefForCurrentScene();
            // False when the scene has no def, so callers treat an unknown scene as outside the
            // bazaar.
            return scene && scene.cachedName == "bazaar";
        }

        // Whether any player is playing the False Son.
        private static bool FalseSonInLobby() {
            // Only players whose master has a body right now are counted. With no such player this
            // returns false.
            foreach (PlayerCharacterMasterController pc in PlayerCharacterMasterController.instances) {
                CharacterBody body = pc && pc.master ? pc.master.GetBody() : null;
                if (body && BodyCatalog.GetBodyName(body.bodyIndex) == "FalseSonBody") return true;
            }
            return false;
        }

        private static void OnBeginExit(SceneExitController exit) {
            try {
                if (!NetworkServer.active || !exit || !IsBazaar()) return;
                // Once he has driven the visitors out this stage, no farewell follows.
                if (KickPatch.kickedThisStage) return;

                // An exit that belongs to a kickout is not a farewell.
                for (Transform t = exit.transform; t; t = t.parent)
                    if (t.name.IndexOf("Kick", StringComparison.OrdinalIgnoreCase) >= 0) return;
                // Lowercased so the Contains checks below ignore case.
                string name = exit.gameObject.name.ToLowerInvariant();
                string dest = exit.destinationScene ? exit.destinationScene.cachedName : string.Empty;
                // An exit that follows the run's next stage takes that scene as its destination,
                // replacing its own.
                if (exit.useRunNextStageScene && Run.instance && Run.instance.nextStageScene) dest = Run.instance.nextStageScene.cachedName;

                // The order decides ties: a name naming two places gets the first match. Anything
                // unmatched falls back to the destination name itself.
                string key =
                    name.Contains("goldshores") || dest == "goldshores" ? "goldshores" :
                    name.Contains("arena") || dest == "arena" ? "arena" :
                    name.Contains("voidstage") || dest == "voidstage" || name.Contains("deepvoid") ? "voidstage" :
                    name.Contains("trial") || name.Contains("hallow") || name.Contains("gong") ? "hallowed" : dest;

                Line[] farewell = null;
                switch (key) {
                    case "hallowed": farewell = NewtVoice.Hallowed; break;
                    case "goldshores": farewell = NewtVoice.Gilded; break;
                    case "arena": farewell = NewtVoice.VoidFields; break;
                    case "voidstage": farewell = NewtVoice.VoidLocus; break;
                    case "lemuriantemple": farewell = NewtVoice.Altar; break;
                    case "habitat": farewell = NewtVoice.Colony; break;
                    case "habitatfall": farewell = NewtVoice.Dieback; break;
                    // Meridian has a second set of lines for when the False Son is being played.
                    case "meridian": farewell = FalseSonInLobby() ? NewtVoice.MeridianParadox : NewtVoice.Meridian; break;
                    case "moon": case "moon2": farewell = NewtVoice.Commencement; break;
                    // A destination matching no case, including none at all, gets the plain
                    // farewell.
                    default: farewell = NewtVoice.Farewell; break;
                }
                if (farewell != null) NewtVoice.Say(farewell, 0f);
            } catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Newt has spawned and is free to speak.
    [HarmonyPatch(typeof(EntityStates.NewtMonster.SpawnState), "OnEnter")]
    internal static class GreetPatch {
        /// <summary>
        /// Postfix, so the spawn state has already entered before he speaks.
        /// </summary>
        private static void Postfix() {
            if (!NetworkServer.active) return;
            // Noted before any branch, so an arrival counts even when the rock line takes over.
            PurifyHint.NoteArrival();
            // A carried rock takes the greeting's place.
            if (RockHint.CarriedNow()) {
                NewtVoice.Say(NewtVoice.Solo ? NewtVoice.RockCarriedSolo : NewtVoice.RockCarried, 1.5f);
                return;
            }
            // Otherwise the Purify hint, then the Chef line, then the plain greeting (a different one once the run loops).
            if (PurifyHint.TakeTurn()) NewtVoice.Say(NewtVoice.Solo ? NewtVoice.PurifyHintSolo : NewtVoice.PurifyHint, 1.5f);
            else if (ChefCompat.ChefHere()) NewtVoice.Say(NewtVoice.Chef, 1.5f);
            else NewtVoice.Say(Run.instance && Run.instance.stageClearCount >= 5 ? NewtVoice.GreetLoop : NewtVoice.Greet, 1.5f);
        }
    }

    // The bazaar's own hangup: something annoyed him, so out they go.
    [HarmonyPatch(typeof(EntityStates.NewtMonster.KickFromShop), "OnEnter")]
    internal static class KickPatch {
        // Set by the Tricorn and void reflection paths before they run KickFromShop themselves: they already said
        // their own line, so this occurrence stays quiet and nothing is said twice.
        internal static bool quietOnce;
        // One kickout a stage: once set, the farewell lines stay quiet until the next stage begins.
        internal static bool kickedThisStage;
        // Shortens the kickout for a single entry; the original duration is put back in the finalizer.
        private static readonly FieldInfo durationField = AccessTools.Field(typeof(EntityStates.NewtMonster.KickFromShop), "duration");
        /// <summary>
        /// A negative value means nothing is saved, so the finalizer leaves the duration alone.
        /// </summary>
        private static float savedDuration = -1f;
        internal static bool fastOnce;

        /// <summary>
        /// duration is static, shared by every KickFromShop. The change therefore has to be undone
        /// right after this entry.
        /// </summary>
        private static void Prefix() {
            if (!fastOnce || durationField == null) return;
            // Cleared first, so only one entry is shortened per request.
            fastOnce = false;
            savedDuration = (float)durationField.GetValue(null);
            durationField.SetValue(null, 1.2f);
        }

        /// <summary>
        /// Finalizers run even if OnEnter throws, so the shortened duration never outlives this
        /// entry.
        /// </summary>
        private static void Finalizer() {
            if (savedDuration < 0f || durationField == null) return;
            durationField.SetValue(null, savedDuration);
            savedDuration = -1f;
        }

        private static void Postfix() {
            if (!NetworkServer.active) return;
            // Set even for the quiet kickout, so a Tricorn kickout also suppresses the farewell.
            kickedThisStage = true;
            if (quietOnce) { quietOnce = false; return; }
            NewtVoice.Say(NewtVoice.Kick, 0.5f);
        }
    }

    // With the option on, Newt's health never drops below one point and he cannot be forced to die.
    internal static class Unkillable {
        /// <summary>
        /// Cached after the first lookup. If the lookup finds nothing it stays None and is tried
        /// again on the next call.
        /// </summary>
        private static BodyIndex newtIndex = BodyIndex.None;

        internal static bool IsNewt(HealthComponent hc) {
            // With the option off this is always false, so both death patches let everything
            // through.
            if (!Plugin.UnkillableNewt.Value || !hc || !hc.body) return false;
            if (newtIndex == BodyIndex.None) newtIndex = BodyCatalog.FindBodyIndex("ShopkeeperBody");
            return hc.body.bodyIndex == newtIndex;
        }
    }

    // The setter, so every write to his health is clamped before it is stored and replicated.
    [HarmonyPatch(typeof(HealthComponent), "set_Networkhealth")]
    internal static class NewtHealthFloorPatch {
        private static void Prefix(HealthComponent __instance, ref float value) {
            // Only values below 1 are raised, so healing and damage above that pass unchanged.
            // Clients are left alone.
            if (value < 1f && NetworkServer.active && Unkillable.IsNewt(__instance)) value = 1f;
        }
    }

    // The deaths that do not come through the setter: Suicide, TrueKill and Die are skipped for him.
    // Every overload of each name, because which one a caller binds is an implementation detail.
    [HarmonyPatch]
    internal static class NewtSuicidePatch {
        private static System.Collections.Generic.IEnumerable<MethodBase> TargetMethods() {
            foreach (var m in typeof(HealthComponent).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                if (m.Name == "Suicide" || m.Name == "TrueKill" || m.Name == "Die")
                    if (m.DeclaringType == typeof(HealthComponent)) yield return m;
        }
        /// <summary>
        /// Returning false skips the original, so for Newt these calls do nothing.
        /// </summary>
        private static bool Prefix(HealthComponent __instance) { return !Unkillable.IsNewt(__instance); }
    }

    // Newt comments on purchases in the bazaar: the Lunar Constructor, the shop terminals and the cauldrons.
    [HarmonyPatch(typeof(PurchaseInteraction), "OnInteractionBegin")]
    internal static class CauldronPatch {
        /// <summary>
        /// A prefix runs before payment, so the affordability checks see the cost not yet taken.
        /// </summary>
        private static void Prefix(PurchaseInteraction __instance, Interactor __0) {
            try {
                if (!NetworkServer.active || !__instance || !__0) return;
                string n = __instance.gameObject.name;
                // A Lunar Constructor use is handed to its own compat, which speaks on every other use.
                if (ConstructorCompat.manager != null && __instance.GetComponent(ConstructorCompat.manager) && __instance.CanBeAffordedByInteractor(__0)) {
                    // Counted every 2: the 1st, 3rd, 5th use speak. OnUse is called on every use
                    // so the grant lines know whether this one speaks.
                    ConstructorCompat.OnUse(EveryFew.Speaks(__instance.gameObject, 2));
                    return;
                }
                if (n.IndexOf("LunarShopTerminal", StringComparison.OrdinalIgnoreCase) >= 0) {
                    // Unavailable or unaffordable terminals stay silent and are not counted.
                    if (!__instance.available || !__instance.CanBeAffordedByInteractor(__0)) return;
                    if (EveryFew.Speaks(__instance.gameObject)) NewtVoice.Say(NewtVoice.Bud, 0.8f);
                    return;
                }
                if (n.IndexOf("LunarCauldron", StringComparison.OrdinalIgnoreCase) < 0) return;
                if (!__instance.CanBeAffordedByInteractor(__0)) return;

                Line[] lines = null;
                if (n.IndexOf("WhiteToGreen", StringComparison.OrdinalIgnoreCase) >= 0) lines = NewtVoice.CauldronWhite;
                else if (n.IndexOf("GreenToRed", StringComparison.OrdinalIgnoreCase) >= 0) lines = NewtVoice.CauldronGreen;
                // A cauldron matching neither name says nothing and is not counted.
                if (lines == null) return;

                if (EveryFew.Speaks(__instance.gameObject)) NewtVoice.Say(lines, 0.8f);
            } catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // A line speaks on the first of every few uses, counted per object and reset each stage.
    internal static class EveryFew {
        private static readonly Dictionary<int, int> uses = new Dictionary<int, int>();

        internal static bool Speaks(UnityEngine.Object thing, int every = 3) {
            // A null or destroyed object returns false and counts nothing.
            if (!thing) return false;
            int id = thing.GetInstanceID();
            uses.TryGetValue(id, out int n);
            uses[id] = n + 1;
            // With every = 3, uses 1, 2, 3, 4 see n = 0, 1, 2, 3, so uses 1 and 4 speak. every of
            // 0 or less acts as 1 and always speaks.
            return n % Math.Max(1, every) == 0;
        }

        internal static void Init() {
            // Cleared each stage, so every object starts over with its first use speaking.
            Stage.onServerStageBegin += _ => uses.Clear();
        }
    }
}
