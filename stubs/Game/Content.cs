// Stand-in for the game's content loading (RoR2.ContentManagement, RoR2Content, DLC1Content, RoR2Application)
// and its achievements: the packs of every provider are collected and run to the end, the catalogs are built,
// then RoR2Application.onLoad fires.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.ContentManagement;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();
        public void Add(T[] assets) { items.AddRange(assets); }
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ContentPack
    {
        public readonly NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();
        public readonly NamedAssetCollection<EquipmentDef> equipmentDefs = new NamedAssetCollection<EquipmentDef>();
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.itemDefs.Add(src.itemDefs.ToArray());
            dest.equipmentDefs.Add(src.equipmentDefs.ToArray());
            dest.unlockableDefs.Add(src.unlockableDefs.ToArray());
        }
    }

    public class ProgressArgs
    {
        /// <summary>
        /// ReportProgress does nothing in this stub; the game's progress args keep the reported
        /// fraction for its loading progress.
        /// </summary>
        public void ReportProgress(float value) { }
    }
    public class LoadStaticContentAsyncArgs : ProgressArgs { }
    public class GetContentPackAsyncArgs : ProgressArgs { public ContentPack output = new ContentPack(); }
    public class FinalizeAsyncArgs : ProgressArgs { }

    public interface IContentPackProvider
    {
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider provider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;

        // Collects every provider, runs each one's three steps to the end and returns their packs.
        internal static List<ContentPack> LoadPacks()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            var packs = new List<ContentPack>();
            // Each provider runs all three of its steps before the next provider starts, and each
            // step finishes within this one call. The game instead takes every provider through
            // static loading, then through pack generation, then through finalizing, spread over
            // frames.
            foreach (var p in providers)
            {
                Drain(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                var args = new GetContentPackAsyncArgs();
                Drain(p.GenerateContentPackAsync(args));
                Drain(p.FinalizeAsync(new FinalizeAsyncArgs()));
                packs.Add(args.output);
            }
            return packs;
        }

        static void Drain(IEnumerator e)
        {
            while (e.MoveNext()) { }
        }
    }
}

