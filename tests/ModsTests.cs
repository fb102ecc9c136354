// The other mods' jobs (issue 9). With mods installed the plug-in has to be loaded in the same loader call, so
// each of those scenarios runs in a child process (World.Isolated); the world without them is the main process.
using System.Collections.Generic;
using System.Linq;
using EnemiesReturns;
using EnemiesReturns.Behaviors.Judgement;
using EnemiesReturns.Behaviors.Judgement.Newt;
using HarmonyLib;
using LunarConstructor;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NewtsBargain.Tests
{
    /// <summary>
    /// The mod scenarios are public static methods that each [Fact] runs by name through
    /// World.Isolated; only WithoutTheModsNoneOfTheirPathsRun runs in the test process. The heard
    /// list is static and never cleared here, so every Said count is a running total since Listen
    /// in that process, not a count for the latest step.
    /// </summary>
    public class ModsTests
    {
        // Every line that joined the chat since Listen, tags removed (Newt's lines to one player fade from the log).
        static readonly List<string> heard = new List<string>();

        // The chat changes as a message joins it (it is then the last) or as it is cleared.
        static void Listen() => Chat.onChatChanged += () => { if (Chat.readOnlyLog.Count > 0) heard.Add(World.Plain(Chat.readOnlyLog[^1])); };

        // How many heard lines carry one of these lines, spoken (in his tongue) or translated (in English).
        // (The English names the void with a capital, so case is ignored.)
        static int Said(Line[] lines)
            => heard.Count(c => lines.Any(l => new[] { l.Tongue, l.English }.Any(t =>
                c.IndexOf(t.Replace("{v}", "").Replace("{/v}", ""), System.StringComparison.OrdinalIgnoreCase) >= 0)));

        /// <summary>
        /// The first player's inventory unless another index is given; RockHintHeldBack uses index
        /// 1 for the Commando teammate.
        /// </summary>
        static Inventory Inv(int player = 0) => Game.players[player].inventory;

        // Stages until the next one is the Bazaar at this clear count, then the Bazaar and Newt's spawn.
        static void BazaarAt(int clears)
        {
            while (Stage.instance ? Run.instance.stageClearCount < clears - 1 : clears > 0) Game.EnterStage("golemplains");
            // With a stage loaded, the loop stops once stageClearCount reaches clears − 1. With
            // none loaded, BazaarAt(0) comes straight here, and any higher count first enters
            // golemplains.
            Game.EnterStage("bazaar");
            // Three seconds give Newt time to spawn and greet, so callers can count the greeting
            // lines right after this returns.
            Game.Pass(3f);
        }

        // Digs the stage's pile of dirt and, when asked, picks up the stone it throws.
        static void Dig(bool pickUp)
        {
            // FindObjectOfType takes the first pile it finds, so the stage is expected to have
            // exactly one.
            World.Interactor().AttemptInteraction(Object.FindObjectOfType<PileOfDirt>().gameObject);
            Game.Pass(1f);
            // Single fails if any other droplet is lying around, so Dig(pickUp: true) must run
            // while the dug stone is the only drop.
            if (pickUp) Game.Droplets().Single().PickUp(Game.Player());
        }

        // Presses through the intro and the visit's first line; the fourth press is the barter.
        static void PressToBarter()
        {
            // World.Press returns the prompt it pressed. ToList makes the four presses happen
            // here, in order; the lazy Select alone would never press.
            var prompts = Enumerable.Range(0, 4).Select(_ => World.Press()).ToList();
            // Three "Talk to Newt" presses before "Barter": the intro and the visit's line have to
            // be spoken before the barter is offered.
            Assert.Equal(new[] { "Talk to Newt", "Talk to Newt", "Talk to Newt", "Barter" }, prompts);
        }

        // The open barter menu's line that shows the flower: its button, hover tip and icon.
        static (MPButton button, TooltipProvider tip, Image icon) FlowerLine()
        {
            var panel = Object.FindObjectOfType<PickupPickerPanel>();
            Assert.NotNull(panel);
            // Matched by the flower's own sprite, which the unseen line also keeps (Trader then
            // finds it black), so this lookup works before and after the flower is found.
            var b = panel.buttons.Single(x => x.transform.Find("Icon").GetComponent<Image>().sprite == EnemiesReturnsPlugin.LunarFlower.pickupIconSprite);
            return (b, b.GetComponent<TooltipProvider>(), b.transform.Find("Icon").GetComponent<Image>());
        }

        /// <summary>
        /// The mods have to be loaded in the same loader call as the plug-in, so the scenario runs
        /// in a child process.
        /// </summary>
        [Fact] public void EnemiesReturnsTraderBartersTheStoneThroughTheMenu() => World.Isolated(typeof(ModsTests), nameof(Trader));

        public static void Trader()
        {
            World.Start(withMods: true);
            Listen();
            Game.StartRun("CommandoBody");
            Game.EnterStage("golemplains");
            Dig(pickUp: true);
            Inv().GiveItemPermanent(EnemiesReturnsPlugin.TradableRock);
            BazaarAt(1);
            var newt = Game.Newt;
            var trader = newt.GetComponent<NewtTrader>();
            Assert.NotNull(trader);
            // With Enemies Returns loaded, Newt carries NewtTrader instead of PearlTrader;
            // WithoutTheModsNoneOfTheirPathsRun asserts the reverse.
            Assert.Null(newt.GetComponent<PearlTrader>());

            PressToBarter();
            Assert.Equal(1, Said(NewtVoice.TradeIntro));

            // Nobody has found Brother's Promise yet: the flower's line is a black ???.
            var (button, tip, icon) = FlowerLine();
            Assert.Equal("???", tip.titleText);
            Assert.Contains("Tradable Stone → ???", World.Plain(tip.bodyText));
            // The unseen flower is hidden three ways: title, recipe text and a black tint on the
            // icon.
            Assert.Equal(Color.black, icon.color);

            button.Click();
            Game.Pass(1.5f);
            Assert.Equal(0, Inv().GetItemCountPermanent(EnemiesReturnsPlugin.TradableRock));
            Assert.False(trader.available);
            var flower = PickupCatalog.FindPickupIndex(EnemiesReturnsPlugin.LunarFlower.itemIndex);
            var drop = Game.Droplets().Single(d => d.pickup.pickupIndex == flower);
            Assert.Equal(1, Said(NewtVoice.RockLines));
            Assert.Null(World.Interactor().GetContextString(newt.gameObject));

            // Once found, the next run's menu names it with its own icon.
            drop.PickUp(Game.Player());
            Game.StartRun("CommandoBody");
            Inv().GiveItemPermanent(EnemiesReturnsPlugin.TradableRock);
            BazaarAt(0);
            // A new run resets the visit, so the same four presses open the menu again; the
            // prompts aren't checked here.
            for (int i = 0; i < 4; i++) World.Press();
            (_, tip, icon) = FlowerLine();
            Assert.Equal("Brother's Promise", tip.titleText);
            Assert.Contains("Tradable Stone → Brother's Promise", World.Plain(tip.bodyText));
            Assert.Equal(Color.white, icon.color);
        }

        [Fact] public void WithoutACommandCubeTheStoneIsStillBartered() => World.Isolated(typeof(ModsTests), nameof(StoneWithoutCube));

        public static void StoneWithoutCube()
        {
            // Without the Command Cube there is no picker menu, so the fourth press of
            // PressToBarter is itself the trade.
            World.Start(withMods: true, withCommandCube: false);
            Game.StartRun("CommandoBody");
            Game.EnterStage("golemplains");
            Dig(pickUp: true);
            BazaarAt(1);
            PressToBarter();
            Assert.Equal(0, Inv().GetItemCountPermanent(EnemiesReturnsPlugin.TradableRock));
            var flower = PickupCatalog.FindPickupIndex(EnemiesReturnsPlugin.LunarFlower.itemIndex);
            // Exactly one flower droplet: the stone was paid and the flower dropped without any
            // menu.
            Assert.Single(Game.Droplets(), d => d.pickup.pickupIndex == flower);
        }

        [Fact] public void StoneChangesTheGreetingAndAHereticHearsTheRockHintOnce() => World.Isolated(typeof(ModsTests), nameof(RockHint));

        public static void RockHint()
        {
            World.Start(withMods: true);
            Listen();
            Game.StartRun("HereticBody");
            BazaarAt(0);
            // Two presses at the first Bazaar; three at the next visit (two clears) still bring no
            // hint.
            World.Press(); World.Press();
            BazaarAt(2);
            for (int i = 0; i < 3; i++) World.Press();
            Assert.Equal(0, Said(NewtVoice.RockHintLines));

            BazaarAt(5);
            World.Press();
            // At five clears the first press gives no hint; the second press, still "Talk to
            // Newt", brings it.
            Assert.Equal(0, Said(NewtVoice.RockHintLines));
            Assert.Equal("Talk to Newt", World.Press());
            Assert.Equal(1, Said(NewtVoice.RockHintLines));

            BazaarAt(6);
            for (int i = 0; i < 3; i++) World.Press();
            // Still one at six clears: the hint is heard only once per run.
            Assert.Equal(1, Said(NewtVoice.RockHintLines));

            Assert.Equal(0, Said(NewtVoice.RockCarriedSolo));
            Game.EnterStage("golemplains");
            Dig(pickUp: true);
            BazaarAt(8);
            // After carrying a dug stone to the next Bazaar, the solo carried-stone greeting comes
            // on arrival, before any press.
            Assert.Equal(1, Said(NewtVoice.RockCarriedSolo));
        }

        [Fact] public void RockHintIsHeldBackByTheFlagOrAnyoneHoldingTheStoneOrAFlowerAndComesBackNextRun() => World.Isolated(typeof(ModsTests), nameof(RockHintHeldBack));

        public static void RockHintHeldBack()
        {
            World.Start(withMods: true);
            Listen();
            // Each run the Heretic meets Newt, something may hold the hint back, and at five clears he talks twice.
            var runs = new (System.Action holdBack, int hints)[]
            {
                (() => { }, 1),
                (() => Dig(pickUp: false), 1),
                (() => Inv(1).GiveItemPermanent(EnemiesReturnsPlugin.TradableRock), 1),
                (() => Inv(1).GiveItemPermanent(EnemiesReturnsPlugin.LunarFlower), 1),
                (() => Inv(1).GiveItemPermanent(EnemiesReturnsPlugin.VoidFlower), 1),
                (() => { }, 2),
            };
            foreach (var (holdBack, hints) in runs)
            {
                // The Heretic is player 0 and the Commando is player 1, so each holdBack acts on
                // the teammate or on the stage, never on the Heretic.
                Game.StartRun("HereticBody", "CommandoBody");
                BazaarAt(0);
                World.Press(); World.Press();
                Game.EnterStage("golemplains");
                // Run on golemplains, between the first visit and the five-clear one, so whatever
                // it changes is in place when the hint would be spoken.
                holdBack();
                BazaarAt(5);
                for (int i = 0; i < 3; i++) World.Press();
                Assert.Equal(hints, Said(NewtVoice.RockHintLines));
            }
            // The teammate's stone got the greeting for the party.
            Assert.Equal(1, Said(NewtVoice.RockCarried));
            Assert.Equal(0, Said(NewtVoice.RockCarriedSolo));
        }

        [Fact] public void LunarConstructorUsesAndAccidentsGetTheirLines() => World.Isolated(typeof(ModsTests), nameof(Constructor));

        public static void Constructor()
        {
            World.Start(withMods: true);
            Listen();
            Game.StartRun("CommandoBody");
            BazaarAt(0);
            // Twenty lunar coins cover every use below. The seeded Random makes the rolls repeat
            // from run to run.
            Game.players[0].playerCharacterMasterController.networkUser.lunarCoins = 20;
            UnityEngine.Random.InitState(3);
            var constructor = Object.FindObjectOfType<ConstructorManager>();
            void Use(float chance, Accident accident = Accident.Random)
            {
                // Each use forces the accident chance and kind before interacting, so the test
                // picks which accident, if any, follows.
                constructor.accidentChance = chance;
                constructor.accident = accident;
                World.Interactor().AttemptInteraction(constructor.gameObject);
            }

            Use(0f);
            // The use line comes late: nothing is heard at once, one line after 1.5 seconds.
            Assert.Equal(0, Said(NewtVoice.ConstructorUse));
            Game.Pass(1.5f);
            Assert.Equal(1, Said(NewtVoice.ConstructorUse));
            Use(0f);
            Game.Pass(1.5f);
            // A second plain use adds nothing: the use line is still at one.
            Assert.Equal(1, Said(NewtVoice.ConstructorUse));

            // An accident on a speaking use takes the use line's place.
            Use(1f, Accident.Lunar);
            Game.Pass(1.5f);
            Assert.Equal(1, Said(NewtVoice.ConstructorLunar));
            // The count of use lines stays at one because the accident line took its place.
            Assert.Equal(1, Said(NewtVoice.ConstructorUse));
            // The void speaks even on a silent use.
            Use(1f, Accident.Void);
            Game.Pass(1.5f);
            Assert.Equal(1, Said(NewtVoice.ConstructorVoid));
            Use(1f, Accident.Temporary);
            Game.Pass(1.5f);
            Assert.Equal(1, Said(NewtVoice.ConstructorTemp));
            Use(1f, Accident.HexTier);
            Game.Pass(1.5f);
            // The first hex-tier accident is silent and the second speaks; the Nothing accident
            // below follows the same pattern.
            Assert.Equal(0, Said(NewtVoice.ConstructorHex));
            Use(1f, Accident.HexTier);
            Game.Pass(1.5f);
            Assert.Equal(1, Said(NewtVoice.ConstructorHex));
            Use(1f, Accident.Nothing);
            Game.Pass(1.5f);
            Assert.Equal(0, Said(NewtVoice.ConstructorNone));
            Use(1f, Accident.Nothing);
            Game.Pass(1.5f);
            Assert.Equal(1, Said(NewtVoice.ConstructorNone));
            // Over the whole sequence the plain use line was heard only once.
            Assert.Equal(1, Said(NewtVoice.ConstructorUse));
        }

        [Fact] public void ChefInTheBazaarGetsTheChefGreeting() => World.Isolated(typeof(ModsTests), nameof(Chef));

        public static void Chef()
        {
            World.Start(withMods: true);
            Listen();
            Game.StartRun("CommandoBody");
            BazaarAt(0);
            Assert.Equal(1, Said(NewtVoice.Chef));
            // The chef greeting takes the place of the plain greeting instead of adding to it.
            Assert.Equal(0, Said(NewtVoice.Greet));
        }

        [Fact] public void HeavenTransmitterTranslatesNewtInMint() => World.Isolated(typeof(ModsTests), nameof(Transmitter));

        public static void Transmitter()
        {
            World.Start(withMods: true);
            Listen();
            Game.StartRun("CommandoBody");
            Inv().GiveItemPermanent(DegenerateItems.DegenerateItemsPlugin.HeavenTransmitter);
            BazaarAt(0);
            // Read from the raw chat log, not from heard, because the colour and italic tags
            // checked next are stripped by World.Plain.
            string line = Chat.readOnlyLog.Single(l => l.Contains("Newt:"));
            Assert.Contains("<color=#8CFFC1><i>«", line);
            // The translated greeting still counts as the chef line through its English text.
            Assert.Equal(1, Said(NewtVoice.Chef));
            Assert.EndsWith("[Heaven Transmitter]", World.Plain(line));
        }

        [Fact] public void RoboMandosThrowingSkinChangeLeavesTheRevivalRunning() => World.Isolated(typeof(ModsTests), nameof(RoboMando));

        public static void RoboMando()
        {
            World.Start(withMods: true);
            Listen();
            Game.StartRun("CommandoBody");
            Inv().GiveItemPermanent(ItemCatalog.FindItemIndex("ExtraLife"));
            Game.EnterStage("golemplains");
            Game.Pass(0.5f);
            // Dying on a normal stage with Dio's Best Friend held; three seconds are given for the
            // revival to finish.
            Game.Player().healthComponent.Suicide();
            Game.Pass(3f);
            Assert.True(Game.Player());
            Assert.Equal(0, Inv().GetItemCountPermanent(ItemCatalog.FindItemIndex("ExtraLife")));
            // The revival spent the item in the usual way: one consumed, none left.
            Assert.Equal(1, Inv().GetItemCountPermanent(ItemCatalog.FindItemIndex("ExtraLifeConsumed")));
        }

        [Fact]
        public void WithoutTheModsNoneOfTheirPathsRun()
        {
            World.Start();
            World.Defaults();
            Listen();
            World.Bazaar("CommandoBody");
            // TypeByName finding nothing shows the Enemies Returns types aren't loaded in this
            // process.
            Assert.Null(AccessTools.TypeByName("EnemiesReturns.Behaviors.Judgement.Newt.NewtTrader"));
            Assert.NotNull(Game.Newt.GetComponent<PearlTrader>());
            Assert.DoesNotContain(Game.Newt.GetComponents<MonoBehaviour>(), c => c.GetType().Name == "NewtTrader");
            Assert.Equal(1, Said(NewtVoice.Greet));
            // Neither the stone nor the chef greeting appears when the mods are absent.
            Assert.Equal(0, Said(NewtVoice.RockCarriedSolo) + Said(NewtVoice.Chef));
        }
    }
}
