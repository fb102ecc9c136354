// Stand-in for the game's characters (RoR2): masters, bodies, inventories, health and damage, deaths,
// interaction, and the helpers (Util, EffectManager, notifications) the plug-in calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class CharacterMaster : NetworkBehaviour
    {
        public Inventory inventory => GetComponent<Inventory>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
        internal CharacterBody body;
        public GameObject bodyPrefab;
        bool reviving;
        ItemIndex givenOnRevival = ItemIndex.None;
        public CharacterBody GetBody() => body ? body : null;

        // After a master's body has died and the game's own extra life has had its turn: a mod's item may bring it back.
        public static event Action<CharacterMaster> onBodyDeathGlobal;

        // Dio's Best Friend: a body that dies holding one is brought back a moment later.
        internal void OnBodyDeath()
        {
            body = null;
            if (inventory.GetItemCountPermanent(ItemCatalog.FindItemIndex("ExtraLife")) > 0
                && Revive(ItemCatalog.FindItemIndex("ExtraLifeConsumed")))
                inventory.RemoveItemPermanent(ItemCatalog.FindItemIndex("ExtraLife"), 1);
            onBodyDeathGlobal?.Invoke(this);
        }

        // Brings the body back a moment later; false when it is already coming back. The item given is handed over
        // once the new body has started.
        public bool Revive(ItemIndex given = ItemIndex.None)
        {
            if (reviving) return false;
            reviving = true;
            givenOnRevival = given;
            StartCoroutine(Respawn());
            return true;
        }

        System.Collections.IEnumerator Respawn()
        {
            // When no stage has spawned a body meanwhile, the body comes back at the world origin,
            // not where it died as in the game.
            yield return new WaitForSeconds(2f);
            // A stage entered meanwhile has already given the master its body.
            if (!body) SpawnBody(Vector3.zero, Quaternion.identity);
        }

        // The revival finishes once the new body has started.
        internal void OnBodyStart()
        {
            if (!reviving) return;
            reviving = false;
            inventory.GiveItemPermanent(givenOnRevival, 1);
        }

        // Spawns this master's body from its prefab at the position.
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            var go = UnityEngine.Object.Instantiate(bodyPrefab, position, rotation);
            body = go.GetComponent<CharacterBody>();
            body.master = this;
            NetworkServer.Spawn(go);
            return body;
        }
    }

    public class PlayerCharacterMasterController : NetworkBehaviour
    {
        static readonly List<PlayerCharacterMasterController> list = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = list.AsReadOnly();
        public NetworkUser networkUser;
        public string finalMessageTokenServer;
        public CharacterMaster master => GetComponent<CharacterMaster>();
        void OnEnable() { if (!list.Contains(this)) list.Add(this); }
        void OnDisable() { list.Remove(this); }
    }

    public class Inventory : NetworkBehaviour
    {
        readonly Dictionary<ItemIndex, int> counts = new Dictionary<ItemIndex, int>();
        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();
        public EquipmentIndex currentEquipmentIndex { get; private set; } = EquipmentIndex.None;

        public int GetItemCountPermanent(ItemIndex i) => counts.TryGetValue(i, out int n) ? n : 0;
        public int GetItemCountPermanent(ItemDef d) => d ? GetItemCountPermanent(d.itemIndex) : 0;
        public int GetItemCountEffective(ItemIndex i) => GetItemCountPermanent(i);
        public int GetItemCountEffective(ItemDef d) => GetItemCountPermanent(d);

        public void GiveItemPermanent(ItemIndex i, int count = 1)
        {
            if (i == ItemIndex.None || count <= 0) return;
            counts[i] = GetItemCountPermanent(i) + count;
            if (!itemAcquisitionOrder.Contains(i)) itemAcquisitionOrder.Add(i);
        }
        public void GiveItemPermanent(ItemDef d, int count = 1) { if (d) GiveItemPermanent(d.itemIndex, count); }

        public void RemoveItemPermanent(ItemIndex i, int count = 1)
        {
            int left = GetItemCountPermanent(i) - count;
            if (left > 0) { counts[i] = left; return; }
            counts.Remove(i);
            itemAcquisitionOrder.Remove(i);
        }
        public void RemoveItemPermanent(ItemDef d, int count = 1) { if (d) RemoveItemPermanent(d.itemIndex, count); }

        public void SetEquipmentIndex(EquipmentIndex e) { currentEquipmentIndex = e; }
    }

    public class ModelLocator : MonoBehaviour { public Transform modelTransform; }

    public class CharacterModel : MonoBehaviour
    {
        // The Tricorn's display objects, on the head and in the hand, shown while it is held.
        public List<GameObject> equipmentDisplays = new List<GameObject>();
        /// <summary>
        /// Displays are returned only while the Tricorn is the held equipment; any other held
        /// equipment gives an empty list here, unlike the game, which returns the display objects
        /// of whatever equipment is shown.
        /// </summary>
        public List<GameObject> GetEquipmentDisplayObjects(EquipmentIndex e)
        {
            var body = GetComponentInParent<CharacterBody>();
            bool held = body && body.inventory && body.inventory.currentEquipmentIndex == e
                && e == DLC1Content.Equipment.BossHunter.equipmentIndex;
            return held ? equipmentDisplays.Where(d => d).ToList() : new List<GameObject>();
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public bool isSniperTarget;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes;
        public HurtBox mainHurtBox;
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection = Vector3.forward;
        public Vector3 aimOrigin => transform.position + Vector3.up;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class CharacterBody : NetworkBehaviour
    {
        static readonly List<CharacterBody> list = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = list.AsReadOnly();

        public BodyIndex bodyIndex = BodyIndex.None;
        public CharacterMaster master;
        public bool isChampion;
        public Inventory inventory => master ? master.inventory : null;
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public EquipmentSlot equipmentSlot => GetComponent<EquipmentSlot>();
        public HurtBoxGroup hurtBoxGroup => modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<HurtBoxGroup>() : null;
        public HurtBox mainHurtBox => hurtBoxGroup ? hurtBoxGroup.mainHurtBox : null;
        public Vector3 corePosition => transform.position + Vector3.up;
        /// <summary>
        /// Here isBoss just reads isChampion, whereas the game takes it from the body's master.
        /// </summary>
        public bool isBoss
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isChampion; }
        }

        public static event Action<CharacterBody> onBodyStartGlobal;

        void OnEnable() { if (!list.Contains(this)) list.Add(this); }
        void OnDisable() { list.Remove(this); }
        void Start()
        {
            onBodyStartGlobal?.Invoke(this);
            if (master) master.OnBodyStart();
        }
    }

    public enum DamageType : uint { Generic = 0, VoidDeath = 1u << 16 }
    public enum DamageTypeExtended : uint { Generic = 0 }
    public enum DamageSource : uint { NoneSpecified = 0 }

    // Nothing reads a damage's type back, so the combo carries nothing.
    public struct DamageTypeCombo
    {
        public DamageTypeCombo(DamageType type, DamageTypeExtended extended, DamageSource source) { }
        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo(t, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public float damage;
        public float procCoefficient = 1f;
    }

    public class DamageReport
    {
        public CharacterBody victimBody;
        public CharacterMaster victimMaster => victimBody ? victimBody.master : null;
        public DamageReport(DamageInfo info, HealthComponent victim)
        {
            victimBody = victim ? victim.body : null;
        }
    }

    public class HealthComponent : NetworkBehaviour
    {
        public float fullHealth = 100f;
        public float health = 100f;
        public float shield;
        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0f;

        public float Networkhealth
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { health = value; }
        }
        public float Networkshield
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { shield = value; }
        }

        public void TakeDamage(DamageInfo info)
        {
            if (!NetworkServer.active || !alive || info == null) return;
            TakeDamageProcess(info);
        }

        // Shield first, then health; at zero health the body dies.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TakeDamageProcess(DamageInfo info)
        {
            // Damage is applied as given, with no armor, crits or barrier as in the game; only the
            // lens roll below can change it.
            float damage = info.damage;
            // Lost Seer's Lenses may kill a non-boss outright with a void death.
            var attacker = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null;
            int lenses = attacker && attacker.inventory ? attacker.inventory.GetItemCountEffective(DLC1Content.Items.CritGlassesVoid) : 0;
            if (lenses > 0 && body && !body.isBoss && Util.CheckRoll(0.5f * lenses * info.procCoefficient, attacker.master))
                damage = health + shield;
            float fromShield = Mathf.Min(shield, damage);
            Networkshield = shield - fromShield;
            Networkhealth = health - (damage - fromShield);
            if (!alive) OnDeath(info);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default)
        {
            if (!NetworkServer.active || !alive) return;
            Networkhealth = 0f;
            if (!alive) OnDeath(new DamageInfo { attacker = killerOverride, damage = fullHealth });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TrueKill() { Suicide(null, null, DamageType.Generic); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Die(bool noCorpse = false)
        {
            if (!alive) return;
            health = 0f;
            OnDeath(new DamageInfo { damage = fullHealth });
        }

        void OnDeath(DamageInfo info)
        {
            var report = new DamageReport(info, this);
            GlobalEventManager.instance.OnCharacterDeath(report);
            var master = body ? body.master : null;
            // The body is destroyed at once here; in the game it first goes through its death
            // state and may leave a corpse.
            UnityEngine.Object.Destroy(gameObject);
            if (master) master.OnBodyDeath();
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        static GlobalEventManager cached;
        public static GlobalEventManager instance
        {
            get
            {
                if (!cached) { var go = new GameObject("GlobalEventManager"); UnityEngine.Object.DontDestroyOnLoad(go); cached = go.AddComponent<GlobalEventManager>(); }
                return cached;
            }
        }

        public void OnCharacterDeath(DamageReport report)
        {
            var master = report.victimMaster;
            var pc = master ? master.playerCharacterMasterController : null;
            if (pc && pc.networkUser) OnPlayerCharacterDeath(report, pc.networkUser);
        }

        // A player's death: the death chat names the player and quotes the game's line for them.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPlayerCharacterDeath(DamageReport damageReport, NetworkUser victimNetworkUser)
        {
            string token = "PLAYER_DEATH_QUOTE_" + UnityEngine.Random.Range(0, 2);
            Chat.SendBroadcastChat(new Chat.PlayerDeathChatMessage { baseToken = token, paramTokens = new[] { victimNetworkUser.userName } });
            var pc = victimNetworkUser.masterController;
            if (pc) pc.finalMessageTokenServer = token;
        }
    }

    public enum Interactability { Disabled, ConditionsNotMet, Available }

    public interface IInteractable
    {
        string GetContextString(Interactor activator);
        Interactability GetInteractability(Interactor activator);
        void OnInteractionBegin(Interactor activator);
    }

    public class Interactor : NetworkBehaviour
    {
        // The prompt the player sees for a target, or null when it has nothing to offer.
        public string GetContextString(GameObject target)
        {
            var i = Interactable(target);
            return i != null && i.GetInteractability(this) != Interactability.Disabled ? i.GetContextString(this) : null;
        }

        public void AttemptInteraction(GameObject target)
        {
            var i = Interactable(target);
            if (i != null && i.GetInteractability(this) == Interactability.Available) i.OnInteractionBegin(this);
        }

        static IInteractable Interactable(GameObject target)
        {
            if (!target) return null;
            var locator = target.GetComponent<EntityLocator>();
            if (locator && locator.entity) target = locator.entity;
            return target.GetComponent<IInteractable>();
        }
    }

    public class EntityLocator : MonoBehaviour { public GameObject entity; }
    public class Highlight : MonoBehaviour { public Renderer targetRenderer; }
    public class PingInfoProvider : MonoBehaviour { }

    public static class Util
    {
        // Every sound played, with the object it played on (the game's audio is not rebuilt).
        public static readonly List<KeyValuePair<string, GameObject>> playedSounds = new List<KeyValuePair<string, GameObject>>();

        /// <summary>
        /// No sound is played: the call is only recorded, and the returned id is the number of
        /// sounds recorded so far, not a playing id from the audio engine.
        /// </summary>
        public static uint PlaySound(string sound, GameObject on)
        {
            playedSounds.Add(new KeyValuePair<string, GameObject>(sound, on));
            return (uint)playedSounds.Count;
        }

        public static GameObject FindNetworkObject(NetworkInstanceId id) => ClientScene.FindLocalObject(id);

        /// <summary>
        /// The master argument is ignored, so luck never changes the roll here, unlike the game,
        /// where the master's luck rerolls the chance.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster master = null)
            => percentChance > 0f && UnityEngine.Random.Range(0f, 100f) < percentChance;

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 up)
            => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward, up);
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    public static class EffectManager
    {
        // Every effect spawned: the prefab and where (the game's renderer is not rebuilt).
        public static readonly List<KeyValuePair<GameObject, Vector3>> spawned = new List<KeyValuePair<GameObject, Vector3>>();

        /// <summary>
        /// Nothing is instantiated or sent over the network: only the prefab and origin are
        /// recorded, while rotation, scale and transmit are ignored.
        /// </summary>
        public static void SpawnEffect(GameObject prefab, EffectData data, bool transmit)
        {
            if (prefab) spawned.Add(new KeyValuePair<GameObject, Vector3>(prefab, data.origin));
        }

        /// <summary>
        /// The muzzle name is ignored and the object's own position is recorded, whereas the game
        /// places the flash at the named child transform of the model.
        /// </summary>
        public static void SimpleMuzzleFlash(GameObject prefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (prefab && obj) spawned.Add(new KeyValuePair<GameObject, Vector3>(prefab, obj.transform.position));
        }
    }

    public static class CharacterMasterNotificationQueue
    {
        public enum TransformationType { Default }
        // Every transform notification sent: the master and what turned into what.
        public static readonly List<string> sent = new List<string>();

        /// <summary>
        /// Only a text line is recorded and the transformation type is ignored; no notification is
        /// queued or shown to the player as in the game.
        /// </summary>
        public static void SendTransformNotification(CharacterMaster master, ItemIndex from, ItemIndex to, TransformationType type)
        {
            if (master) sent.Add(ItemCatalog.GetItemDef(from)?.name + " -> " + ItemCatalog.GetItemDef(to)?.name);
        }

        public static void SendTransformNotification(CharacterMaster master, EquipmentIndex from, EquipmentIndex to, TransformationType type)
        {
            if (master) sent.Add(EquipmentCatalog.GetEquipmentDef(from)?.name + " -> " + EquipmentCatalog.GetEquipmentDef(to)?.name);
        }
    }
}

namespace RoR2.CharacterAI
{
    public class BaseAI : UnityEngine.MonoBehaviour { }
}

namespace RoR2.Items
{
    public class BaseItemBodyBehavior : UnityEngine.MonoBehaviour { }
}