namespace RoR2
{
    public static class RoR2Application
    {
        public static event Action onLoad;
        internal static void FireOnLoad() => onLoad?.Invoke();
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef Pearl, ShinyPearl, LunarPrimaryReplacement, LunarSecondaryReplacement,
                LunarUtilityReplacement, LunarSpecialReplacement;
        }
    }

    public static class DLC1Content
    {
        public static class Items { public static ItemDef CritGlassesVoid; }
        public static class Equipment { public static EquipmentDef BossHunter, BossHunterConsumed; }
        public static class ItemRelationshipTypes { public static ItemRelationshipType ContagiousItem; }
    }

    // The game's own content: its items, equipment, survivors, unlockables, scenes and English text.
    internal static class GameContent
    {
        static Sprite Icon(string name)
        {
            // Every icon is a blank 4 by 4 texture, not the game's artwork.
            var s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        static ItemDef Item(string name, string display, ItemTier tier, bool hidden = false)
        {
            var d = ScriptableObject.CreateInstance<ItemDef>();
            d.name = name; d.tier = tier; d.hidden = hidden;
            d.nameToken = "ITEM_" + name.ToUpperInvariant() + "_NAME";
            d.pickupIconSprite = Icon(name);
            text[d.nameToken] = display;
            return d;
        }

        static EquipmentDef Equipment(string name, string display, bool lunar)
        {
            var d = ScriptableObject.CreateInstance<EquipmentDef>();
            d.name = name; d.isLunar = lunar;
            d.nameToken = "EQUIPMENT_" + name.ToUpperInvariant() + "_NAME";
            d.pickupIconSprite = Icon(name);
            if (display != null) text[d.nameToken] = display;
            return d;
        }

        static readonly Dictionary<string, string> text = new Dictionary<string, string>
        {
            { "UNLOCK_VIA_ACHIEVEMENT_FORMAT", "Complete the Challenge \"{0}\" to unlock.\n{1}" },
            { "UNLOCKED_FORMAT", "Unlocked by \"{0}\".\n{1}" },
            { "UNIDENTIFIED", "???" },
            { "PLAYER_DEATH_QUOTE_0", "{0} died." },
            { "PLAYER_DEATH_QUOTE_1", "{0} has fallen." },
            { "PICKUP_PICKER_CHOOSE_HEADER", "Choose an item" },
        };

        internal static readonly string[] Survivors =
        {
            "CommandoBody", "MageBody", "HuntressBody", "CrocoBody", "HereticBody", "FalseSonBody", "VoidSurvivorBody",
            "Bandit2Body", "EngiBody", "LoaderBody",
        };

        internal static readonly string[] Scenes =
        {
            "golemplains", "blackbeach", "foggyswamp", "bazaar", "goldshores", "arena", "voidstage", "mysteryspace",
            "lemuriantemple", "habitat", "habitatfall", "meridian", "moon2", "limbo",
        };

        // Builds the catalogs from the game's content and the packs of every provider.
        internal static void Build(List<ContentPack> packs)
        {
            RoR2Content.Items.Pearl = Item("Pearl", "Pearl", ItemTier.Boss);
            RoR2Content.Items.ShinyPearl = Item("ShinyPearl", "Irradiant Pearl", ItemTier.Boss);
            RoR2Content.Items.LunarPrimaryReplacement = Item("LunarPrimaryReplacement", "Visions of Heresy", ItemTier.Lunar);
            RoR2Content.Items.LunarSecondaryReplacement = Item("LunarSecondaryReplacement", "Hooks of Heresy", ItemTier.Lunar);
            RoR2Content.Items.LunarUtilityReplacement = Item("LunarUtilityReplacement", "Strides of Heresy", ItemTier.Lunar);
            RoR2Content.Items.LunarSpecialReplacement = Item("LunarSpecialReplacement", "Essence of Heresy", ItemTier.Lunar);
            DLC1Content.Items.CritGlassesVoid = Item("CritGlassesVoid", "Lost Seer's Lenses", ItemTier.VoidTier1);
            var critGlasses = Item("CritGlasses", "Lens-Maker's Glasses", ItemTier.Tier1);
            var bleed = Item("BleedOnHit", "Tri-Tip Dagger", ItemTier.Tier1);
            var bleedVoid = Item("BleedOnHitVoid", "Needletick", ItemTier.VoidTier1);
            var extraLife = Item("ExtraLife", "Dio's Best Friend", ItemTier.Tier3);
            var extraLifeVoid = Item("ExtraLifeVoid", "Pluripotent Larva", ItemTier.VoidTier3);
            var knurl = Item("Knurl", "Titanic Knurl", ItemTier.Boss);
            var gland = Item("BeetleGland", "Queen's Gland", ItemTier.Boss);
            var zoea = Item("VoidMegaCrabItem", "Newly Hatched Zoea", ItemTier.VoidBoss);
            // The catalogs hold only these few items and the ones from the providers' packs, a
            // small part of the game's own item list.
            var items = new List<ItemDef>
            {
                RoR2Content.Items.Pearl, RoR2Content.Items.ShinyPearl,
                RoR2Content.Items.LunarPrimaryReplacement, RoR2Content.Items.LunarSecondaryReplacement,
                RoR2Content.Items.LunarUtilityReplacement, RoR2Content.Items.LunarSpecialReplacement,
                Item("LunarDagger", "Shaped Glass", ItemTier.Lunar), Item("GoldOnHit", "Brittle Crown", ItemTier.Lunar),
                Item("LunarBadLuck", "Purity", ItemTier.Lunar), Item("LunarTrinket", "Beads of Fealty", ItemTier.Lunar, hidden: true),
                Item("Syringe", "Soldier's Syringe", ItemTier.Tier1), Item("Feather", "Hopoo Feather", ItemTier.Tier2),
                critGlasses, DLC1Content.Items.CritGlassesVoid, bleed, bleedVoid, extraLife, extraLifeVoid, knurl, gland, zoea,
                Item("ExtraLifeConsumed", "Dio's Best Friend (Consumed)", ItemTier.NoTier),
            };
            // An item of the game's gated by an unlockable that carries no unlock texts.
            var bear = Item("Bear", "Tougher Times", ItemTier.Tier1);
            bear.unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            bear.unlockableDef.name = bear.unlockableDef.cachedName = "Items.Bear";
            bear.unlockableDef.nameToken = bear.nameToken;
            items.Add(bear);
            var equipment = new List<EquipmentDef>
            {
                Equipment("LunarPortalOnUse", null, true), Equipment("Meteor", "Glowing Meteorite", true),
                Equipment("Fruit", "Foreign Fruit", false),
                (DLC1Content.Equipment.BossHunter = Equipment("BossHunter", "Trophy Hunter's Tricorn", false)),
                (DLC1Content.Equipment.BossHunterConsumed = Equipment("BossHunterConsumed", "Trophy Hunter's Tricorn (Consumed)", false)),
            };
            text["EQUIPMENT_LUNARPORTALONUSE_NAME"] = "Elegy of Extinction";
            var mage = ScriptableObject.CreateInstance<UnlockableDef>();
            mage.name = mage.cachedName = "Characters.Mage";
            mage.nameToken = "MAGE_BODY_NAME";
            var unlockables = new List<UnlockableDef> { mage, bear.unlockableDef };
            foreach (var pack in packs)
            {
                items.AddRange(pack.itemDefs);
                equipment.AddRange(pack.equipmentDefs);
                unlockables.AddRange(pack.unlockableDefs);
            }

            DLC1Content.ItemRelationshipTypes.ContagiousItem = ScriptableObject.CreateInstance<ItemRelationshipType>();
            var contagious = new[]
            {
                new ItemDef.Pair { itemDef1 = critGlasses, itemDef2 = DLC1Content.Items.CritGlassesVoid },
                new ItemDef.Pair { itemDef1 = bleed, itemDef2 = bleedVoid },
                new ItemDef.Pair { itemDef1 = extraLife, itemDef2 = extraLifeVoid },
                new ItemDef.Pair { itemDef1 = knurl, itemDef2 = zoea },
                new ItemDef.Pair { itemDef1 = gland, itemDef2 = zoea },
            };
            ItemCatalog.Set(items, new Dictionary<ItemRelationshipType, ItemDef.Pair[]> { { DLC1Content.ItemRelationshipTypes.ContagiousItem, contagious } });
            EquipmentCatalog.Set(equipment);
            UnlockableCatalog.Set(unlockables);
            PickupCatalog.Build();
            SceneCatalog.Set(Scenes);
            ExpansionManagement.ExpansionCatalog.expansionDefs.Clear();
            foreach (var dlc in new[] { "DLC1", "DLC2", "DLC3", "DLC4" })
            {
                var e = ScriptableObject.CreateInstance<ExpansionManagement.ExpansionDef>();
                e.name = dlc;
                ExpansionManagement.ExpansionCatalog.expansionDefs.Add(e);
            }
            // Language gets only this small English table and the display names added above; the
            // game reads its strings from its language files.
            Language.Set(text);
        }
    }
}
