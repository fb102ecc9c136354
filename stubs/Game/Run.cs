// Stand-in for the game's run and stages (RoR2): the run with its drop lists and event flags, stages and their
// exits, drop tables, lunar pods, purchases and pickup droplets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// Keeps one run's state in a single process: Begin seeds two generators from one seed, fills
    /// the item and equipment lists from the catalogs (hidden items and locked unlockables left
    /// out), then regenerates every registered drop table before announcing the run. On the server
    /// a chest rolls its pickup from its table with the run's treasure generator, and buying it
    /// pays the cost, fires onPurchase and throws a droplet whose pickup goes to the body that
    /// takes it. A scene exit waits a moment and then asks the run to advance to its destination.
    /// </summary>
    public class Xoroshiro128Plus
    {
        ulong s0, s1;
        public Xoroshiro128Plus(ulong seed)
        {
            s0 = SplitMix(ref seed); s1 = SplitMix(ref seed);
        }
        static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }
        public ulong nextUlong
        {
            get
            {
                ulong a = s0, b = s1, result = a + b;
                b ^= a;
                s0 = ((a << 24) | (a >> 40)) ^ b ^ (b << 16);
                s1 = (b << 37) | (b >> 27);
                return result;
            }
        }
        public float nextNormalizedFloat => (nextUlong >> 40) / (float)(1UL << 24);
        public int RangeInt(int min, int max) => min + (int)(nextNormalizedFloat * (max - min)) % Math.Max(1, max - min);
    }

    public class Run : NetworkBehaviour
    {
        public static Run instance { get; private set; }
        public static event Action<Run> onRunStartGlobal;

        public int stageClearCount;
        public SceneDef nextStageScene;
        public Xoroshiro128Plus treasureRng, stageRng;
        internal readonly HashSet<string> expansions = new HashSet<string>();
        readonly HashSet<string> eventFlags = new HashSet<string>();
        readonly HashSet<ItemIndex> availableItems = new HashSet<ItemIndex>();
        readonly HashSet<EquipmentIndex> availableEquipment = new HashSet<EquipmentIndex>();

        public List<PickupIndex> availableTier1DropList = new List<PickupIndex>();
        public List<PickupIndex> availableTier2DropList = new List<PickupIndex>();
        public List<PickupIndex> availableTier3DropList = new List<PickupIndex>();
        public List<PickupIndex> availableBossDropList = new List<PickupIndex>();
        public List<PickupIndex> availableLunarItemDropList = new List<PickupIndex>();
        public List<PickupIndex> availableLunarEquipmentDropList = new List<PickupIndex>();
        public List<PickupIndex> availableEquipmentDropList = new List<PickupIndex>();
        public List<PickupIndex> availableLunarCombinedDropList = new List<PickupIndex>();
        public List<PickupIndex> availableVoidTier1DropList = new List<PickupIndex>();
        public List<PickupIndex> availableHexTierDropList = new List<PickupIndex>();

        internal void Begin(ulong seed)
        {
            instance = this;
            treasureRng = new Xoroshiro128Plus(seed);
            stageRng = new Xoroshiro128Plus(seed + 1);
            BuildDropTable();
            PickupDropTable.RegenerateAll(this);
            onRunStartGlobal?.Invoke(this);
        }

        void OnDestroy() { if (instance == this) instance = null; }

        public bool IsExpansionEnabled(ExpansionDef def) => def && expansions.Contains(def.name);
        public bool GetEventFlag(string flag) => eventFlags.Contains(flag);
        public void SetEventFlag(string flag) { eventFlags.Add(flag); }
        public bool IsItemAvailable(ItemIndex i) => availableItems.Contains(i);
        public bool IsEquipmentAvailable(EquipmentIndex e) => availableEquipment.Contains(e);

        // Unlocked when no unlockable gates it, or when a user of this run has it in their profile.
        public bool IsUnlockableUnlocked(UnlockableDef def)
            => !def || NetworkUser.readOnlyInstancesList.Any(u => u.localUser != null && u.localUser.userProfile.HasUnlockable(def));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BuildDropTable()
        {
            availableItems.Clear(); availableEquipment.Clear();
            foreach (var l in new[] { availableTier1DropList, availableTier2DropList, availableTier3DropList, availableBossDropList,
                availableLunarItemDropList, availableLunarEquipmentDropList, availableEquipmentDropList, availableLunarCombinedDropList,
                availableVoidTier1DropList, availableHexTierDropList }) l.Clear();
            foreach (var item in ItemCatalog.allItemDefs)
                if (!item.hidden && IsUnlockableUnlocked(item.unlockableDef)) AddItem(item);
            foreach (var eq in EquipmentCatalog.allEquipmentDefs)
                if (eq.name != "BossHunterConsumed" && IsUnlockableUnlocked(eq.unlockableDef)) AddEquipment(eq);
        }

        void AddItem(ItemDef item)
        {
            availableItems.Add(item.itemIndex);
            var p = PickupCatalog.FindPickupIndex(item.itemIndex);
            switch (item.tier)
            {
                case ItemTier.Tier1: availableTier1DropList.Add(p); break;
                case ItemTier.Tier2: availableTier2DropList.Add(p); break;
                case ItemTier.Tier3: availableTier3DropList.Add(p); break;
                case ItemTier.Boss: availableBossDropList.Add(p); break;
                case ItemTier.Lunar: availableLunarItemDropList.Add(p); availableLunarCombinedDropList.Add(p); break;
                case ItemTier.VoidTier1: availableVoidTier1DropList.Add(p); break;
                case ItemTier.HexTier: availableHexTierDropList.Add(p); break;
            }
        }

        void AddEquipment(EquipmentDef eq)
        {
            availableEquipment.Add(eq.equipmentIndex);
            var p = PickupCatalog.FindPickupIndex(eq.equipmentIndex);
            if (eq.isLunar) { availableLunarEquipmentDropList.Add(p); availableLunarCombinedDropList.Add(p); }
            else availableEquipmentDropList.Add(p);
        }

        // A user of the run unlocked something mid-run: what it gates joins the lists, and every drop table is rebuilt.
        internal void OnServerUnlockableGranted(UnlockableDef def)
        {
            foreach (var item in ItemCatalog.allItemDefs)
                if (item.unlockableDef == def && !item.hidden && !availableItems.Contains(item.itemIndex)) AddItem(item);
            foreach (var eq in EquipmentCatalog.allEquipmentDefs)
                if (eq.unlockableDef == def && !availableEquipment.Contains(eq.equipmentIndex)) AddEquipment(eq);
            PickupDropTable.RegenerateAll(this);
        }

        // The run moves on: one more stage cleared, and the next scene loads.
        public void AdvanceStage(SceneDef next)
        {
            stageClearCount++;
            Game.LoadScene(next);
        }
    }

    public class Stage : NetworkBehaviour
    {
        public static Stage instance { get; private set; }
        public static event Action<Stage> onServerStageBegin;
        public static event Action<Stage> onStageStartGlobal;
        public SceneDef sceneDef;

        internal void Begin()
        {
            instance = this;
            if (NetworkServer.active) onServerStageBegin?.Invoke(this);
            onStageStartGlobal?.Invoke(this);
        }
    }

    public class SceneExitController : MonoBehaviour
    {
        public static event Action<SceneExitController> onBeginExit;
        public SceneDef destinationScene;
        public bool useRunNextStageScene;
        public bool isRunning { get; private set; }

        // The exit starts: everyone is told, and a moment later the run moves to the destination.
        public void Begin()
        {
            if (isRunning) return;
            isRunning = true;
            onBeginExit?.Invoke(this);
            StartCoroutine(Teleport());
        }

        IEnumerator Teleport()
        {
            // A fixed one-second wait is all this stub does before the stage changes, while the
            // game's exit controller steps through its own exit states first.
            yield return new WaitForSeconds(1f);
            var run = Run.instance;
            var dest = useRunNextStageScene && run ? run.nextStageScene : destinationScene;
            if (run && dest) run.AdvanceStage(dest);
        }
    }

    public abstract class PickupDropTable : ScriptableObject
    {
        static readonly List<PickupDropTable> instances = new List<PickupDropTable>();
        protected PickupDropTable() { instances.Add(this); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegenerateAll(Run run)
        {
            foreach (var t in instances) t.Regenerate(run);
        }
        protected abstract void Regenerate(Run run);
        public abstract UniquePickup GenerateDrop(Xoroshiro128Plus rng);
    }

    // A drop table that draws evenly from some of the run's lists.
    public class BasicPickupDropTable : PickupDropTable
    {
        public Func<Run, IEnumerable<PickupIndex>> source;
        readonly List<PickupIndex> selection = new List<PickupIndex>();

        protected override void Regenerate(Run run)
        {
            selection.Clear();
            if (source != null) selection.AddRange(source(run));
        }

        public override UniquePickup GenerateDrop(Xoroshiro128Plus rng)
            => selection.Count == 0 ? new UniquePickup(PickupIndex.none) : new UniquePickup(selection[rng.RangeInt(0, selection.Count)]);
    }

    public class ChestBehavior : NetworkBehaviour
    {
        public PickupDropTable dropTable;
        public UniquePickup currentPickup { get; private set; }

        void Start()
        {
            // Buying the pod opens it, once.
            var purchase = GetComponent<PurchaseInteraction>();
            if (purchase) purchase.onPurchase.AddListener(_ => { purchase.available = false; Open(); });
            if (NetworkServer.active) Roll();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Roll()
        {
            if (dropTable && Run.instance) currentPickup = dropTable.GenerateDrop(Run.instance.treasureRng);
        }

        public void Open()
        {
            if (currentPickup.pickupIndex.isValid)
                PickupDropletController.CreatePickupDroplet(currentPickup, transform.position + Vector3.up, Vector3.up * 15f);
            currentPickup = new UniquePickup(PickupIndex.none);
        }
    }

    public enum CostTypeIndex { None, LunarCoin, WhiteItem, GreenItem }

    public class PurchaseInteraction : NetworkBehaviour, IInteractable
    {
        public bool available = true;
        public int cost;
        public CostTypeIndex costType;
        public string contextToken = "Buy";
        public UnityEvent<Interactor> onPurchase = new UnityEvent<Interactor>();

        static ItemTier? Tier(CostTypeIndex c) => c == CostTypeIndex.WhiteItem ? ItemTier.Tier1 : c == CostTypeIndex.GreenItem ? ItemTier.Tier2 : (ItemTier?)null;

        public bool CanBeAffordedByInteractor(Interactor activator)
        {
            var body = activator ? activator.GetComponent<CharacterBody>() : null;
            var master = body ? body.master : null;
            if (!master) return false;
            switch (costType)
            {
                case CostTypeIndex.LunarCoin:
                    var user = master.playerCharacterMasterController ? master.playerCharacterMasterController.networkUser : null;
                    return user && user.lunarCoins >= cost;
                case CostTypeIndex.WhiteItem:
                case CostTypeIndex.GreenItem:
                    return master.inventory.itemAcquisitionOrder.Where(i => ItemCatalog.GetItemDef(i).tier == Tier(costType))
                        .Sum(i => master.inventory.GetItemCountPermanent(i)) >= cost;
            }
            return true;
        }

        void PayCost(CharacterMaster master)
        {
            switch (costType)
            {
                case CostTypeIndex.LunarCoin: master.playerCharacterMasterController.networkUser.lunarCoins -= (uint)cost; break;
                case CostTypeIndex.WhiteItem:
                case CostTypeIndex.GreenItem:
                    int left = cost;
                    // Items of the tier are taken simply in acquisition order here, while the
                    // game's item costs take scrap of that tier first.
                    foreach (var i in master.inventory.itemAcquisitionOrder.Where(i => ItemCatalog.GetItemDef(i).tier == Tier(costType)).ToList())
                    {
                        int take = Math.Min(left, master.inventory.GetItemCountPermanent(i));
                        master.inventory.RemoveItemPermanent(i, take);
                        left -= take;
                        if (left == 0) break;
                    }
                    break;
            }
        }

        public string GetContextString(Interactor activator) => contextToken;
        public Interactability GetInteractability(Interactor activator)
            => !available ? Interactability.Disabled : CanBeAffordedByInteractor(activator) ? Interactability.Available : Interactability.ConditionsNotMet;

        // Takes the cost and does the purchase.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnInteractionBegin(Interactor activator)
        {
            if (!NetworkServer.active || !available || !CanBeAffordedByInteractor(activator)) return;
            PayCost(activator.GetComponent<CharacterBody>().master);
            onPurchase.Invoke(activator);
        }
    }

    // A thrown pickup; it lands after a moment and waits to be picked up.
    public class PickupDropletController : NetworkBehaviour
    {
        public UniquePickup pickup;

        public static void CreatePickupDroplet(UniquePickup pickup, Vector3 position, Vector3 velocity)
        {
            // The velocity argument is never used in this stub, so the droplet just appears at the
            // position, unlike the game, which launches it along that velocity.
            var go = new GameObject("PickupDroplet", typeof(NetworkIdentity));
            go.transform.position = position;
            var d = go.AddComponent<PickupDropletController>();
            d.pickup = pickup;
            NetworkServer.Spawn(go);
        }

        // The droplet a body walks over goes into its inventory.
        public void PickUp(CharacterBody body)
        {
            var def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
            if (def == null || !body || !body.inventory) return;
            if (def.itemIndex != ItemIndex.None) body.inventory.GiveItemPermanent(def.itemIndex, 1);
            else
            {
                // The equipment held drops in the new one's place.
                var held = body.inventory.currentEquipmentIndex;
                body.inventory.SetEquipmentIndex(def.equipmentIndex);
                if (held != EquipmentIndex.None) CreatePickupDroplet(new UniquePickup(PickupCatalog.FindPickupIndex(held)), transform.position, Vector3.up * 15f);
            }
            foreach (var u in LocalUserManager.readOnlyLocalUsersList)
                if (u.cachedMasterObject == body.master.gameObject) u.userProfile.DiscoverPickup(pickup.pickupIndex);
            NetworkServer.Destroy(gameObject);
        }
    }
}
