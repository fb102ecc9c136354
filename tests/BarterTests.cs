// Issue 5: Barter from the start: the menu, the Elegy trade, the refine, the purify, and the plain fallback.
using System.Linq;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NewtsBargain.Tests
{
    public class BarterTests
    {
        static ItemIndex I(string name) => ItemCatalog.FindItemIndex(name);
        static int Count(int player, string item) => Game.players[player].inventory.GetItemCountPermanent(I(item));
        static PickupIndex Elegy => PickupCatalog.FindPickupIndex(EquipmentCatalog.FindEquipmentIndex("LunarPortalOnUse"));

        // A new run in the Bazaar with fresh profiles; each player gets the given items after arriving.
        static void Arrive(int players, params (string item, int n)[] items)
        {
            World.Start();
            World.Defaults();
            LocalUserManager.ClearUsers();
            World.Bazaar(Enumerable.Repeat("CommandoBody", players).ToArray());
            for (int p = 0; p < players; p++)
                foreach (var (item, n) in items) Game.players[p].inventory.GiveItemPermanent(I(item), n);
        }

        // Talks through the visit's lines until Newt offers to barter.
        static void TalkDone(int player = 0)
        {
            for (int i = 0; i < 6 && World.Interactor(player).GetContextString(Game.Newt.gameObject) != "Barter"; i++) World.Press(player);
            Assert.Equal("Barter", World.Interactor(player).GetContextString(Game.Newt.gameObject));
        }

        // Presses Barter and waits for the menu to open; the open panel.
        static PickupPickerPanel OpenMenu(int player = 0)
        {
            World.Interactor(player).AttemptInteraction(Game.Newt.gameObject);
            Game.Pass(0.3f);
            return Object.FindObjectsOfType<PickupPickerController>().Select(p => p.openPanel).Last(p => p);
        }

        // The panel's line showing this pickup (by its icon), as the player sees it.
        static MPButton Line(PickupPickerPanel panel, string pickup)
            => panel.buttons.Single(b => b.transform.Find("Icon").GetComponent<Image>().sprite.name == pickup);

        static string Tip(MPButton b) => World.Plain(b.GetComponent<TooltipProvider>().bodyText ?? "");

        [Fact]
        public void MenuListsNewtsOffersForThePlayer()
        {
            Arrive(1, ("Pearl", 3), ("LunarDagger", 1), ("CritGlassesVoid", 2), ("ExtraLifeVoid", 1));
            TalkDone();
            var newt = Game.Newt.gameObject;
            World.Interactor().AttemptInteraction(newt);
            var picker = Object.FindObjectsOfType<PickupPickerController>().Single();
            Assert.Equal(newt.transform.position, picker.transform.position);
            Game.Pass(0.1f);
            Assert.Null(picker.openPanel);
            Game.Pass(0.1f);
            var panel = picker.openPanel;
            Assert.NotNull(panel);
            Assert.Same(Game.players[0], picker.prompt.currentParticipantMaster);

            // Elegy, refine, one line per void item held; the tier-3 void can't be paid without an Irradiant Pearl.
            var lines = panel.buttons.Select(b => (b.transform.Find("Icon").GetComponent<Image>().sprite.name, b.interactable)).ToArray();
            Assert.Equal(new[] { ("LunarPortalOnUse", true), ("ShinyPearl", true), ("CritGlassesVoid", true), ("ExtraLifeVoid", false) }, lines);

            Game.Pass(0.1f);
            var title = panel.GetComponentsInChildren<LanguageTextMeshController>().Single();
            var text = title.GetComponent<TMP_Text>();
            Assert.Equal("· Barter with Newt ·", World.Plain(text.text));
            Assert.NotNull(text.GetComponent<TitleShake>());
            Assert.NotNull(text.transform.Find("MoonLeft"));
            Assert.NotNull(text.transform.Find("MoonRight"));

            // The panel rewrites a line's tip when it is hovered; a frame later the recipe is back.
            var purify = Line(panel, "CritGlassesVoid");
            purify.Hover();
            Assert.DoesNotContain("Pearl", Tip(purify));
            Game.Pass(0.02f);
            Assert.Equal("Lost Seer's Lenses + 1 Pearl → Lens-Maker's Glasses\nThe whole stack turns back. (once per visit)", Tip(purify));
            Assert.StartsWith("1 Pearl + a random lunar item → Elegy of Extinction", Tip(Line(panel, "LunarPortalOnUse")));

            // A line that can't be paid shows but can't be picked.
            Line(panel, "ExtraLifeVoid").Click();
            Game.Pass(0.1f);
            Assert.True(picker && picker.openPanel);
            Assert.Equal(1, Count(0, "ExtraLifeVoid"));

            // Picking the refine runs Newt's deal, not the cube's own grant of the picked item.
            Line(panel, "ShinyPearl").Click();
            Assert.Equal(0, Count(0, "Pearl"));
            Assert.Equal(0, Count(0, "ShinyPearl"));
            Assert.False(picker);
        }

        [Fact]
        public void ElegyTradeTakesALunarAndAPearlOnceAVisit()
        {
            Arrive(1, ("Pearl", 2), ("LunarDagger", 2));
            TalkDone();
            var first = OpenMenu();
            var second = OpenMenu();
            Assert.NotSame(first, second);
            var body = Game.Newt.modelLocator.modelTransform.GetComponent<Animator>();

            Line(first, "LunarPortalOnUse").Click();
            Assert.True(body.GetCurrentAnimatorStateInfo(body.GetLayerIndex("Body")).IsName("Stomp"));
            Assert.Equal((1, 1), (Count(0, "Pearl"), Count(0, "LunarDagger")));
            Game.Pass(1.1f);
            Assert.Empty(Game.Droplets());
            Game.Pass(0.2f);
            Assert.Equal(Elegy, Game.Droplets().Single().pickup.pickupIndex);
            // Mode 2 reached the trader's client: the achievement is theirs.
            Assert.True(LocalUserManager.GetFirstLocalUser().userProfile.HasAchievement(Unlock.AchievementId));

            // The same deal picked again in the same visit changes nothing.
            Line(second, "LunarPortalOnUse").Click();
            Game.Pass(1.5f);
            Assert.Equal((1, 1), (Count(0, "Pearl"), Count(0, "LunarDagger")));
            Assert.Single(Game.Droplets());

            // Picked up, it takes the place of the equipment held, which drops.
            var fruit = EquipmentCatalog.FindEquipmentIndex("Fruit");
            Game.players[0].inventory.SetEquipmentIndex(fruit);
            Game.Droplets().Single().PickUp(Game.Player());
            Assert.Equal(EquipmentCatalog.FindEquipmentIndex("LunarPortalOnUse"), Game.players[0].inventory.currentEquipmentIndex);
            Assert.Equal(PickupCatalog.FindPickupIndex(fruit), Game.Droplets().Single().pickup.pickupIndex);
        }

        [Fact]
        public void RefineTurnsThreePearlsIntoAnIrradiantPearlOnceAVisit()
        {
            Arrive(1, ("Pearl", 3));
            TalkDone();
            Line(OpenMenu(), "ShinyPearl").Click();
            Assert.Equal(0, Count(0, "Pearl"));
            Game.Pass(1.3f);
            Assert.Equal(RoR2Content.Items.ShinyPearl.itemIndex, PickupCatalog.GetPickupDef(Game.Droplets().Single().pickup.pickupIndex).itemIndex);

            // Three more Pearls: nothing more to barter this visit.
            Game.players[0].inventory.GiveItemPermanent(RoR2Content.Items.Pearl, 3);
            World.Press();
            Assert.Empty(Object.FindObjectsOfType<PickupPickerController>());
            Assert.Equal(3, Count(0, "Pearl"));
        }

        [Fact]
        public void PurifyTurnsAVoidStackBackForAPearl()
        {
            Arrive(1, ("Pearl", 1), ("CritGlassesVoid", 2), ("BleedOnHitVoid", 1));
            TalkDone();
            var newt = Game.Newt.gameObject;
            int notes = CharacterMasterNotificationQueue.sent.Count, sounds = Util.playedSounds.Count, fx = EffectManager.spawned.Count;
            Line(OpenMenu(), "CritGlassesVoid").Click();
            Assert.Equal((0, 2, 0), (Count(0, "CritGlassesVoid"), Count(0, "CritGlasses"), Count(0, "Pearl")));
            Assert.Equal("CritGlassesVoid -> CritGlasses", CharacterMasterNotificationQueue.sent.Skip(notes).Single());

            // The stomp's lightning waits for its hit frame, then strikes once.
            bool Struck() => Util.playedSounds.Skip(sounds).Any(s => s.Key == EntityStates.NewtMonster.KickFromShop.stompSoundString && s.Value == newt);
            Game.Pass(0.3f);
            Assert.False(Struck());
            Game.Pass(1.5f);
            Assert.Single(Util.playedSounds.Skip(sounds), s => s.Key == EntityStates.NewtMonster.KickFromShop.stompSoundString);
            Assert.Single(EffectManager.spawned.Skip(fx), e => e.Key == EntityStates.NewtMonster.KickFromShop.stompEffectPrefab);

            // Next visit, still holding a void item: no purify hint for the rest of the run.
            int chat = Chat.readOnlyLog.Count;
            Game.EnterStage("golemplains");
            Game.EnterStage("bazaar");
            Game.Pass(3f);
            var hints = NewtVoice.PurifyHint.Concat(NewtVoice.PurifyHintSolo).Select(l => l.English.Split(' ').Last());
            Assert.DoesNotContain(World.ChatText().Skip(chat), c => hints.Any(h => c.Contains(h)));
        }

        // Elegy rules: heresies and hidden lunars are never taken, an Irradiant Pearl pays when there are no Pearls,
        // and the once-a-visit count is each player's own.
        [Fact]
        public void ElegyTakesOnlyTradableLunarsAndCountsPerPlayer()
        {
            Arrive(2);
            var (a, b) = (Game.players[0].inventory, Game.players[1].inventory);
            foreach (var item in new[] { "ShinyPearl", "LunarPrimaryReplacement", "LunarTrinket", "ExtraLifeVoid" }) a.GiveItemPermanent(I(item));
            b.GiveItemPermanent(I("Pearl"));
            b.GiveItemPermanent(I("LunarDagger"));
            TalkDone(0);
            Assert.False(Line(OpenMenu(0), "LunarPortalOnUse").interactable);

            a.GiveItemPermanent(I("LunarDagger"));
            Line(OpenMenu(0), "LunarPortalOnUse").Click();
            Assert.Equal((0, 0, 1, 1), (Count(0, "ShinyPearl"), Count(0, "LunarDagger"), Count(0, "LunarPrimaryReplacement"), Count(0, "LunarTrinket")));

            TalkDone(1);
            Line(OpenMenu(1), "LunarPortalOnUse").Click();
            Assert.Equal((0, 0), (Count(1, "Pearl"), Count(1, "LunarDagger")));
        }

        // Purify rules: tier-3 and boss voids cost an Irradiant Pearl, a void with several counterparts offers them
        // all, and a second purify in the visit, from a menu opened before the first, does nothing.
        [Fact]
        public void PurifyCostsByTierAndHappensOnceAVisit()
        {
            Arrive(1, ("Pearl", 1), ("ShinyPearl", 1), ("ExtraLifeVoid", 1), ("VoidMegaCrabItem", 1), ("BleedOnHitVoid", 1));
            TalkDone();
            var first = OpenMenu();
            var stale = OpenMenu();
            Assert.Contains("Newly Hatched Zoea + 1 Irradiant Pearl → Titanic Knurl or Queen's Gland", Tip(Line(first, "VoidMegaCrabItem")));

            Line(first, "ExtraLifeVoid").Click();
            Assert.Equal((0, 1, 0, 1), (Count(0, "ShinyPearl"), Count(0, "Pearl"), Count(0, "ExtraLifeVoid"), Count(0, "ExtraLife")));

            Line(stale, "BleedOnHitVoid").Click();
            Assert.Equal((1, 1, 0), (Count(0, "Pearl"), Count(0, "BleedOnHitVoid"), Count(0, "BleedOnHit")));
        }

        // The menu outlasts walking off (unlike the cube's), and once the player closes it the picker is taken down.
        [Fact]
        public void MenuStaysUntilClosedThenIsTakenDown()
        {
            Arrive(1, ("Pearl", 3));
            TalkDone();
            var panel = OpenMenu();
            Game.Player().transform.position = new Vector3(300f, 0f, 0f);
            Game.Pass(1f);
            Assert.True(panel);
            var picker = panel.pickerController;
            picker.ClosePanel();
            Game.Pass(0.1f);
            Assert.False(picker);
            Assert.Equal(3, Count(0, "Pearl"));
        }

        [Fact]
        public void WithoutACommandCubeBarterTradesOutright() => World.Isolated(typeof(BarterTests), nameof(NoCommandCube));

        public static void NoCommandCube()
        {
            World.Start(withCommandCube: false);
            World.Bazaar("CommandoBody");
            Game.players[0].inventory.GiveItemPermanent(RoR2Content.Items.Pearl, 1);
            Game.players[0].inventory.GiveItemPermanent(I("LunarDagger"), 1);
            TalkDone();
            World.Press();
            Assert.Empty(Object.FindObjectsOfType<PickupPickerController>());
            Assert.Equal((0, 0), (Count(0, "Pearl"), Count(0, "LunarDagger")));
            Assert.Equal(Elegy, Game.Droplets().Single().pickup.pickupIndex);
        }
    }
}
