// Stand-in for the Enemies Returns mod: its Judgement quest items (a tradable stone, Brother's Promise that brings its holder back once, a void flower), the pile of dirt on ordinary stages that gives up the stone, and Newt's own stone-for-flower trade.
using System.Runtime.CompilerServices;
using BepInEx;
using OtherMods;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace EnemiesReturns
{
    [BepInPlugin(GUID, "EnemiesReturns", "0.0.1")]
    public class EnemiesReturnsPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.Viliger.EnemiesReturns";
        public const string PileDroppedFlag = "ER_PileOfDirtDropped";

        // Quest items: they drop from no chest or pod, only from the pile of dirt and Newt's trade.
        public static ItemDef TradableRock, LunarFlower, VoidFlower;

        void Awake()
        {
            TradableRock = ModItems.Item("TradableRock", "ENEMIES_RETURNS_JUDGEMENT_ITEM_TRADABLEROCK_NAME", ItemTier.NoTier);
            LunarFlower = ModItems.Item("LunarFlower", "ENEMIES_RETURNS_JUDGEMENT_ITEM_LUNARFLOWER_NAME", ItemTier.NoTier);
            VoidFlower = ModItems.Item("VoidFlower", "ENEMIES_RETURNS_JUDGEMENT_ITEM_VOIDFLOWER_NAME", ItemTier.NoTier);
            ContentManager.collectContentPackProviders += add => add(new ItemPackProvider(TradableRock, LunarFlower, VoidFlower));
            RoR2Application.onLoad += OnLoad;
            Stage.onServerStageBegin += OnServerStageBegin;
            CharacterMaster.onBodyDeathGlobal += OnBodyDeath;
        }

        // Brother's Promise: a holder whose body dies and isn't already coming back is brought back, one Promise spent.
        static void OnBodyDeath(CharacterMaster master)
        {
            var inv = master.inventory;
            if (inv && inv.GetItemCountPermanent(LunarFlower) > 0 && master.Revive()) inv.RemoveItemPermanent(LunarFlower, 1);
        }

        static void OnLoad()
        {
            var lang = Language.currentLanguage;
            lang.SetStringByToken(TradableRock.nameToken, "Tradable Stone");
            lang.SetStringByToken(LunarFlower.nameToken, "Brother's Promise");
            lang.SetStringByToken(VoidFlower.nameToken, "Void Flower");

            // Newt gets this mod's trader on his prefab, so every Newt spawned later carries it.
            var newt = Addressables.LoadAssetAsync<GameObject>(Game.ShopkeeperKey).WaitForCompletion();
            if (!newt || newt.GetComponent<Behaviors.Judgement.Newt.NewtTrader>()) return;
            var trader = newt.AddComponent<Behaviors.Judgement.Newt.NewtTrader>();
            trader.itemToTake = TradableRock;
            trader.itemToGive = LunarFlower;
        }

        // A pile of dirt on every stage but the Bazaar, until one has given up its stone this run.
        static void OnServerStageBegin(Stage stage)
        {
            var scene = stage ? stage.sceneDef : null;
            if (!scene || scene.cachedName == "bazaar" || !Run.instance || Run.instance.GetEventFlag(PileDroppedFlag)) return;
            var go = new GameObject("PileOfDirt", typeof(NetworkIdentity));
            go.transform.position = new Vector3(6f, 0f, 6f);
            go.AddComponent<Behaviors.Judgement.PileOfDirt>();
            NetworkServer.Spawn(go);
        }
    }
}

namespace EnemiesReturns.Behaviors.Judgement
{
    // Dug up, it throws out the tradable stone and marks the run.
    public class PileOfDirt : NetworkBehaviour, IInteractable
    {
        public bool available = true;

        public string GetContextString(Interactor activator) => "Dig";

        public Interactability GetInteractability(Interactor activator) => available ? Interactability.Available : Interactability.Disabled;

        public void OnInteractionBegin(Interactor activator)
        {
            if (!NetworkServer.active || !available) return;
            available = false;
            var rock = PickupCatalog.FindPickupIndex(EnemiesReturnsPlugin.TradableRock.itemIndex);
            PickupDropletController.CreatePickupDroplet(new UniquePickup(rock), transform.position + Vector3.up, Vector3.up * 15f);
            if (Run.instance) Run.instance.SetEventFlag(EnemiesReturnsPlugin.PileDroppedFlag);
        }
    }
}

namespace EnemiesReturns.Behaviors.Judgement.Newt
{
    // Newt takes one tradable stone and throws out the flower, once.
    public class NewtTrader : NetworkBehaviour, IInteractable
    {
        public ItemDef itemToTake;
        public ItemDef itemToGive;
        public bool available = true;

        public bool Networkavailable
        {
            get { return available; }
            set { available = value; }
        }

        static Inventory InventoryOf(Interactor activator)
        {
            var body = activator ? activator.GetComponent<CharacterBody>() : null;
            return body ? body.inventory : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Interactability GetInteractability(Interactor activator)
        {
            if (!available) return Interactability.Disabled;
            var inv = InventoryOf(activator);
            return inv && inv.GetItemCountPermanent(itemToTake) > 0 ? Interactability.Available : Interactability.ConditionsNotMet;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnInteractionBegin(Interactor activator)
        {
            if (!NetworkServer.active || !available) return;
            var inv = InventoryOf(activator);
            if (!inv || inv.GetItemCountPermanent(itemToTake) <= 0) return;
            inv.RemoveItemPermanent(itemToTake, 1);
            Networkavailable = false;
            if (itemToGive)
                PickupDropletController.CreatePickupDroplet(new UniquePickup(PickupCatalog.FindPickupIndex(itemToGive.itemIndex)),
                    transform.position + Vector3.up, Vector3.up * 20f + transform.forward * 8f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetContextString(Interactor activator) => "Offer the stone";
    }
}
