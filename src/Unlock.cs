/*
 * Creates the UnlockableDef that gates Elegy, registers it through a content pack provider, and
 * links it to the Elegy equipment, its pickup and the achievement once the game has loaded. Init
 * has to run before content loading, because it builds Def, hooks in the provider and schedules
 * Attach for RoR2Application.onLoad, when the catalogs can be searched. NewtsBargainAchievement
 * grants the unlock to the local user whose master object is passed to the Traded delegate.
 */
namespace NewtsBargain
{
    using System.Collections;
    using System.Collections.Generic;
    using RoR2;
    using RoR2.ContentManagement;
    using UnityEngine;

    internal static class Unlock
    {
        internal const string AchievementId = "EvrotorNewtsBargain";
        /// <summary>
        /// Serves both as the unlockable's cachedName and as the reward named in the achievement
        /// attribute, which ties the two together.
        /// </summary>
        internal const string UnlockName = "Items.Evrotor.ElegyOfExtinction";
        internal const string NameToken = "ACHIEVEMENT_EVROTORNEWTSBARGAIN_NAME";
        internal const string DescToken = "ACHIEVEMENT_EVROTORNEWTSBARGAIN_DESCRIPTION";

        internal static UnlockableDef Def;

        /// <summary>
        /// English fallbacks for the achievement name, the description and the void death line;
        /// LanguagePatch reads them when the game returns nothing usable for these tokens.
        /// </summary>
        internal static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>
        {
            { NameToken, "Newt's Bargain" },
            { DescToken, "Trade a lunar item and a Pearl to the Keeper of the Bazaar." },
            { VoidReflectPatch.DeathToken, "{0} was lost to the void at the hands of the Shopkeeper." },
        };

        internal static void Init()
        {
            Def = ScriptableObject.CreateInstance<UnlockableDef>();
            Def.cachedName = UnlockName;
            // Borrows a game name token rather than one from Tokens, and TooltipGuard's fallback
            // unlocked text would read this token.
            Def.nameToken = "EQUIPMENT_LUNARPORTALONUSE_NAME";

            // Each content load gets a fresh Provider, and every Provider puts the same Def into
            // its pack.
            ContentManager.collectContentPackProviders += add => add(new Provider());
            RoR2Application.onLoad += Attach;
        }

        private static void Attach()
        {
            try
            {
                // The strings are looked up inside the lambdas on each call, so the text follows
                // the current language.
                Def.getHowToUnlockString = () => Language.GetStringFormatted(
                    "UNLOCK_VIA_ACHIEVEMENT_FORMAT",
                    Language.GetString(NameToken),
                    Language.GetString(DescToken));
                Def.getUnlockedString = () => Language.GetStringFormatted(
                    "UNLOCKED_FORMAT",
                    Language.GetString(NameToken),
                    Language.GetString(DescToken));

                EquipmentIndex elegy = EquipmentCatalog.FindEquipmentIndex(Plugin.ElegyName);
                // If Elegy isn't in the catalog, the text callbacks are still set but nothing gets
                // gated.
                if (elegy == EquipmentIndex.None)
                    return;

                EquipmentDef def = EquipmentCatalog.GetEquipmentDef(elegy);

                // Gates the pickup, the logbook entry and the drop.
                def.unlockableDef = Def;

                // The pickup carries its own reference to the unlockable.
                PickupDef pickup = PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(elegy));
                if (pickup != null)
                    pickup.unlockableDef = Def;

                // The book and the achievements page show the unlockable's icon.
                if (def.pickupIconSprite)
                {
                    Def.achievementIcon = def.pickupIconSprite;
                    // If the achievement lookup fails, the unlockable's icon is still set.
                    AchievementDef ad = AchievementManager.GetAchievementDef(AchievementId);
                    if (ad != null)
                        ad.SetAchievedIcon(def.pickupIconSprite);
                }
            }
            catch (System.Exception e) { Plugin.Log.LogError(e); }
        }

        private class Provider : IContentPackProvider
        {
            private readonly ContentPack pack = new ContentPack();

            public string identifier => "evrotor.newtsbargain";

            public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
            {
                // Def must already exist here, so Init has to have run before the content manager
                // asks this provider for its content.
                pack.unlockableDefs.Add(new[] { Def });
                args.ReportProgress(1f);
                yield break;
            }

            public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
            {
                // Copies the prepared pack into the output the content manager collects.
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

    [RoR2.RegisterAchievementAttribute(Unlock.AchievementId, Unlock.UnlockName, null, 5u, null)]
    public class NewtsBargainAchievement : RoR2.Achievements.BaseAchievement
    {
        /// <summary>
        /// Static so that trade code can fire it without holding any achievement. Each installed
        /// achievement adds its Check and removes it on uninstall, so a trade only reaches users
        /// whose achievement is currently installed.
        /// </summary>
        internal static System.Action<GameObject> Traded;

        public override void OnInstall()
        {
            base.OnInstall();
            Traded += Check;
        }

        public override void OnUninstall()
        {
            Traded -= Check;
            base.OnUninstall();
        }

        private void Check(GameObject master)
        {
            try
            {
                // Only the local user whose current master object is the trader gets the grant;
                // other players' trades are ignored.
                if (master && (base.localUser != null) && (base.localUser.cachedMasterObject == master))
                    base.Grant();
            }
            catch (System.Exception e) { Plugin.Log.LogError(e); }
        }
    }
}
