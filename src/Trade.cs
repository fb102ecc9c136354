/*
 * Adds pearl deals to the Newt shopkeeper in Risk of Rain 2: an Elegy of Extinction for pearls
 * (and optionally a lunar item), purifying a void item, and refining Pearls into an Irradiant
 * Pearl. If the Enemies Returns trader type exists, Setup puts Harmony prefixes on its interaction
 * methods; otherwise a PearlTrader is added to the shopkeeper prefab once the game has loaded.
 * NextDeal picks the first deal available in the order Elegy, Purify, Refine, and both the prompt
 * text (ContextFor) and the action (PearlTrade) go through it. Deals taken are counted per player
 * in a shared dictionary that keeps its counts until ResetVisit clears it. Payouts go through
 * Give, which plays a kick effect and spawns the pickup droplet 1.2 seconds later.
 */
using HarmonyLib;
using RoR2;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace NewtsBargain
{
    /// <summary>
    /// Static helpers that both the patched Enemies Returns trader and the menu code call; all
    /// state here is static and shared across players.
    /// </summary>
    static class Trade
    {
        // Enemies Returns' own Newt trader, when that mod is loaded
        static Type erTrader;
        /// <summary>
        /// Reflection handles into the Enemies Returns trader; each stays null when the mod or that
        /// member is absent, and the readers below check before use.
        /// </summary>
        static FieldInfo erTake, erGive, erAvailable;
        /// <summary>
        /// Set to false by DoRock after a barter; when it is null, DoRock skips that step.
        /// </summary>
        static MethodInfo erSetAvailable;

        internal static void Setup(Harmony harmony)
        {
            // TypeByName gives null when Enemies Returns isn't loaded, so none of the er fields
            // are filled and no patch is applied.
            erTrader = AccessTools.TypeByName("EnemiesReturns.Behaviors.Judgement.Newt.NewtTrader");
            if (erTrader != null)
            {
                erTake = AccessTools.Field(erTrader, "itemToTake");
                erGive = AccessTools.Field(erTrader, "itemToGive");
                erAvailable = AccessTools.Field(erTrader, "available");
                erSetAvailable = AccessTools.PropertySetter(erTrader, "Networkavailable");
                // A failing Patch call throws, so any patches after it in this block are not
                // applied; the error is only logged.
                try
                {
                    // Each prefix can return false to skip the original method and supply its own
                    // result.
                    harmony.Patch(AccessTools.Method(erTrader, "GetInteractability"),
                        prefix: new HarmonyMethod(typeof(Trade), nameof(ErInteractability)));
                    harmony.Patch(AccessTools.Method(erTrader, "OnInteractionBegin"),
                        prefix: new HarmonyMethod(typeof(Trade), nameof(ErInteract)));
                    harmony.Patch(AccessTools.Method(erTrader, "GetContextString"),
                        prefix: new HarmonyMethod(typeof(Trade), nameof(ErContext)));
                }
                catch (Exception e) { Plugin.Log.LogError("Enemies Returns Newt hook failed: " + e); }
            }

            // Runs once the game has loaded, when the RoboMando assembly can be found; every
            // loaded assembly is searched by type name, so no reference to that mod is needed.
            RoR2Application.onLoad += () =>
            {
                // RoboMando's hidden skin change can throw; swallow the error
                // so the revival still finishes
                try
                {
                    Type hidden = null;
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        // The false argument makes GetType return null instead of throwing when
                        // the type is absent.
                        hidden = a.GetType("RefurbishedRoboMando.HiddenSkin", false);
                        if (hidden != null) break;
                    }
                    MethodInfo change = hidden != null ? AccessTools.Method(hidden, "ChangeSkin") : null;
                    // Leaves only this lambda when RoboMando or its method is absent; the later
                    // onLoad handler still runs.
                    if (change == null) return;
                    harmony.Patch(change,
                        finalizer: new HarmonyMethod(typeof(Trade), nameof(SwallowSkinError)));
                    Plugin.Log.LogInfo("Guarded RoboMando's hidden skin so revives finish.");
                }
                catch (Exception e) { Plugin.Log.LogError("RoboMando skin guard failed: " + e); }
            };

            // Registered after the guard; it reads erTrader, which Setup has already filled above.
            RoR2Application.onLoad += AddOwnTraderIfNeeded;
        }

        /// <summary>
        /// Harmony finalizer: returning null discards whatever ChangeSkin threw, so its caller
        /// carries on as if it had succeeded.
        /// </summary>
        static System.Exception SwallowSkinError(System.Exception __exception)
        {
            return null;
        }

        // Newt gets our own trader only when Enemies Returns hasn't given him one.
        static void AddOwnTraderIfNeeded()
        {
            try
            {
                // WaitForCompletion blocks until the prefab loads; components added here go on the
                // prefab, so every Newt spawned from it afterward has them.
                GameObject shopkeeper = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Shopkeeper/ShopkeeperBody.prefab").WaitForCompletion();
                if (!shopkeeper) return;
                // With the Enemies Returns trader on the prefab, the Harmony prefixes handle
                // interaction and no second trader is added.
                if (erTrader != null && shopkeeper.GetComponent(erTrader)) return;
                if (shopkeeper.GetComponent<PearlTrader>()) return;   // already set up by a reload

                shopkeeper.AddComponent<PearlTrader>();
                // The highlight points at the Newt mesh when that path exists; otherwise it is
                // added without a target renderer.
                if (!shopkeeper.GetComponent<Highlight>())
                {
                    Highlight hl = shopkeeper.AddComponent<Highlight>();
                    Transform mesh = shopkeeper.transform.Find("ModelBase/mdlNewtShopkeeper/NewtMesh");
                    if (mesh) hl.targetRenderer = mesh.GetComponent<Renderer>();
                }
                if (!shopkeeper.GetComponent<EntityLocator>())
                {
                    shopkeeper.AddComponent<EntityLocator>().entity = shopkeeper;
                }
                Plugin.Log.LogInfo("Added the pearl trade to Newt.");
            }
            catch (Exception e) { Plugin.Log.LogError("Newt setup failed: " + e); }
        }

        /// <summary>
        /// Null when the activator is missing or has no CharacterBody; the helpers here treat a
        /// null inventory as holding nothing, so Pearls gives 0 and NextDeal gives None.
        /// </summary>
        internal static Inventory Inv(Interactor activator)
        {
            if (!activator) return null;
            CharacterBody cb = activator.GetComponent<CharacterBody>();
            return cb ? cb.inventory : null;
        }

        // how often each of Newt's deals was taken this visit, per player
        static readonly Dictionary<string, int> dealsThisVisit = new Dictionary<string, int>();

        /// <summary>
        /// Clears the counts for every player at once, not for a single inventory.
        /// </summary>
        internal static void ResetVisit() { dealsThisVisit.Clear(); }

        /// <summary>
        /// None is the default; NextDeal checks the other three in the order Elegy, Purify, Refine.
        /// </summary>
        internal enum Deal { None, Elegy, Purify, Refine }

        /// <summary>
        /// The key is the inventory's network id value; a null inventory, or one without a
        /// NetworkIdentity, maps to 0, so such inventories share counts.
        /// </summary>
        static uint Key(Inventory inv)
        {
            NetworkIdentity id = inv ? inv.GetComponent<NetworkIdentity>() : null;
            return id ? id.netId.Value : 0u;
        }

        /// <summary>
        /// Keys combine the id and the deal name, e.g. net id 5 and Elegy give "5:Elegy"; a missing
        /// key leaves used at 0 through TryGetValue.
        /// </summary>
        static int Used(Inventory inv, Deal d)
        {
            int used;
            dealsThisVisit.TryGetValue(Key(inv) + ":" + d, out used);
            return used;
        }

        static void Count(Inventory inv, Deal d) { dealsThisVisit[Key(inv) + ":" + d] = Used(inv, d) + 1; }

        /// <summary>
        /// Only permanent stacks, as reported by GetItemCountPermanent, pay for deals.
        /// </summary>
        static int Pearls(Inventory inv) { return inv ? inv.GetItemCountPermanent(RoR2Content.Items.Pearl) : 0; }
        static int Irradiants(Inventory inv) { return inv ? inv.GetItemCountPermanent(RoR2Content.Items.ShinyPearl) : 0; }

        // the lunar item the Elegy takes, leaving out hidden items and the
        // Heresy replacements
        static readonly List<ItemIndex> lunarScratch = new List<ItemIndex>();

        /// <summary>
        /// Collects eligible lunars in acquisition order; with random false the first-acquired one
        /// is returned (used for availability checks), with random true ElegyTrade gets a uniform
        /// pick. The scratch list is reused and overwritten by the next call.
        /// </summary>
        internal static ItemIndex LunarToTake(Inventory inv, bool random)
        {
            lunarScratch.Clear();
            if (!inv) return ItemIndex.None;
            foreach (ItemIndex i in inv.itemAcquisitionOrder)
            {
                ItemDef def = ItemCatalog.GetItemDef(i);
                if (!def || def.tier != ItemTier.Lunar || def.hidden) continue;
                // An item that is listed but has no permanent stacks is skipped.
                if (inv.GetItemCountPermanent(i) <= 0) continue;
                if (def == RoR2Content.Items.LunarPrimaryReplacement
                    || def == RoR2Content.Items.LunarSecondaryReplacement
                    || def == RoR2Content.Items.LunarUtilityReplacement
                    || def == RoR2Content.Items.LunarSpecialReplacement) continue;
                lunarScratch.Add(i);
            }
            if (lunarScratch.Count == 0) return ItemIndex.None;
            // Random.Range with ints excludes the upper bound, so the index runs from 0 to
            // Count-1.
            return random ? lunarScratch[UnityEngine.Random.Range(0, lunarScratch.Count)] : lunarScratch[0];
        }

        // each void item to the healthy items it corrupts
        static Dictionary<ItemIndex, List<ItemIndex>> voidPairs;

        /// <summary>
        /// Built once on first use and cached; if building throws partway, the partial map is kept
        /// and is not rebuilt, since voidPairs is already set.
        /// </summary>
        static Dictionary<ItemIndex, List<ItemIndex>> VoidPairs()
        {
            if (voidPairs != null) return voidPairs;
            voidPairs = new Dictionary<ItemIndex, List<ItemIndex>>();
            try
            {
                // Keyed by itemDef2 (the void item) with a list of itemDef1 entries (its healthy
                // counterparts); a void item paired with two healthy items maps to a two-entry
                // list, and repeated pairs are not added twice.
                foreach (ItemDef.Pair pair in ItemCatalog.GetItemPairsForRelationship(DLC1Content.ItemRelationshipTypes.ContagiousItem))
                {
                    if (!pair.itemDef1 || !pair.itemDef2) continue;
                    List<ItemIndex> list;
                    if (!voidPairs.TryGetValue(pair.itemDef2.itemIndex, out list))
                        voidPairs[pair.itemDef2.itemIndex] = list = new List<ItemIndex>();
                    if (!list.Contains(pair.itemDef1.itemIndex)) list.Add(pair.itemDef1.itemIndex);
                }
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
            return voidPairs;
        }

        // whether the inventory holds any void item
        internal static bool HasVoidItem(Inventory inv)
        {
            if (!inv) return false;
            var voids = VoidPairs();
            foreach (ItemIndex i in inv.itemAcquisitionOrder)
            {
                if (voids.ContainsKey(i) && inv.GetItemCountPermanent(i) > 0) return true;
            }
            return false;
        }

        /// <summary>
        /// VoidTier3 and VoidBoss items cost one Irradiant Pearl to purify; every other void tier
        /// costs one Pearl.
        /// </summary>
        static bool NeedsIrradiant(ItemDef voidDef)
        {
            return voidDef.tier == ItemTier.VoidTier3 || voidDef.tier == ItemTier.VoidBoss;
        }

        // a void item Newt could return to normal, cost paid
        internal static ItemIndex VoidToPurify(Inventory inv)
        {
            // Returns the first void item in acquisition order whose cost the player can pay, so a
            // red void item that is unaffordable is passed over for a later cheaper one.
            if (!inv) return ItemIndex.None;
            var voids = VoidPairs();
            foreach (ItemIndex i in inv.itemAcquisitionOrder)
            {
                if (!voids.ContainsKey(i) || inv.GetItemCountPermanent(i) <= 0) continue;
                ItemDef def = ItemCatalog.GetItemDef(i);
                if (!def) continue;
                if (NeedsIrradiant(def) ? Irradiants(inv) >= 1 : Pearls(inv) >= 1) return i;
            }
            return ItemIndex.None;
        }

        // what Newt would do now, first available in shop order.
        internal static Deal NextDeal(Inventory inv)
        {
            if (!inv) return Deal.None;
            // A TradesPerVisit of 0 or below is raised to 1 by Math.Max, so the Elegy is always
            // allowed at least once per visit.
            if (Plugin.PearlTrade.Value && Used(inv, Deal.Elegy) < Math.Max(1, Plugin.TradesPerVisit.Value))
            {
                // Either currency is enough: Cost Pearls or IrradiantCostValue Irradiant Pearls.
                if (Pearls(inv) >= Plugin.Cost || Irradiants(inv) >= Plugin.IrradiantCostValue)
                {
                    if (!Plugin.ElegyNeedsLunar.Value || LunarToTake(inv, false) != ItemIndex.None) return Deal.Elegy;
                }
            }
            // Purify and Refine are each limited to one use per visit, whatever TradesPerVisit is.
            if (Plugin.Purify.Value && Used(inv, Deal.Purify) < 1 && VoidToPurify(inv) != ItemIndex.None) return Deal.Purify;
            if (Plugin.Refine.Value && Used(inv, Deal.Refine) < 1 && Pearls(inv) >= Plugin.RefineCostValue) return Deal.Refine;
            return Deal.None;
        }

        /// <summary>
        /// True for any deal, not only one paid in Pearls.
        /// </summary>
        internal static bool HasPearl(Inventory inv) { return NextDeal(inv) != Deal.None; }

        // the Elegy trade on its own, for the menu.
        internal static bool ElegyAvailable(Inventory inv)
        {
            // Repeats the Elegy branch of NextDeal condition for condition, so the menu and the
            // deal picker agree only while both are kept the same.
            return inv && Plugin.PearlTrade.Value && Used(inv, Deal.Elegy) < Math.Max(1, Plugin.TradesPerVisit.Value)
                && (Pearls(inv) >= Plugin.Cost || Irradiants(inv) >= Plugin.IrradiantCostValue)
                && (!Plugin.ElegyNeedsLunar.Value || LunarToTake(inv, false) != ItemIndex.None);
        }

        internal static bool ElegyOffered() { return Plugin.PearlTrade.Value; }
        internal static bool ElegyDone(Inventory inv) { return Used(inv, Deal.Elegy) >= Math.Max(1, Plugin.TradesPerVisit.Value); }

        internal static string ElegyCost(Inventory inv)
        {
            // The Pearl price is shown when the player has enough Pearls or too few Irradiants.
            // With Cost 2, 1 Pearl, 3 Irradiants and IrradiantCostValue 1 this gives "1 Irradiant
            // Pearl"; with neither currency it falls back to the Pearl price.
            string paid = Pearls(inv) >= Plugin.Cost || Irradiants(inv) < Plugin.IrradiantCostValue
                ? (Plugin.Cost == 1 ? "1 Pearl" : Plugin.Cost + " Pearls")
                : (Plugin.IrradiantCostValue == 1 ? "1 Irradiant Pearl" : Plugin.IrradiantCostValue + " Irradiant Pearls");
            return Plugin.ElegyNeedsLunar.Value ? paid + " + a lunar item" : paid;
        }

        internal static bool RefineAvailable(Inventory inv)
        {
            return inv && Plugin.Refine.Value && Used(inv, Deal.Refine) < 1 && Pearls(inv) >= Plugin.RefineCostValue;
        }

        internal static bool RefineDone(Inventory inv) { return Used(inv, Deal.Refine) >= 1; }

        internal static bool PurifyOffered(Inventory inv)
        {
            // Uses HasVoidItem, not VoidToPurify, so Purify can be listed even when its cost can't
            // be paid.
            return inv && Plugin.Purify.Value && Used(inv, Deal.Purify) < 1 && HasVoidItem(inv);
        }

        // the rock barter Newt was born with, when Judgement gave him one.
        // Enemies Returns is soft, its assembly may not be there.
        internal static bool RockAvailable(UnityEngine.Component trader, Inventory inv)
        {
            // A null or destroyed trader counts as no barter.
            return trader && ErRock(trader, inv);
        }

        internal static ItemDef RockGive(UnityEngine.Component trader)
        {
            // The as cast gives null when the field doesn't hold an ItemDef.
            return trader && erGive != null ? erGive.GetValue(trader) as ItemDef : null;
        }

        internal static ItemDef RockTake(UnityEngine.Component trader)
        {
            return trader && erTake != null ? erTake.GetValue(trader) as ItemDef : null;
        }

        // the barter itself, for when the player takes it from the menu
        internal static void DoRock(UnityEngine.Component trader, Inventory inv)
        {
            // Rechecks through ErRock, which also guarantees erTake is set before the casts below.
            if (!RockAvailable(trader, inv)) return;
            ItemDef take = (ItemDef)erTake.GetValue(trader);
            ItemDef give = erGive.GetValue(trader) as ItemDef;
            // Takes every permanent stack of the wanted item, not just one.
            inv.RemoveItemPermanent(take, inv.GetItemCountPermanent(take));
            // Sets Networkavailable to false, after which ErRock reads the available field for
            // later checks.
            if (erSetAvailable != null) erSetAvailable.Invoke(trader, new object[] { false });
            if (give) Give(trader.gameObject, PickupCatalog.FindPickupIndex(give.itemIndex));
            NewtVoice.Say(NewtVoice.RockLines, 1.2f);
        }

        static string Name(ItemIndex i)
        {
            ItemDef d = ItemCatalog.GetItemDef(i);
            return d ? Language.GetString(d.nameToken) : "?";
        }

        // what the prompt offers right now
        internal static string ContextFor(Inventory inv)
        {
            switch (NextDeal(inv))
            {
                case Deal.Elegy:
                {
                    // NextDeal only chooses Elegy when Pearls or Irradiants suffice, so too few
                    // Pearls here means the Irradiant price applies.
                    string paid = Pearls(inv) >= Plugin.Cost
                        ? (Plugin.Cost == 1 ? "a Pearl" : Plugin.Cost + " Pearls")
                        : (Plugin.IrradiantCostValue == 1 ? "an Irradiant Pearl" : Plugin.IrradiantCostValue + " Irradiant Pearls");
                    return Plugin.ElegyNeedsLunar.Value ? "Offer a lunar item and " + paid : "Offer " + paid;
                }
                case Deal.Purify:
                    return "Purify a void item";
                case Deal.Refine:
                {
                    return "Offer " + Plugin.RefineCostValue + " Pearls";
                }
            }
            return string.Empty;
        }

        // What Newt does now. Whatever the menu offered is what runs, so the
        // card and the trade always agree.
        internal static void PearlTrade(GameObject newt, Inventory inv)
        {
            // The deal is recomputed at run time, so if the inventory changed after the prompt,
            // the deal that is first now is the one that runs.
            switch (NextDeal(inv))
            {
                case Deal.Elegy:
                    ElegyTrade(newt, inv);
                    break;
                case Deal.Purify:
                {
                    ItemIndex target = VoidToPurify(inv);
                    // RollResult gives None for a void item without counterparts, and then nothing
                    // is charged.
                    if (target != ItemIndex.None) DoPurify(newt, inv, target, RollResult(target));
                    break;
                }
                case Deal.Refine:
                    RefineTrade(newt, inv);
                    break;
            }
        }

        // the Elegy of Extinction for the pearl and the lunar item
        internal static void ElegyTrade(GameObject newt, Inventory inv)
        {
            // Looked up by name on every trade; when it isn't found, only a warning is logged and
            // nothing is taken.
            EquipmentIndex idx = EquipmentCatalog.FindEquipmentIndex(Plugin.ElegyName);
            if (idx == EquipmentIndex.None)
            {
                Plugin.Log.LogWarning("Elegy of Extinction not found.");
                return;
            }
            if (Plugin.ElegyNeedsLunar.Value)
            {
                ItemIndex lunar = LunarToTake(inv, true);
                if (lunar == ItemIndex.None) return;   // pool can change between offer and use
                inv.RemoveItemPermanent(lunar, 1);
            }
            // only once something has actually been taken
            Count(inv, Deal.Elegy);
            // Pearls are used when there are enough; otherwise the Irradiant cost is removed
            // without a further count check here, since PearlTrade only reaches this after
            // NextDeal chose Elegy.
            if (Pearls(inv) >= Plugin.Cost) inv.RemoveItemPermanent(RoR2Content.Items.Pearl, Plugin.Cost);
            else inv.RemoveItemPermanent(RoR2Content.Items.ShinyPearl, Plugin.IrradiantCostValue);
            Give(newt, PickupCatalog.FindPickupIndex(idx));
            NewtVoice.Say(NewtVoice.PearlLines, 1.2f);
            NewtFxMessage.Send(inv.gameObject, 2);
        }

        /// <summary>
        /// Picks uniformly among counterparts the current run allows; with no run, or none allowed,
        /// it picks from the full list.
        /// </summary>
        internal static ItemIndex RollResult(ItemIndex v)
        {
            List<ItemIndex> counterparts;
            if (v == ItemIndex.None || !VoidPairs().TryGetValue(v, out counterparts) || counterparts.Count == 0) return ItemIndex.None;
            // prefer a counterpart that is available in this run
            List<ItemIndex> fresh = counterparts.FindAll(o => Run.instance && Run.instance.IsItemAvailable(o));
            if (fresh.Count == 0) fresh = counterparts;
            return fresh[UnityEngine.Random.Range(0, fresh.Count)];
        }

        // every void item that has a healthy result to hand back
        internal static bool IsVoid(ItemIndex i) { return VoidPairs().ContainsKey(i); }

        // the items Newt might hand over: those available in this run, or all
        // of them when none are, so there is always something to give back.
        internal static List<ItemIndex> Counterparts(ItemIndex v)
        {
            List<ItemIndex> all;
            // A non-void item gives a new empty list rather than null.
            if (!VoidPairs().TryGetValue(v, out all)) return new List<ItemIndex>();
            // Unlike RollResult, with no run this filter keeps every counterpart; both end up
            // offering the whole list in that case.
            List<ItemIndex> fresh = all.FindAll(o => !Run.instance || Run.instance.IsItemAvailable(o));
            return fresh.Count > 0 ? fresh : all;
        }

        internal static bool CostsIrradiant(ItemIndex v)
        {
            ItemDef def = ItemCatalog.GetItemDef(v);
            return def && NeedsIrradiant(def);
        }

        /// <summary>
        /// A purify always costs exactly one of the relevant pearl type, whatever the stack size.
        /// </summary>
        internal static bool CanAfford(Inventory inv, ItemIndex v)
        {
            return CostsIrradiant(v) ? Irradiants(inv) >= 1 : Pearls(inv) >= 1;
        }

        internal static int PearlCount(Inventory inv) { return Pearls(inv); }
        internal static int IrradiantCount(Inventory inv) { return Irradiants(inv); }

        internal static bool PurifyUsed(Inventory inv) { return Used(inv, Deal.Purify) >= 1; }

        // takes the cost and swaps every stack of the void item for the result
        internal static void DoPurify(GameObject newt, Inventory inv, ItemIndex v, ItemIndex result)
        {
            // Gives up before anything is counted or charged when the def or the result is
            // missing.
            ItemDef def = ItemCatalog.GetItemDef(v);
            if (!def || result == ItemIndex.None) return;
            Count(inv, Deal.Purify);
            PurifyHint.purifiedThisRun = true;
            // Every stack is converted. With 3 stacks, one pearl is removed, the 3 void stacks are
            // removed, and 3 of the result are given.
            int count = inv.GetItemCountPermanent(v);
            inv.RemoveItemPermanent(NeedsIrradiant(def) ? RoR2Content.Items.ShinyPearl : RoR2Content.Items.Pearl, 1);
            inv.RemoveItemPermanent(v, count);
            inv.GiveItemPermanent(result, count);
            CharacterMaster master = inv.GetComponent<CharacterMaster>();
            if (master)
            {
                // A failing notification is ignored so that the trade still completes.
                try { CharacterMasterNotificationQueue.SendTransformNotification(master, v, result, CharacterMasterNotificationQueue.TransformationType.Default); }
                catch { }
            }
            NewtFxMessage.Send(newt, 4);
            NewtVoice.Say(NewtVoice.PurifyLines, 1.2f);
            Talk.Sync(inv);
        }

        // pearls in, an Irradiant Pearl back, nothing else moves.
        internal static void RefineTrade(GameObject newt, Inventory inv)
        {
            // Takes RefineCostValue Pearls with no count check here; the Irradiant Pearl comes as
            // a droplet through Give rather than straight into the inventory.
            Count(inv, Deal.Refine);
            inv.RemoveItemPermanent(RoR2Content.Items.Pearl, Plugin.RefineCostValue);
            Give(newt, PickupCatalog.FindPickupIndex(RoR2Content.Items.ShinyPearl.itemIndex));
            NewtVoice.Say(NewtVoice.RefineLines, 1.2f);
        }

        /// <summary>
        /// True only when the available field reads true, the wanted item is set, and the player
        /// holds at least one permanent stack of it; a missing available field counts as
        /// unavailable.
        /// </summary>
        static bool ErRock(object trader, Inventory inv)
        {
            if (!inv || erTake == null) return false;
            bool available = erAvailable != null && (bool)erAvailable.GetValue(trader);
            ItemDef take = erTake.GetValue(trader) as ItemDef;
            return available && take && inv.GetItemCountPermanent(take) > 0;
        }

        /// <summary>
        /// Harmony prefix where __0 is the original's first argument; returning false keeps this
        /// result, while an exception returns true so the original decides.
        /// </summary>
        static bool ErInteractability(object __instance, Interactor __0, ref Interactability __result)
        {
            try
            {
                Inventory inv = Inv(__0);
                __result = Talk.NeedsIntro(inv) || ErRock(__instance, inv) || HasPearl(inv) || Talk.CanChat(inv)
                    ? Interactability.Available : Interactability.Disabled;
                return false;
            }
            catch (Exception e) { Plugin.Log.LogError(e); return true; }
        }

        /// <summary>
        /// Priority: intro, the first talk of the visit, the trade menu, then chat; when none
        /// applies, true lets the Enemies Returns text stand.
        /// </summary>
        static bool ErContext(object __instance, Interactor __0, ref string __result)
        {
            try
            {
                Inventory inv = Inv(__0);
                if (Talk.NeedsIntro(inv)) { __result = Talk.Context; return false; }
                if (Talk.FirstOfVisit(inv)) { __result = Talk.Context; return false; }
                if (ErRock(__instance, inv) || HasPearl(inv)) { __result = TradeMenu.Context; return false; }
                if (Talk.CanChat(inv)) { __result = Talk.Context; return false; }
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
            return true;
        }

        /// <summary>
        /// Returns false on every path, so the original interaction never runs, on clients or after
        /// an error as well.
        /// </summary>
        static bool ErInteract(object __instance, Interactor __0)
        {
            try
            {
                // Only the server acts; elsewhere the interaction does nothing.
                if (!NetworkServer.active) return false;
                Component trader = __instance as Component;
                Inventory inv = Inv(__0);
                if (!trader || !inv) return false;
                // Follows the same order as ErContext so the action matches the prompt just shown.
                if (Talk.NeedsIntro(inv)) Talk.Intro(__0, inv);
                else if (Talk.FirstOfVisit(inv)) Talk.Chat(inv);
                else if (ErRock(__instance, inv) || HasPearl(inv)) TradeMenu.Open(trader.gameObject, inv, trader, __0);
                else if (Talk.CanChat(inv)) Talk.Chat(inv);
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
            return false;
        }

        internal static void Give(GameObject newt, PickupIndex pickup)
        {
            NetworkIdentity id = newt.GetComponent<NetworkIdentity>();
            // the kick that throws every barter up; the pick-up follows after it
            NewtFxMessage.Send(newt, 0);
            // The droplet comes 1.2 seconds after the kick effect; by then Newt may be gone or the
            // server stopped, and the callback checks both.
            Plugin.Delay(1.2f, () =>
            {
                if (!newt || !NetworkServer.active) return;
                // Launch velocity is 20 up plus 8 along Newt's facing.
                Vector3 vel = Vector3.up * 20f + newt.transform.forward * 8f;
                PickupDropletController.CreatePickupDroplet(new UniquePickup(pickup), newt.transform.position, vel);
            });
        }

        /// <summary>
        /// Replays the Body layer's Spawn state from a quarter through; it does nothing without an
        /// animator or when the layer is missing (index -1).
        /// </summary>
        internal static void PlayTalk(GameObject newt)
        {
            CharacterBody cb = newt.GetComponent<CharacterBody>();
            Transform model = cb && cb.modelLocator ? cb.modelLocator.modelTransform : null;
            Animator anim = model ? model.GetComponent<Animator>() : null;
            if (!anim) return;
            int layer = anim.GetLayerIndex("Body");
            if (layer >= 0) anim.Play("Spawn", layer, 0.25f);
        }

        // lightning for the stomp, timed by the model's animator
        internal static void PurifyStomp(GameObject newt)
        {
            CharacterBody cb = newt.GetComponent<CharacterBody>();
            Transform model = cb && cb.modelLocator ? cb.modelLocator.modelTransform : null;
            Animator anim = model ? model.GetComponent<Animator>() : null;
            if (!anim) return;
            // The added component fires the stomp lightning once the animator signals the hit.
            newt.AddComponent<StompLightning>().anim = anim;
        }

        /// <summary>
        /// Starts the Stomp state from the beginning at normal speed, then plays the Newt spawn
        /// sound when that string is set.
        /// </summary>
        internal static void PlayFx(GameObject newt)
        {
            CharacterBody cb = newt.GetComponent<CharacterBody>();
            Transform model = cb && cb.modelLocator ? cb.modelLocator.modelTransform : null;
            Animator anim = model ? model.GetComponent<Animator>() : null;
            if (anim)
            {
                int layer = anim.GetLayerIndex("Body");
                if (layer >= 0)
                {
                    anim.SetFloat("Stomp.playbackRate", 1f);
                    anim.Play("Stomp", layer, 0f);
                }
            }
            string snd = EntityStates.NewtMonster.SpawnState.spawnSoundString;
            if (!string.IsNullOrEmpty(snd)) Util.PlaySound(snd, newt);
        }
    }

    // The stomp's lightning, timed to the animator's hitBoxActive.
    public class StompLightning : MonoBehaviour
    {
        /// <summary>
        /// Assigned by PurifyStomp right after AddComponent.
        /// </summary>
        internal Animator anim;
        float age;

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            // Removes itself after 4 seconds or once the animator is gone, so it does not wait
            // forever if the curve never rises.
            if (!anim || age > 4f) { Destroy(this); return; }
            // Fires when the Stomp.hitBoxActive float goes above 0.5, then destroys itself, so the
            // sound and effect play only once.
            if (anim.GetFloat("Stomp.hitBoxActive") <= 0.5f) return;
            string snd = EntityStates.NewtMonster.KickFromShop.stompSoundString;
            if (!string.IsNullOrEmpty(snd)) Util.PlaySound(snd, gameObject);
            GameObject prefab = EntityStates.NewtMonster.KickFromShop.stompEffectPrefab;
            // The effect is placed at the HealthBarOrigin child on Newt.
            if (prefab) EffectManager.SimpleMuzzleFlash(prefab, gameObject, "HealthBarOrigin", false);
            Destroy(this);
        }
    }
}
