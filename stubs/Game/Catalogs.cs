// Stand-in for the game's content catalogs (RoR2): items, equipment, pickups, bodies, unlockables, scenes,
// expansions and the English text of the tokens the plug-in reads. Content is built by GameContent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum BodyIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier3, VoidBoss, HexTier }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public ItemTier tier;
        public bool hidden;
        public string nameToken;
        public Sprite pickupIconSprite;
        public UnlockableDef unlockableDef;
        public struct Pair { public ItemDef itemDef1, itemDef2; }
    }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public string nameToken;
        public bool isLunar;
        public Sprite pickupIconSprite;
        public UnlockableDef unlockableDef;
    }

    public class ItemRelationshipType : ScriptableObject { }

    public static class ItemCatalog
    {
        static readonly List<ItemDef> defs = new List<ItemDef>();
        static readonly Dictionary<ItemRelationshipType, ItemDef.Pair[]> pairs = new Dictionary<ItemRelationshipType, ItemDef.Pair[]>();
        public static IEnumerable<ItemDef> allItemDefs => defs;

        internal static void Set(IEnumerable<ItemDef> items, Dictionary<ItemRelationshipType, ItemDef.Pair[]> relationships)
        {
            defs.Clear(); pairs.Clear();
            foreach (var d in items) { d.itemIndex = (ItemIndex)defs.Count; defs.Add(d); }
            foreach (var kv in relationships) pairs[kv.Key] = kv.Value;
        }
        public static ItemIndex FindItemIndex(string name)
        {
            var d = defs.FirstOrDefault(x => x.name == name);
            return d ? d.itemIndex : ItemIndex.None;
        }
        public static ItemDef GetItemDef(ItemIndex i) => (int)i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
        public static ItemDef.Pair[] GetItemPairsForRelationship(ItemRelationshipType type)
            => type && pairs.TryGetValue(type, out var p) ? p : Array.Empty<ItemDef.Pair>();
    }

    public static class EquipmentCatalog
    {
        static readonly List<EquipmentDef> defs = new List<EquipmentDef>();
        public static IEnumerable<EquipmentDef> allEquipmentDefs => defs;
        internal static void Set(IEnumerable<EquipmentDef> equipment)
        {
            defs.Clear();
            foreach (var d in equipment) { d.equipmentIndex = (EquipmentIndex)defs.Count; defs.Add(d); }
        }
        public static EquipmentIndex FindEquipmentIndex(string name)
        {
            var d = defs.FirstOrDefault(x => x.name == name);
            return d ? d.equipmentIndex : EquipmentIndex.None;
        }
        public static EquipmentDef GetEquipmentDef(EquipmentIndex i) => (int)i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
    }

    public struct PickupIndex : IEquatable<PickupIndex>
    {
        public readonly int value;
        public PickupIndex(int value) { this.value = value < 0 ? -1 : value; }
        public static readonly PickupIndex none = new PickupIndex(-1);
        public bool isValid => value >= 0 && value < PickupCatalog.pickupCount;
        public bool Equals(PickupIndex other) => value == other.value;
        public override bool Equals(object obj) => obj is PickupIndex p && Equals(p);
        public override int GetHashCode() => value;
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
        public override string ToString() => PickupCatalog.GetPickupDef(this)?.internalName ?? "None";
    }

    public struct UniquePickup
    {
        public PickupIndex pickupIndex;
        public float decayValue;
        public UniquePickup(PickupIndex pickupIndex) { this.pickupIndex = pickupIndex; decayValue = 0f; }
    }

    public class PickupDef
    {
        public PickupIndex pickupIndex;
        public string internalName, nameToken;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public Sprite iconSprite;
        public Color darkColor;
        public bool isLunar;
        public UnlockableDef unlockableDef;
    }

    public static class PickupCatalog
    {
        static readonly List<PickupDef> defs = new List<PickupDef>();
        public static int pickupCount => defs.Count;
        public static IEnumerable<PickupDef> allPickups => defs;

        internal static void Build()
        {
            defs.Clear();
            // Only items and equipment become pickups here, and their colors are fixed: lunar
            // items share one blue, every other item is grey and all equipment shares one orange.
            // The game also lists other pickups and takes each pickup's colors from its tier.
            foreach (var item in ItemCatalog.allItemDefs)
                Add(new PickupDef { internalName = "ItemIndex." + item.name, nameToken = item.nameToken, itemIndex = item.itemIndex,
                    iconSprite = item.pickupIconSprite, isLunar = item.tier == ItemTier.Lunar, unlockableDef = item.unlockableDef,
                    darkColor = item.tier == ItemTier.Lunar ? new Color(0.2f, 0.3f, 0.6f) : Color.gray });
            foreach (var eq in EquipmentCatalog.allEquipmentDefs)
                Add(new PickupDef { internalName = "EquipmentIndex." + eq.name, nameToken = eq.nameToken, equipmentIndex = eq.equipmentIndex,
                    iconSprite = eq.pickupIconSprite, isLunar = eq.isLunar, unlockableDef = eq.unlockableDef, darkColor = new Color(0.6f, 0.4f, 0.1f) });
        }
        static void Add(PickupDef def) { def.pickupIndex = new PickupIndex(defs.Count); defs.Add(def); }
        public static PickupIndex FindPickupIndex(ItemIndex i)
            => defs.FirstOrDefault(d => d.itemIndex == i && i != ItemIndex.None)?.pickupIndex ?? PickupIndex.none;
        public static PickupIndex FindPickupIndex(EquipmentIndex i)
            => defs.FirstOrDefault(d => d.equipmentIndex == i && i != EquipmentIndex.None)?.pickupIndex ?? PickupIndex.none;
        public static PickupDef GetPickupDef(PickupIndex p) => p.value >= 0 && p.value < defs.Count ? defs[p.value] : null;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
        public string nameToken;
        public Sprite achievementIcon;
        public Func<string> getHowToUnlockString;
        public Func<string> getUnlockedString;
    }

    public static class UnlockableCatalog
    {
        static readonly Dictionary<string, UnlockableDef> defs = new Dictionary<string, UnlockableDef>();
        internal static void Set(IEnumerable<UnlockableDef> unlockables)
        {
            defs.Clear();
            foreach (var u in unlockables) if (u && u.cachedName != null) defs[u.cachedName] = u;
        }
        public static UnlockableDef GetUnlockableDef(string name) => name != null && defs.TryGetValue(name, out var u) ? u : null;
    }

    public static class BodyCatalog
    {
        static readonly List<GameObject> prefabs = new List<GameObject>();
        internal static void Set(IEnumerable<GameObject> bodies)
        {
            prefabs.Clear();
            foreach (var b in bodies) { b.GetComponent<CharacterBody>().bodyIndex = (BodyIndex)prefabs.Count; prefabs.Add(b); }
        }
        public static BodyIndex FindBodyIndex(string name)
        {
            int i = prefabs.FindIndex(p => p.name == name);
            return i < 0 ? BodyIndex.None : (BodyIndex)i;
        }
        public static string GetBodyName(BodyIndex i) => (int)i >= 0 && (int)i < prefabs.Count ? prefabs[(int)i].name : null;
        public static GameObject GetBodyPrefab(BodyIndex i) => (int)i >= 0 && (int)i < prefabs.Count ? prefabs[(int)i] : null;
    }

    public class SceneDef : ScriptableObject { public string cachedName; }

    public static class SceneCatalog
    {
        static readonly List<SceneDef> defs = new List<SceneDef>();
        internal static SceneDef current;
        internal static void Set(IEnumerable<string> names)
        {
            defs.Clear();
            foreach (var n in names) { var d = ScriptableObject.CreateInstance<SceneDef>(); d.name = d.cachedName = n; defs.Add(d); }
        }
        public static SceneDef FindSceneDef(string name) => defs.FirstOrDefault(d => d.cachedName == name);
        /// <summary>
        /// This returns whatever was last stored in current and does not look up the loaded Unity
        /// scene, as the game does.
        /// </summary>
        public static SceneDef GetSceneDefForCurrentScene() => current;
    }

    public class Language
    {
        static readonly Language english = new Language();
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static Language currentLanguage => english;

        internal static void Set(Dictionary<string, string> text) { foreach (var kv in text) strings[kv.Key] = kv.Value; }

        // The current language's text for a token, or the token itself when it has none.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetLocalizedStringByToken(string token)
            => token != null && strings.TryGetValue(token, out var s) ? s : token;
        public void SetStringByToken(string token, string text) { strings[token] = text; }
        public static string GetString(string token) => currentLanguage.GetLocalizedStringByToken(token);
        public static string GetStringFormatted(string token, params object[] args)
        {
            string format = GetString(token);
            try { return string.Format(format, args); } catch (FormatException) { return format; }
        }
    }
}

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef : UnityEngine.ScriptableObject { }

    public static class ExpansionCatalog
    {
        public static readonly List<ExpansionDef> expansionDefs = new List<ExpansionDef>();
    }
}
