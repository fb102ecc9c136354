// Stand-in for the Lunar Constructor mod: a purchasable constructor in the Bazaar that builds an item for each purchase, or at a chance has an accident with an odd result.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using OtherMods;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace LunarConstructor
{
    [BepInPlugin(GUID, "LunarConstructor", "0.0.1")]
    public class LunarConstructorPlugin : BaseUnityPlugin
    {
        public const string GUID = "acanthi.LunarConstructor";

        // A hex-tier item of the mod's own, one an accident can turn out.
        public static ItemDef HexShard;

        void Awake()
        {
            HexShard = ModItems.Item("LunarConstructorHexShard", "LUNARCONSTRUCTOR_HEXSHARD_NAME", ItemTier.HexTier);
            ContentManager.collectContentPackProviders += add => add(new ItemPackProvider(HexShard));
            RoR2Application.onLoad += () => Language.currentLanguage.SetStringByToken(HexShard.nameToken, "Hexed Shard");
            Stage.onServerStageBegin += OnServerStageBegin;
        }

        static void OnServerStageBegin(Stage stage)
        {
            if (!stage || !stage.sceneDef || stage.sceneDef.cachedName != "bazaar") return;
            var go = new GameObject("LunarConstructor", typeof(NetworkIdentity));
            go.transform.position = new Vector3(-8f, 0f, 10f);
            var purchase = go.AddComponent<PurchaseInteraction>();
            purchase.costType = CostTypeIndex.LunarCoin;
            purchase.cost = 1;
            purchase.contextToken = "Construct";
            go.AddComponent<ConstructorManager>();
            NetworkServer.Spawn(go);
        }
    }

    public enum Accident { Random, Temporary, Lunar, HexTier, Void, Nothing }

    // Sits beside the constructor's PurchaseInteraction and answers each purchase.
    public class ConstructorManager : NetworkBehaviour
    {
        // Chance (0..1) that a purchase ends in an accident instead of a plain item.
        public float accidentChance = 0.2f;
        // Which accident happens; Random picks one of them evenly.
        public Accident accident = Accident.Random;
        // Who made the current purchase; grants go to their inventory.
        public Interactor purchaser;

        void Awake()
        {
            var purchase = GetComponent<PurchaseInteraction>();
            if (purchase) purchase.onPurchase.AddListener(OnPurchase);
        }

        void OnPurchase(Interactor activator)
        {
            if (!NetworkServer.active || !Run.instance) return;
            purchaser = activator;
            if (UnityEngine.Random.value < accidentChance) DoAccident();
            else AttemptGrantPickupDirectly(new UniquePickup(Pick(Run.instance.availableTier1DropList)));
        }

        static PickupIndex Pick(List<PickupIndex> list)
            => list != null && list.Count > 0 ? list[UnityEngine.Random.Range(0, list.Count)] : PickupIndex.none;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DoAccident()
        {
            var run = Run.instance;
            if (!run) return;
            var kind = accident != Accident.Random ? accident : (Accident)UnityEngine.Random.Range(1, 6);
            UniquePickup pickup;
            switch (kind)
            {
                case Accident.Temporary:
                    pickup = new UniquePickup(Pick(run.availableTier1DropList)) { decayValue = 1f };
                    break;
                case Accident.Lunar: pickup = new UniquePickup(Pick(run.availableLunarItemDropList)); break;
                case Accident.HexTier: pickup = new UniquePickup(Pick(run.availableHexTierDropList)); break;
                case Accident.Void: pickup = new UniquePickup(Pick(run.availableVoidTier1DropList)); break;
                default: return;
            }
            if (pickup.pickupIndex.isValid) AttemptGrantPickupDirectly(pickup);
        }

        // Puts the pickup straight into the purchaser's inventory (a temporary item is given like any other here).
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AttemptGrantPickupDirectly(UniquePickup pickup)
        {
            var body = purchaser ? purchaser.GetComponent<CharacterBody>() : null;
            var inv = body ? body.inventory : null;
            var def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
            if (!inv || def == null) return;
            if (def.itemIndex != ItemIndex.None) inv.GiveItemPermanent(def.itemIndex, 1);
            else inv.SetEquipmentIndex(def.equipmentIndex);
        }
    }
}
