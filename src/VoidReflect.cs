/*
 * Makes the newt shopkeeper punish anyone who hits it while holding the CritGlassesVoid item. On
 * the server, the damage prefix rolls a chance that grows with the item stack and the hit's proc
 * coefficient. On success it kills the attacker with a void death instead of letting the hit land,
 * then the newt speaks and starts a kick. Attackers holding the item found by HasBrothersPromise
 * are not recorded, and their kick waits for a revived body. The death patch reads the recorded
 * bodies and masters, swaps in a custom final message and clears them, while shielding makes the
 * newt's body report as a boss during its own damage processing.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using HarmonyLib;
using RoR2;
using RoR2.Items;
using R2API.Networking;
using R2API.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates.NewtMonster;

namespace NewtsBargain;

[HarmonyPatch(typeof(HealthComponent), "TakeDamageProcess")]
static class VoidReflectPatch
{
    /// <summary>
    /// Entries are removed only when the death patch handles that death, so a death that never
    /// reaches it leaves its entries here.
    /// </summary>
    internal static readonly HashSet<GameObject> reflected = new HashSet<GameObject>();
    internal const string DeathToken = "NEWTSBARGAIN_DEATH_QUOTE";
    /// <summary>
    /// Looked up once by name token and cached; promiseLooked stays true even when nothing matched,
    /// so a missing item is never searched for again.
    /// </summary>
    private static ItemIndex promiseIndex = ItemIndex.None;
    private static bool promiseLooked;
    internal static HealthComponent shielding;

    /// <summary>
    /// Per-attacker Time.time values before which the warning or tickle line may not repeat; each
    /// is set 12 seconds ahead.
    /// </summary>
    private static readonly Dictionary<GameObject, float> warned = new Dictionary<GameObject, float>();
    private static readonly Dictionary<GameObject, float> tickled = new Dictionary<GameObject, float>();

    private static bool HasBrothersPromise(Inventory inv)
    {
        if (!inv) return false;
        if (!promiseLooked)
        {
            promiseLooked = true;
            foreach (ItemDef def in ItemCatalog.allItemDefs)
                if (def && def.nameToken == "ENEMIES_RETURNS_JUDGEMENT_ITEM_LUNARFLOWER_NAME") { promiseIndex = def.itemIndex; break; }
        }
        return promiseIndex != ItemIndex.None && inv.GetItemCountEffective(promiseIndex) > 0;
    }

    static bool Prefix(HealthComponent __instance, DamageInfo __0)
    {
        try
        {
            // Clients and every body other than the newt get the original damage untouched.
            if (!NetworkServer.active || __0 == null || !__instance || !__instance.body) return true;
            if (!__instance.body.name.StartsWith("ShopkeeperBody", StringComparison.Ordinal)) return true;

            var attacker = __0.attacker ? __0.attacker.GetComponent<CharacterBody>() : null;
            bool pledged = attacker && attacker.inventory
                && attacker.inventory.GetItemCountEffective(DLC1Content.Items.CritGlassesVoid) > 0;
            // An attacker without the item, or any attacker when reflection is off, only triggers
            // the tickle line.
            if (attacker && (!pledged || !Plugin.VoidReflect.Value))
                Tickled(attacker.gameObject);
            if (!Plugin.VoidReflect.Value) return true;
            // Set before the remaining early returns so the boss override covers every hit from
            // here on.
            shielding = __instance;
            if (!attacker || !attacker.inventory || !attacker.healthComponent || !attacker.healthComponent.alive) return true;

            int stack = attacker.inventory.GetItemCountEffective(DLC1Content.Items.CritGlassesVoid);
            if (stack <= 0) return true;

            // CheckRoll takes a percent, so 2 stacks at proc coefficient 1 give 2 × 0.5 × 1 = 1%
            // per hit; a proc coefficient of 0 never reflects.
            if (!Util.CheckRoll(stack * 0.5f * __0.procCoefficient, attacker.master))
            {
                // A failed roll lets the hit land and warns about the lens at most once per 12
                // seconds per attacker.
                if (!warned.TryGetValue(attacker.gameObject, out float next) || Time.time >= next)
                {
                    warned[attacker.gameObject] = Time.time + 12f;
                    NewtVoice.Say(NewtVoice.LensWarning);
                }
                return true;
            }

            var newt = __instance.gameObject;
            bool saved = HasBrothersPromise(attacker.inventory);
            // Both body and master are recorded because the death patch matches the death report
            // on either one. The death comes inside Suicide, so a saved player is never recorded.
            if (!saved)
            {
                reflected.Add(attacker.gameObject);
                if (attacker.master) reflected.Add(attacker.master.gameObject);
            }
            // The master is captured before Suicide so the revive wait can look up its new body
            // afterwards.
            var victim = attacker.master;
            attacker.healthComponent.Suicide(newt, newt, new DamageTypeCombo(DamageType.VoidDeath, DamageTypeExtended.Generic, DamageSource.NoneSpecified));
            if (saved)
            {
                KickAfterRevive(newt, victim, 0);
            }
            else
            {
                NewtVoice.Say(NewtVoice.Solo ? NewtVoice.VoidLostSolo : NewtVoice.VoidLost, 0.8f);
                Kick(newt);
            }
            // Returning false skips the original damage, so the newt takes nothing from the
            // reflected hit.
            return false;
        }
        catch (Exception e) { Plugin.Log.LogError(e); return true; }
    }

    static void Kick(GameObject newt)
    {
        if (!newt) return;
        var esm = EntityStateMachine.FindByCustomName(newt, "Body");
        // Leaves an ongoing kick alone instead of restarting it. The line was said already, so the kick stays
        // quiet; set only when a kick starts, so this one consumes it.
        if (esm && !(esm.state is KickFromShop)) { KickPatch.quietOnce = true; esm.SetNextState(new KickFromShop()); }
    }

    // waits for the victim's revived body before kicking.
    static void KickAfterRevive(GameObject newt, CharacterMaster victim, int tries)
    {
        Plugin.Delay(0.1f, () =>
        {
            try
            {
                if (!NetworkServer.active || !newt || !NewtEvents.IsBazaar()) return;
                var body = victim ? victim.GetBody() : null;
                bool revived = body && body.healthComponent && body.healthComponent.alive;
                // Retries every 0.1 seconds up to 120 times, about 12 seconds; after that the line
                // and kick happen whether or not a revived body appeared.
                if (!revived && tries < 120) { KickAfterRevive(newt, victim, tries + 1); return; }
                NewtVoice.Say(NewtVoice.PromiseKept);
                Kick(newt);
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        });
    }

    static void Tickled(GameObject attacker)
    {
        // The tickle line is suppressed once the newt has kicked this stage.
        if (KickPatch.kickedThisStage) return;
        if (tickled.TryGetValue(attacker, out float next) && Time.time < next) return;
        tickled[attacker] = Time.time + 12f;
        NewtVoice.Say(NewtVoice.Tickle, 0.2f);
    }

    static void Postfix() { shielding = null; } // Prefix runs the hit on a true return; postfixes
    static Exception Finalizer(Exception __exception) { shielding = null; return __exception; } // are skipped by an exception
}

[HarmonyPatch(typeof(CharacterBody), "get_isBoss")]
static class BossShieldPatch
{
    static void Postfix(CharacterBody __instance, ref bool __result)
    {
        // Only the body being shielded is changed, and only from false to true.
        if (VoidReflectPatch.shielding != null && !__result && VoidReflectPatch.shielding.body == __instance) __result = true;
    }
}

[HarmonyPatch(typeof(GlobalEventManager), "OnPlayerCharacterDeath")]
static class VoidReflectDeathPatch
{
    internal static bool active;
    static void Prefix(DamageReport __0)
    {
        // Decided before the original runs so the postfix knows whether to act; the finally block
        // below resets it so it cannot carry into the next death.
        active = __0 != null && __0.victimBody &&
                 (VoidReflectPatch.reflected.Contains(__0.victimBody.gameObject)
                 || (__0.victimMaster && VoidReflectPatch.reflected.Contains(__0.victimMaster.gameObject)));
    }
    static void Postfix(DamageReport __0, NetworkUser __1)
    {
        try
        {
            if (!active) return;
            // The player's final message becomes the custom death quote token.
            if (__1 && __1.masterController) __1.masterController.finalMessageTokenServer = VoidReflectPatch.DeathToken;
            if (__0.victimBody) VoidReflectPatch.reflected.Remove(__0.victimBody.gameObject);
            if (__0.victimMaster) VoidReflectPatch.reflected.Remove(__0.victimMaster.gameObject);
        }
        catch (Exception e) { Plugin.Log.LogError(e); }
        finally { active = false; }
    }
}
