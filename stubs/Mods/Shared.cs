// Shared helpers for the other-mod stand-ins in this assembly: an item definition with an icon, and a content
// pack provider that hands the game a fixed list of items.
using System.Collections;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace OtherMods
{
    internal static class ModItems
    {
        // A new item definition; its English name is set later with Language.currentLanguage.SetStringByToken.
        internal static ItemDef Item(string name, string nameToken, ItemTier tier)
        {
            var d = ScriptableObject.CreateInstance<ItemDef>();
            d.name = name;
            d.nameToken = nameToken;
            d.tier = tier;
            var icon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            icon.name = name;
            d.pickupIconSprite = icon;
            return d;
        }
    }

    // A mod's content pack: just its items.
    internal class ItemPackProvider : IContentPackProvider
    {
        readonly ItemDef[] items;
        readonly ContentPack pack = new ContentPack();

        internal ItemPackProvider(params ItemDef[] items) { this.items = items; }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            pack.itemDefs.Add(items);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack.Copy(pack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}
