/*
 * Replaces the Tricorn's targeting and firing inside the bazaar whenever Newt is the one aimed at.
 * The UpdateTargets prefix finds Newt in a cone in front of the aim ray. It writes his hurtbox
 * into the slot's private currentTarget and points the target indicator at a fingertip transform,
 * skipping the vanilla scan. The FireBossHunter prefix asks AimedNewt, which prefers that stored
 * target and falls back to the same cone test. When it gets Newt, it skips the vanilla fire, plays
 * the effects on the shooter, swaps the equipment to its consumed form and drops the shooter to
 * one health. It then switches Newt into KickFromShop with KickPatch.quietOnce set, so the kick
 * line is not spoken a second time. Effect prefabs, the indicator prefab and each Newt's finger
 * transform are cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace NewtsBargain {
    // The Tricorn backfires on whoever fires it at Newt in the bazaar: the shooter is left on one point of
    // health with no shield, the Tricorn is spent, and Newt drives the visitors out.
    [HarmonyPatch(typeof(EquipmentSlot), "FireBossHunter")]
    internal static class TricornPatch {
        /// <summary>
        /// Filled lazily by Fx and reused across fires.
        /// </summary>
        private static GameObject killFx, hatFx, gunFx;

        /// <summary>
        /// Returning true lets the vanilla fire run; any exception also falls back to it.
        /// </summary>
        private static bool Prefix(EquipmentSlot __instance, ref bool __result) {
            try {
                if (!NetworkServer.active || !__instance || !NewtEvents.IsBazaar()) return true;   // only in the bazaar
                GameObject newt = TricornAim.AimedNewt(__instance);
                if (!newt) return true;                                            // not aimed at Newt

                NewtVoice.Say(NewtVoice.TricornLaugh, 0.3f);
                Backfire(__instance.characterBody, newt);
                Spend(__instance);

                // The shooter is left on one point of health with no shield.
                HealthComponent hc = __instance.characterBody ? __instance.characterBody.healthComponent : null;
                // Writes go through the networked setters; NewtHealthFloorPatch clamps only Newt's
                // health, so the shooter's value of 1 stands.
                if (hc && hc.alive) { hc.Networkshield = 0f; hc.Networkhealth = 1f; }

                // If Newt is already in KickFromShop, no second kick is queued. quietOnce is set
                // before the state change so that KickPatch's postfix consumes it on the next
                // entry.
                EntityStateMachine body = EntityStateMachine.FindByCustomName(newt, "Body");
                if (body && !(body.state is EntityStates.NewtMonster.KickFromShop)) {
                    KickPatch.quietOnce = true;
                    body.SetNextState(new EntityStates.NewtMonster.KickFromShop());
                }
                // The vanilla method is skipped, and the caller receives true as the fire's
                // result.
                __result = true;
                return false;
            } catch (Exception e) { Plugin.Log.LogError(e); return true; }
        }

        // The Tricorn's kill effects, played on the shooter and on the held model.
        private static GameObject Fx(ref GameObject cache, string key) {
            // Loads synchronously on first use; a null result is retried on the next call.
            if (!cache) cache = Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();
            return cache;
        }
        private static void Backfire(CharacterBody body, GameObject newt) {
            try {
                if (!body) return;
                Vector3 mine = body.corePosition;
                // Without Newt, it aims at a point one unit ahead of the shooter.
                Vector3 at = newt ? newt.transform.position : mine + body.transform.forward;

                GameObject kill = Fx(ref killFx, "RoR2/DLC1/BossHunter/BossHunterKillEffect.prefab");
                if (kill) EffectManager.SpawnEffect(kill, new EffectData {
                    origin = mine, rotation = Util.QuaternionSafeLookRotation(mine - at, Vector3.up) }, true);

                CharacterModel model = body.modelLocator && body.modelLocator.modelTransform
                    ? body.modelLocator.modelTransform.GetComponent<CharacterModel>() : null;
                // Without a CharacterModel, only the kill effect plays.
                if (!model) return;
                GameObject hat = Fx(ref hatFx, "RoR2/DLC1/BossHunter/BossHunterHatEffect.prefab");
                GameObject gun = Fx(ref gunFx, "RoR2/DLC1/BossHunter/BossHunterGunEffect.prefab");
                // The display named DisplayTricorn gets the hat effect at its own pose. Every
                // other Tricorn display gets the gun effect turned toward the shooter's core. Both
                // are scaled by the local x scale.
                foreach (GameObject disp in model.GetEquipmentDisplayObjects(DLC1Content.Equipment.BossHunter.equipmentIndex)) {
                    if (!disp) continue;
                    Transform t = disp.transform;
                    if (disp.name.Contains("DisplayTricorn")) {
                        if (hat) EffectManager.SpawnEffect(hat, new EffectData {
                            origin = t.position, rotation = t.rotation, scale = t.localScale.x }, true);
                    } else if (gun) {
                        EffectManager.SpawnEffect(gun, new EffectData {
                            origin = t.position, rotation = Util.QuaternionSafeLookRotation(mine - t.position, Vector3.up),
                            scale = t.localScale.x }, true);
                    }
                }
            } catch (Exception e) { Plugin.Log.LogError(e); }
        }

        // Spends the Tricorn: a transform notification, then the swap to the consumed Tricorn through the slot's
        // own result if it can be found, else directly on the inventory, and the slot's target is cleared.
        private static void Spend(EquipmentSlot slot) {
            CharacterBody body = slot.characterBody;
            if (!body || !body.inventory) return;
            EquipmentIndex consumed = DLC1Content.Equipment.BossHunterConsumed.equipmentIndex;
            try { CharacterMasterNotificationQueue.SendTransformNotification(body.master,
                body.inventory.currentEquipmentIndex, consumed, CharacterMasterNotificationQueue.TransformationType.Default); }
            catch { /* cosmetics only; the swap below is the game state */ }
            // If the nested result type and SetFireEquipmentResult both exist, a default result is
            // built and its transform target is set when the field exists. The result is then
            // handed to the slot. Otherwise the inventory's equipment is set directly.
            Type res = typeof(EquipmentSlot).GetNestedType("FireEquipmentResult", BindingFlags.Public | BindingFlags.NonPublic);
            MethodInfo setRes = AccessTools.Method(typeof(EquipmentSlot), "SetFireEquipmentResult");
            if (res != null && setRes != null) {
                object result = Activator.CreateInstance(res);
                FieldInfo f = AccessTools.Field(res, "equipmentIndexToTransformInto");
                if (f != null) f.SetValue(result, consumed);
                setRes.Invoke(slot, new[] { result });
            } else body.inventory.SetEquipmentIndex(consumed);
            // The stale target is cleared after the swap, when the method exists.
            MethodInfo inval = AccessTools.Method(typeof(EquipmentSlot), "InvalidateCurrentTarget");
            if (inval != null) inval.Invoke(slot, null);
        }
    }

    // Who the Tricorn is aimed at: the fire patch asks it, and in the bazaar it also keeps the target and the
    // reticle on Newt while he is in the cone.
    [HarmonyPatch(typeof(EquipmentSlot), "UpdateTargets")]
    internal static class TricornAim {
        private static GameObject prefab;
        /// <summary>
        /// Makes the lookup run at most once even when it yields null.
        /// </summary>
        private static bool prefabTried;

        private static readonly FieldInfo currentTarget = AccessTools.Field(typeof(EquipmentSlot), "currentTarget");
        private static readonly FieldInfo indicator = AccessTools.Field(typeof(EquipmentSlot), "targetIndicator");
        /// <summary>
        /// Keyed by body; an entry whose Transform has been destroyed is looked up again by Finger.
        /// </summary>
        private static readonly Dictionary<CharacterBody, Transform> fingers = new Dictionary<CharacterBody, Transform>();

        private static bool Prefix(EquipmentSlot __instance, EquipmentIndex __0) {
            try {
                // __0 is the equipment being targeted; only the Tricorn in the bazaar is
                // redirected.
                if (!__instance || __0 != DLC1Content.Equipment.BossHunter.equipmentIndex || !NewtEvents.IsBazaar()) return true;

                CharacterBody newt = InCone(__instance);
                if (!newt) return true;                                                        // the vanilla scans stand
                // Priority: the sniper weak point, then the main hurtbox, then the group's first
                // hurtbox.
                HurtBox target = WeakPoint(newt) ?? newt.mainHurtBox;
                if (!target && newt.hurtBoxGroup && newt.hurtBoxGroup.hurtBoxes != null && newt.hurtBoxGroup.hurtBoxes.Length > 0)
                    target = newt.hurtBoxGroup.hurtBoxes[0];
                // Builds the field's own type from a single HurtBox argument through reflection.
                if (target) currentTarget.SetValue(__instance, Activator.CreateInstance(currentTarget.FieldType, new object[] { target }));

                // The reticle sits on his fingertip.
                Indicator ind = indicator != null ? indicator.GetValue(__instance) as Indicator : null;
                GameObject reticle = IndicatorPrefab();
                if (ind != null && reticle) {
                    Transform fx = Finger(newt);
                    if (ind.visualizerPrefab != reticle) ind.visualizerPrefab = reticle;
                    if (ind.targetTransform != fx) ind.targetTransform = fx;
                    if (!ind.active) ind.active = true;
                }
                // Skipping the vanilla method keeps its scan from overwriting the target and
                // indicator set here.
                return false;
            } catch (Exception e) { Plugin.Log.LogError(e); return true; }
        }

        // The LegacyResourcesAPI wrapper is found by type name at runtime, so nothing is compiled against it;
        // Addressables are the fallback.
        private static GameObject IndicatorPrefab() {
            if (prefab || prefabTried) return prefab;
            prefabTried = true;
            try {
                foreach (System.Reflection.Assembly asm in System.AppDomain.CurrentDomain.GetAssemblies()) {
                    // Both the unqualified and the RoR2-namespaced names are tried in every loaded
                    // assembly.
                    Type wrapper = asm.GetType("LegacyResourcesAPI") ?? asm.GetType("RoR2.LegacyResourcesAPI");
                    if (wrapper == null) continue;
                    foreach (MethodInfo m in wrapper.GetMethods(BindingFlags.Public | BindingFlags.Static)) {
                        // Takes the first static generic Load with one parameter and closes it
                        // over GameObject.
                        if (m.Name == "Load" && m.IsGenericMethodDefinition && m.GetParameters().Length == 1) {
                            prefab = m.MakeGenericMethod(typeof(GameObject)).Invoke(null,
                                new object[] { "Prefabs/BossHunterIndicator" }) as GameObject;
                            break;
                        }
                    }
                    if (prefab) break;
                }
            } catch (Exception e) { Plugin.Log.LogWarning("Tricorn reticle (legacy): " + e.Message); }
            // Addressables are tried only when the legacy path produced nothing.
            if (!prefab) {
                try { prefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/BossHunter/BossHunterIndicator.prefab")
                    .WaitForCompletion(); }
                catch (Exception e) { Plugin.Log.LogWarning("Tricorn reticle (addressables): " + e.Message); }
            }
            return prefab;
        }

        /// <summary>
        /// Uses the body's own hurtbox group, or the model's when the body has none. Returns the
        /// first hurtbox flagged as a sniper target, else null.
        /// </summary>
        internal static HurtBox WeakPoint(CharacterBody newt) {
            HurtBoxGroup group = newt.hurtBoxGroup;
            if (!group && newt.modelLocator && newt.modelLocator.modelTransform)
                group = newt.modelLocator.modelTransform.GetComponent<HurtBoxGroup>();
            if (group && group.hurtBoxes != null)
                foreach (HurtBox hb in group.hurtBoxes) if (hb && hb.isSniperTarget) return hb;
            return null;
        }

        // The weak point, else a fingertip of the right hand, else the main hurtbox or the body itself.
        private static Transform Finger(CharacterBody newt) {
            // A cached transform is reused only while it still exists.
            if (fingers.TryGetValue(newt, out Transform cached) && cached) return cached;
            HurtBox wp = WeakPoint(newt);
            Transform fx = wp ? wp.transform : null;
            Transform root = newt.modelLocator ? newt.modelLocator.modelTransform : null;
            if (root && !fx) {
                // Names are tried in order, searching inactive children too. If finger2.3.r_end is
                // missing but finger1.3.r_end exists, the latter is used.
                foreach (string want in new[] { "finger2.3.r_end", "finger1.3.r_end", "finger2.3.r", "hand.r" }) {
                    foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                        if (t.name == want) { fx = t; break; }
                    if (fx) break;
                }
            }
            // The last fallback, so the result is never null for a live body.
            if (!fx) fx = newt.mainHurtBox ? newt.mainHurtBox.transform : newt.transform;
            fingers[newt] = fx;
            return fx;
        }

        private static HurtBox CurrentHurtBox(EquipmentSlot slot) {
            try {
                // Reads currentTarget.hurtBox through Traverse; any failure yields null.
                return HarmonyLib.Traverse.Create(slot).Field("currentTarget").Field("hurtBox").GetValue<HurtBox>();
            } catch { return null; }
        }

        // Newt counts as aimed at when his center or his fingertip is within 15 degrees of the aim, closer than 250 m.
        private static CharacterBody InCone(EquipmentSlot slot) {
            CharacterBody me = slot.characterBody;
            if (!me || !me.inputBank) return null;
            Ray ray = me.inputBank.GetAimRay();
            // Returns the first matching Newt in the instance list's order.
            foreach (CharacterBody b in CharacterBody.readOnlyInstancesList) {
                if (!b || !IsNewt(b)) continue;
                Vector3 c = b.corePosition - ray.origin;
                Vector3 f = Finger(b).position - ray.origin;
                // The smaller of the two angles is used, but distance is checked only to the core.
                // A core 20° off with a fingertip 12° off still counts within 250 m.
                float ang = Mathf.Min(Vector3.Angle(ray.direction, c), Vector3.Angle(ray.direction, f));
                if (c.magnitude < 250f && ang < 15f) return b;
            }
            return null;
        }

        // The slot's current target if it is Newt, else whoever is in the cone.
        internal static GameObject AimedNewt(EquipmentSlot slot) {
            // A target already stored on the slot wins over the cone test; the health component's
            // object is returned.
            HurtBox hb = CurrentHurtBox(slot);
            if (hb && hb.healthComponent && hb.healthComponent.body && IsNewt(hb.healthComponent.body))
                return hb.healthComponent.gameObject;
            CharacterBody cone = InCone(slot);
            return cone ? cone.gameObject : null;
        }

        private static bool IsNewt(CharacterBody b) {
            // A prefix match, so instantiated copies with a suffix after ShopkeeperBody also
            // count.
            return b.name.StartsWith("ShopkeeperBody", StringComparison.Ordinal);
        }
    }
}
