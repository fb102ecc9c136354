// Issue 6: the unlock, the filled-in text, the logbook and where the Elegy drops, from the start.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.UI;
using RoR2.UI.LogBook;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace NewtsBargain.Tests
{
    /// <summary>
    /// Tests that grant unlocks first call LocalUserManager.ClearUsers, which uninstalls every
    /// user's achievements and empties the list, so no profile carries over from an earlier test.
    /// Tests that change Where Elegy drops restore the defaults in a finally block.
    /// </summary>
    public class UnlockTests
    {
        const string Setting = "Where Elegy drops";
        /// <summary>
        /// The text a viewer sees before unlocking the Elegy. The quoted challenge name comes from
        /// the achievement's name token, as the second test shows by overriding it.
        /// </summary>
        const string HowToUnlock = "Complete the Challenge \"Newt's Bargain\" to unlock.\nTrade a lunar item and a Pearl to the Keeper of the Bazaar.";

        /// <summary>
        /// This is a property, so it is looked up again on each use and reads the catalogs as they
        /// stand after World.Start.
        /// </summary>
        static EquipmentIndex ElegyEquipment => EquipmentCatalog.FindEquipmentIndex("LunarPortalOnUse");
        static PickupIndex Elegy => PickupCatalog.FindPickupIndex(ElegyEquipment);
        /// <summary>
        /// Indexes the local users in sign-in order. The first test relies on World.Bazaar signing
        /// in one local user per survivor, so index 1 is the Huntress player.
        /// </summary>
        static UserProfile Profile(int player) => LocalUserManager.readOnlyLocalUsersList[player].userProfile;

        // The names of the run's PickupIndex lists that hold the Elegy.
        static List<string> ListsWithElegy() => typeof(Run).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
            .Where(f => f.FieldType == typeof(List<PickupIndex>) && ((List<PickupIndex>)f.GetValue(Run.instance)).Contains(Elegy))
            .Select(f => f.Name).ToList();

        // The player, holding a Pearl and a lunar item, presses Newt until he offers to barter, and presses Barter.
        static void PressBarter(int player)
        {
            var inv = Game.players[player].inventory;
            // A Pearl and a lunar item, the two things the trade asks for.
            inv.GiveItemPermanent(RoR2Content.Items.Pearl);
            inv.GiveItemPermanent(ItemCatalog.FindItemIndex("LunarDagger"));
            // Presses at most six times while the context string is not yet Barter. The press
            // after the loop must itself report Barter, and that press opens the picker panel.
            for (int i = 0; i < 6 && World.Interactor(player).GetContextString(Game.Newt.gameObject) != "Barter"; i++) World.Press(player);
            Assert.Equal("Barter", World.Press(player));
        }

        // The Elegy trade through the barter menu: its line is picked in the panel.
        static void BarterForElegy(int player = 0)
        {
            PressBarter(player);
            var icon = EquipmentCatalog.GetEquipmentDef(ElegyEquipment).pickupIconSprite;
            // The Elegy's button is found by comparing sprites by reference with the equipment's
            // pickup icon. First throws if no button shows it.
            Object.FindObjectOfType<PickupPickerPanel>().buttons.First(b => b.transform.Find("Icon").GetComponent<Image>().sprite == icon).Click();
            // The droplet is looked for only after two seconds of game time, so the trade's result
            // has time to appear.
            Game.Pass(2f);
            Assert.Contains(Game.Droplets(), d => d.pickup.pickupIndex == Elegy);
        }

        // A logbook entry's tooltip body, as the logbook builds it for the viewer.
        static string Tooltip(PickupIndex pickup, UserProfile viewer)
            => LogBookController.OpenPickupPage(viewer)[pickup].overrideBodyText;

        // Buys every lunar pod on the stage; what they dropped.
        static List<PickupIndex> OpenPods()
        {
            // Pods are matched by a prefix of the object name, so instantiated copies, which Unity
            // names with a "(Clone)" suffix, are found too.
            foreach (var pod in Object.FindObjectsOfType<ChestBehavior>().Where(c => c.name.StartsWith("LunarChest")))
                World.Interactor().AttemptInteraction(pod.gameObject);
            return Game.Droplets().Select(d => d.pickup.pickupIndex).ToList();
        }

        [Fact]
        public void ElegyTradeThroughTheMenuUnlocksTheElegyForTheTraderOnly()
        {
            World.Start();
            var equipment = EquipmentCatalog.GetEquipmentDef(ElegyEquipment);
            // The same UnlockableDef object must be reached from the catalog, the equipment and
            // the pickup. The unlockable and the achievement must both use the Elegy's own icon.
            Assert.Same(Unlock.Def, UnlockableCatalog.GetUnlockableDef(Unlock.UnlockName));
            Assert.Same(Unlock.Def, equipment.unlockableDef);
            Assert.Same(Unlock.Def, PickupCatalog.GetPickupDef(Elegy).unlockableDef);
            Assert.Same(equipment.pickupIconSprite, Unlock.Def.achievementIcon);
            Assert.Same(equipment.pickupIconSprite, AchievementManager.GetAchievementDef(Unlock.AchievementId).achievedIcon);

            // Empties the user list so that the players the Bazaar signs in start with fresh
            // profiles.
            LocalUserManager.ClearUsers();
            World.Bazaar("CommandoBody", "HuntressBody");
            // No one has the unlock yet, so the Elegy is neither available nor in any drop list.
            Assert.False(Run.instance.IsEquipmentAvailable(ElegyEquipment));
            Assert.Empty(ListsWithElegy());

            // The second player trades. The first player's profile must stay without the unlock,
            // because achievements are installed and granted per local user.
            BarterForElegy(1);
            Assert.True(Profile(1).HasUnlockable(Unlock.Def));
            Assert.False(Profile(0).HasUnlockable(Unlock.Def));
            // Once the viewer has the unlock, the first line changes from "Complete the Challenge"
            // to "Unlocked by", and the description stays.
            Assert.Equal("Unlocked by \"Newt's Bargain\".\nTrade a lunar item and a Pearl to the Keeper of the Bazaar.", Tooltip(Elegy, Profile(1)));

            // A new run with the same users now finds the Elegy available through player 1's
            // profile.
            Game.StartRun("CommandoBody", "HuntressBody");
            Assert.True(Run.instance.IsEquipmentAvailable(ElegyEquipment));
        }

        [Fact]
        public void MissingTextComesFromTheTokensWhileTheGamesOwnTextWins()
        {
            World.Start();
            LocalUserManager.ClearUsers();
            World.Bazaar("CommandoBody");

            // The barter menu's heading.
            PressBarter(0);
            // The title is looked up by its token, including inactive children, and compared as
            // World.Plain renders it.
            var heading = Object.FindObjectOfType<PickupPickerPanel>().GetComponentsInChildren<LanguageTextMeshController>(true)
                .Single(t => t.token == TradeMenu.TitleToken).GetComponent<TMP_Text>();
            Assert.Equal("· Barter with Newt ·", World.Plain(heading.text));

            // The death quote, when Newt turns a player's lenses back on them.
            var player = Game.Player(0);
            // The expected chat line names Newt as "the Shopkeeper", which checks the death
            // message built for this kill.
            player.inventory.GiveItemPermanent(DLC1Content.Items.CritGlassesVoid, 200);
            Game.Newt.GetComponent<HealthComponent>().TakeDamage(new DamageInfo { attacker = player.gameObject, damage = 1f });
            Assert.Contains("Player1 was lost to the void at the hands of the Shopkeeper.", World.ChatText());

            // A language that has the achievement's name keeps its own.
            try
            {
                // When a language string exists for the achievement name, the tooltip quotes that
                // string instead of the plug-in's.
                Language.currentLanguage.SetStringByToken(Unlock.NameToken, "Le Marché de Newt");
                Assert.StartsWith("Complete the Challenge \"Le Marché de Newt\"", Tooltip(Elegy, new UserProfile()));
            }
            // Back to a language without it: the token echoes again.
            finally { Language.currentLanguage.SetStringByToken(Unlock.NameToken, Unlock.NameToken); }
            // Mapping the token to itself counts as no translation, so the tooltip falls back to
            // the plug-in's English name.
            Assert.Equal(HowToUnlock, Tooltip(Elegy, new UserProfile()));
        }

        [Fact]
        public void LogbookSaysHowToUnlockTheElegyAndFillsAnUnlockableWithoutText()
        {
            World.Start();
            // A new profile has no unlocks, so the Elegy shows its locked text.
            var fresh = new UserProfile();
            Assert.Equal(HowToUnlock, Tooltip(Elegy, fresh));

            // The game's own Tougher Times is gated by an unlockable without unlock texts.
            var bear = ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex("Bear"));
            var bearPickup = PickupCatalog.FindPickupIndex(bear.itemIndex);
            // The entry is asked for twice so that the log check below proves the missing text is
            // reported only once for this unlockable.
            Assert.Equal("???", Tooltip(bearPickup, fresh));
            Assert.Equal("???", Tooltip(bearPickup, fresh));
            Assert.Single(World.Log, l => l.Contains("'Items.Bear'") && l.Contains("had no unlock text"));
            // Once the profile holds the unlockable, the entry shows the item's own name instead
            // of "???".
            var veteran = new UserProfile();
            veteran.GrantUnlockable(bear.unlockableDef);
            Assert.Equal("Tougher Times", Tooltip(bearPickup, veteran));
        }

        [Fact]
        public void NewtOnlyKeepsTheUnlockedElegyOutOfEveryList()
        {
            World.Start();
            // NewtOnly: after the unlock the Elegy counts as available, but no drop list ever
            // holds it.
            World.Set(Setting, "NewtOnly");
            try
            {
                LocalUserManager.ClearUsers();
                World.Bazaar("CommandoBody");
                // Unlocked mid-run: the run makes it available and regenerates its drop tables.
                BarterForElegy();
                Assert.True(Run.instance.IsEquipmentAvailable(ElegyEquipment));
                Assert.Empty(ListsWithElegy());

                // A new run builds its lists from the profiles, and the Elegy still stays out of
                // every list.
                Game.StartRun("CommandoBody");
                Assert.True(Run.instance.IsEquipmentAvailable(ElegyEquipment));
                Assert.Empty(ListsWithElegy());
            }
            finally { World.Defaults(); }
        }

        [Fact]
        public void LunarPodsRollTheElegyOnceUnlockedAndNeverInTheBazaar()
        {
            World.Start();
            World.Set(Setting, "LunarPods");
            try
            {
                LocalUserManager.ClearUsers();
                Game.StartRun("CommandoBody");
                var user = Game.players[0].playerCharacterMasterController.networkUser;
                // A large stock of lunar coins, so pod purchases across the stages below are not
                // refused for lack of coins.
                user.AwardLunarCoins(1000);
                var dropped = new List<PickupIndex>();
                // Before the unlock, forty stages' worth of pods must never roll the Elegy.
                for (int i = 0; i < 40; i++) { Game.EnterStage("golemplains"); dropped.AddRange(OpenPods()); }
                Assert.DoesNotContain(Elegy, dropped);
                // An opened pod takes no second coin.
                uint coins = user.lunarCoins;
                OpenPods();
                Assert.Equal(coins, user.lunarCoins);

                // The trade happens in the Bazaar of this same run, so the unlock lands mid-run.
                Game.EnterStage("bazaar");
                Game.Pass(3f);
                BarterForElegy();
                // Under LunarPods the lists stay free of the Elegy even after the unlock, so the
                // pods below must roll it without taking it from those lists.
                Assert.Empty(ListsWithElegy());

                dropped.Clear();
                // Eighty stages give enough pods for the Elegy count to fall inside the range
                // below despite the randomness.
                for (int i = 0; i < 80; i++) { Game.EnterStage("golemplains"); dropped.AddRange(OpenPods()); }
                // Weighted as one more entry in the lunar pool (eight here): about one pod in nine.
                Assert.InRange(dropped.Count(p => p == Elegy), 2, 25);

                Game.EnterStage("bazaar");
                // Spawns sixty pods in the Bazaar from the game's lunar chest prefab, lined up
                // along z. OpenPods finds them only if the prefab's name starts with LunarChest,
                // and none of them may roll the Elegy.
                var prefab = Addressables.LoadAssetAsync<GameObject>(Game.LunarChestKey).WaitForCompletion();
                for (int i = 0; i < 60; i++) NetworkServer.Spawn(Object.Instantiate(prefab, new Vector3(-20, 0, i), Quaternion.identity));
                Game.Pass(0.1f);
                Assert.DoesNotContain(Elegy, OpenPods());
            }
            finally { World.Defaults(); }
        }

        [Fact]
        public void EverywhereKeepsTheUnlockedElegyInTheLists()
        {
            World.Start();
            World.Set(Setting, "Everywhere");
            try
            {
                LocalUserManager.ClearUsers();
                World.Bazaar("CommandoBody");
                // Even under Everywhere, the Elegy stays out of the lists until someone unlocks
                // it.
                Assert.Empty(ListsWithElegy());
                BarterForElegy();
                // The mid-run trade puts it into the lunar equipment list at once. A new run also
                // puts it into the combined lunar list.
                Assert.Contains(Elegy, Run.instance.availableLunarEquipmentDropList);

                Game.StartRun("CommandoBody");
                Assert.Contains(Elegy, Run.instance.availableLunarEquipmentDropList);
                Assert.Contains(Elegy, Run.instance.availableLunarCombinedDropList);
            }
            finally { World.Defaults(); }
        }
    }
}
