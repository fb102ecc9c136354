// Stand-in for the game program itself (not rebuilt): its own steps, as a player drives them. Load the content,
// start a run as host with local players, enter a stage, spawn bodies, let time pass. The prefabs it builds hold
// only the parts the plug-in and the other stand-ins use.
using System.Collections.Generic;
using System.Linq;
using EntityStates.NewtMonster;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    public static class Game
    {
        public const string ShopkeeperKey = "RoR2/Base/Shopkeeper/ShopkeeperBody.prefab";
        public const string CommandCubeKey = "RoR2/Base/Command/CommandCube.prefab";
        public const string LunarChestKey = "RoR2/Base/LunarChest/LunarChest.prefab";

        // Survivors' bodies of the players of the current run, in order.
        public static readonly List<CharacterMaster> players = new List<CharacterMaster>();
        // Every expansion a new run enables.
        public static readonly HashSet<string> expansions = new HashSet<string> { "DLC1", "DLC2", "DLC3", "DLC4" };
        public static ulong seed = 1;

        // Loads the game's content and the mods' content packs, builds the catalogs and prefabs, then fires onLoad.
        public static void Load(bool withCommandCube = true)
        {
            var packs = ContentManagement.ContentManager.LoadPacks();
            GameContent.Build(packs);
            Addressables.Clear();
            var bodies = GameContent.Survivors.Select(SurvivorPrefab).ToList();
            var newt = ShopkeeperPrefab();
            bodies.Add(newt);
            BodyCatalog.Set(bodies);
            Addressables.Register(ShopkeeperKey, newt);
            if (withCommandCube) Addressables.Register(CommandCubeKey, Picker.CommandCubePrefab());
            foreach (var fx in new[] { "BossHunterKillEffect", "BossHunterHatEffect", "BossHunterGunEffect", "BossHunterIndicator" })
                Addressables.Register("RoR2/DLC1/BossHunter/" + fx + ".prefab", new GameObject(fx).MarkAsPrefab());
            KickFromShop.stompEffectPrefab = new GameObject("NewtStompEffect").MarkAsPrefab();
            Addressables.Register(LunarChestKey, LunarPodPrefab());
            AchievementManager.Collect();
            RoR2Application.FireOnLoad();
        }

        internal static GameObject Child(GameObject parent, string name, params System.Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static GameObject Body(string name)
        {
            var go = new GameObject(name, typeof(NetworkIdentity));
            go.AddComponent<CharacterBody>();
            go.AddComponent<HealthComponent>();
            return go;
        }

        static GameObject SurvivorPrefab(string name)
        {
            var go = Body(name);
            go.AddComponent<Interactor>();
            go.AddComponent<InputBankTest>();
            go.AddComponent<EquipmentSlot>();
            var model = Child(go, "mdl" + name.Replace("Body", ""));
            go.AddComponent<ModelLocator>().modelTransform = model.transform;
            var cm = model.AddComponent<CharacterModel>();
            var hat = Child(model, "DisplayTricorn");
            hat.transform.localPosition = new Vector3(0, 1.8f, 0);
            var gun = Child(model, "DisplayBossHunterGun");
            gun.transform.localPosition = new Vector3(0.4f, 1f, 0.3f);
            cm.equipmentDisplays.Add(hat);
            cm.equipmentDisplays.Add(gun);
            var hurt = Child(model, "HurtBox").AddComponent<HurtBox>();
            hurt.healthComponent = go.GetComponent<HealthComponent>();
            var group = model.AddComponent<HurtBoxGroup>();
            group.hurtBoxes = new[] { hurt };
            group.mainHurtBox = hurt;
            return go.MarkAsPrefab();
        }

        static GameObject ShopkeeperPrefab()
        {
            var go = Body("ShopkeeperBody");
            go.GetComponent<HealthComponent>().fullHealth = go.GetComponent<HealthComponent>().health = 2500f;
            go.AddComponent<EntityStateMachine>().customName = "Body";
            var modelBase = Child(go, "ModelBase");
            var model = Child(modelBase, "mdlNewtShopkeeper");
            go.AddComponent<ModelLocator>().modelTransform = model.transform;
            Child(model, "NewtMesh").AddComponent<MeshRenderer>();
            var anim = model.AddComponent<Animator>();
            anim.DefineState("Body", "Idle", 1f);
            anim.DefineState("Body", "Spawn", 2f);
            // The stomp's hit frame comes 40% of the way in.
            anim.DefineState("Body", "Stomp", 1.5f, "Stomp.hitBoxActive", t => t >= 0.4f && t < 0.6f ? 1f : 0f);
            var finger = Child(Child(Child(model, "hand.r"), "finger2.3.r"), "finger2.3.r_end");
            finger.transform.localPosition = new Vector3(1.2f, 2.6f, -0.5f);
            var hurt = Child(model, "HurtBox").AddComponent<HurtBox>();
            hurt.healthComponent = go.GetComponent<HealthComponent>();
            hurt.transform.localPosition = new Vector3(0, 1.5f, 0);
            var group = model.AddComponent<HurtBoxGroup>();
            group.hurtBoxes = new[] { hurt };
            group.mainHurtBox = hurt;
            // His own exit, through which he kicks the visitors out.
            Child(go, "KickOutExit").AddComponent<SceneExitController>().useRunNextStageScene = true;
            return go.MarkAsPrefab();
        }

        // Starts a run as host: one local player per survivor, each with a profile that lasts between runs.
        public static Run StartRun(params string[] survivors)
        {
            EndRun();
            NetworkServer.Listen(7777);
            while (LocalUserManager.readOnlyLocalUsersList.Count < survivors.Length)
                LocalUserManager.AddUser(new UserProfile { name = "Player" + (LocalUserManager.readOnlyLocalUsersList.Count + 1) });
            var runObject = new GameObject("Run", typeof(NetworkIdentity));
            Object.DontDestroyOnLoad(runObject);
            var run = runObject.AddComponent<Run>();
            run.expansions.UnionWith(expansions);
            NetworkServer.Spawn(runObject);
            for (int i = 0; i < survivors.Length; i++)
            {
                var local = LocalUserManager.readOnlyLocalUsersList[i];
                var userObject = new GameObject("NetworkUser", typeof(NetworkIdentity));
                Object.DontDestroyOnLoad(userObject);
                var user = userObject.AddComponent<NetworkUser>();
                user.Setup(local, local.userProfile.name);
                NetworkServer.Spawn(userObject);
                var masterObject = new GameObject("PlayerMaster", typeof(NetworkIdentity));
                Object.DontDestroyOnLoad(masterObject);
                masterObject.AddComponent<Inventory>();
                var master = masterObject.AddComponent<CharacterMaster>();
                master.bodyPrefab = BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex(survivors[i]));
                var pc = masterObject.AddComponent<PlayerCharacterMasterController>();
                pc.networkUser = user;
                user.masterController = pc;
                NetworkServer.Spawn(masterObject);
                players.Add(master);
            }
            ChatBox.Open();
            // Run seeds count up from 1, so each run in a session gets a fixed, repeatable seed;
            // the game picks a random one.
            run.Begin(seed++);
            return run;
        }

        public static void EndRun()
        {
            players.Clear();
            Chat.Clear();
            foreach (var go in Object.FindObjectsOfType<NetworkUser>().Select(u => u.gameObject)
                .Concat(Object.FindObjectsOfType<CharacterMaster>().Select(m => m.gameObject)).ToList())
                Object.Destroy(go);
            if (Run.instance) Object.Destroy(Run.instance.gameObject);
            EngineLoop.UnloadScene();
            SceneCatalog.current = null;
        }

        // The run's first stage, or its next one (one more stage cleared).
        public static void EnterStage(string scene)
        {
            var def = SceneCatalog.FindSceneDef(scene);
            if (Stage.instance) Run.instance.AdvanceStage(def);
            else LoadScene(def);
        }

        internal static void LoadScene(SceneDef scene)
        {
            EngineLoop.UnloadScene();
            SceneCatalog.current = scene;
            var run = Run.instance;
            // The next stage is always drawn from these three first-stage scenes, whatever the
            // stage count. In the game, the current stage sets which scenes can follow.
            var normal = new[] { "golemplains", "blackbeach", "foggyswamp" };
            run.nextStageScene = SceneCatalog.FindSceneDef(normal[run.stageRng.RangeInt(0, normal.Length)]);
            var stage = new GameObject("Stage", typeof(NetworkIdentity)).AddComponent<Stage>();
            stage.sceneDef = scene;
            stage.Begin();
            for (int i = 0; i < players.Count; i++)
                players[i].SpawnBody(new Vector3(2f * i, 0, 0), Quaternion.identity);
            if (scene.cachedName == "bazaar") PopulateBazaar();
            else if (scene.cachedName != "moon2" && scene.cachedName != "arena")
            {
                // A lunar pod is placed at one fixed spot on every stage except the bazaar, moon2
                // and arena. In the game, the director places pods at random, and not on every
                // stage.
                var pod = Addressables.LoadAssetAsync<GameObject>(LunarChestKey).WaitForCompletion();
                NetworkServer.Spawn(Object.Instantiate(pod, new Vector3(-5, 0, 5), Quaternion.identity));
            }
            EngineLoop.Frame();
        }

        // The lunar pod: bought for a lunar coin, it rolls from the run's lunar pool when placed.
        static GameObject LunarPodPrefab()
        {
            var pod = new GameObject("LunarChest", typeof(NetworkIdentity));
            var purchase = pod.AddComponent<PurchaseInteraction>();
            purchase.costType = CostTypeIndex.LunarCoin;
            purchase.cost = 1;
            var table = ScriptableObject.CreateInstance<BasicPickupDropTable>();
            table.source = run => run.availableLunarCombinedDropList;
            pod.AddComponent<ChestBehavior>().dropTable = table;
            return pod.MarkAsPrefab();
        }

        static GameObject Purchasable(string name, CostTypeIndex costType, int cost, Vector3 at)
        {
            var go = new GameObject(name, typeof(NetworkIdentity));
            go.transform.position = at;
            var p = go.AddComponent<PurchaseInteraction>();
            p.costType = costType;
            p.cost = cost;
            NetworkServer.Spawn(go);
            return go;
        }

        static void PopulateBazaar()
        {
            var run = Run.instance;
            for (int i = 0; i < 2; i++)
            {
                var bud = Purchasable("LunarShopTerminal", CostTypeIndex.LunarCoin, 2, new Vector3(-6 + 3 * i, 0, 12));
                var rolled = run.availableLunarItemDropList[run.treasureRng.RangeInt(0, run.availableLunarItemDropList.Count)];
                bud.GetComponent<PurchaseInteraction>().onPurchase.AddListener(_ =>
                    PickupDropletController.CreatePickupDroplet(new UniquePickup(rolled), bud.transform.position, Vector3.up * 10f));
            }
            Cauldron("LunarCauldron, WhiteToGreen", CostTypeIndex.WhiteItem, 3, run.availableTier2DropList, new Vector3(8, 0, 8));
            Cauldron("LunarCauldron, GreenToRed", CostTypeIndex.GreenItem, 5, run.availableTier3DropList, new Vector3(10, 0, 8));
            var mage = Purchasable("LockedMage", CostTypeIndex.LunarCoin, 10, new Vector3(-12, 0, 4));
            var cell = mage.AddComponent<EntityStateMachine>();
            cell.customName = "Body";
            mage.GetComponent<PurchaseInteraction>().onPurchase.AddListener(who =>
            {
                mage.GetComponent<PurchaseInteraction>().available = false;
                cell.SetNextState(new EntityStates.LockedMage.UnlockingMage { opener = who });
            });
            var portal = new GameObject("PortalShop");
            portal.transform.position = new Vector3(0, 0, -10);
            portal.AddComponent<SceneExitController>().useRunNextStageScene = true;
            SpawnNewt();
        }

        static void Cauldron(string name, CostTypeIndex costType, int cost, List<PickupIndex> gives, Vector3 at)
        {
            var go = Purchasable(name, costType, cost, at);
            go.GetComponent<PurchaseInteraction>().onPurchase.AddListener(who =>
            {
                var inv = who.GetComponent<CharacterBody>().inventory;
                // This cauldron gives the first item of the tier list, while the game's cauldron
                // offers one item rolled when it spawns.
                if (gives.Count > 0) inv.GiveItemPermanent(PickupCatalog.GetPickupDef(gives[0]).itemIndex, 1);
            });
        }

        // Newt spawns in front of the players' start and enters his spawn state.
        public static CharacterBody SpawnNewt()
        {
            var prefab = Addressables.LoadAssetAsync<GameObject>(ShopkeeperKey).WaitForCompletion();
            var go = Object.Instantiate(prefab, new Vector3(0, 0, 20), Quaternion.Euler(0, 180, 0));
            NetworkServer.Spawn(go);
            EntityStateMachine.FindByCustomName(go, "Body").SetNextState(new SpawnState());
            return go.GetComponent<CharacterBody>();
        }

        // A boss (a champion) of the body prefab spawns at the position, as the director would send one.
        public static CharacterBody SpawnBoss(string bodyName, Vector3 position)
        {
            var go = Object.Instantiate(BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex(bodyName)), position, Quaternion.identity);
            var body = go.GetComponent<CharacterBody>();
            body.isChampion = true;
            NetworkServer.Spawn(go);
            return body;
        }

        public static CharacterBody Newt => CharacterBody.readOnlyInstancesList.FirstOrDefault(b => b && b.name.StartsWith("ShopkeeperBody"));
        public static CharacterBody Player(int i = 0) => players[i].GetBody();

        // Time passes in the game.
        public static void Pass(float seconds) { EngineLoop.Run(seconds); }

        // Every pickup droplet lying on the stage.
        public static List<PickupDropletController> Droplets() => Object.FindObjectsOfType<PickupDropletController>().ToList();
    }
}
