// Talking to Newt (issue 4) and the own-code mends it rests on (issue 3): driven from the start by the
// game's own steps, a player pressing interact on Newt in the Bazaar.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RoR2;
using TMPro;
using UnityEngine;
using Xunit;

namespace NewtsBargain.Tests
{
    public class TalkTests
    {
        // A new run in the Bazaar with fresh local users; each flag says whether that user has the Artificer.
        static void NewRun(string[] survivors, params bool[] artificer)
        {
            World.Start();
            World.Defaults();
            LocalUserManager.ClearUsers();
            var mage = UnlockableCatalog.GetUnlockableDef("Characters.Mage");
            for (int i = 0; i < survivors.Length; i++)
            {
                var profile = new UserProfile { name = "Player" + (i + 1) };
                if (i < artificer.Length && artificer[i]) profile.GrantUnlockable(mage);
                LocalUserManager.AddUser(profile);
            }
            World.Bazaar(survivors);
        }

        // The next stage is the Bazaar again: one more clear, a new visit.
        static void NextVisit() { Game.EnterStage("bazaar"); Game.Pass(3f); }

        // Presses interact on Newt; gives the prompt shown before the press and what Newt said (null: nothing).
        static string Press(int player, out string prompt)
        {
            string said = null;
            Action added = () => said = World.Plain(Chat.readOnlyLog[Chat.readOnlyLog.Count - 1]);
            Chat.onChatChanged += added;
            try { prompt = World.Press(player); }
            finally { Chat.onChatChanged -= added; }
            return said;
        }

        // A press on the "Talk to Newt" prompt: what Newt said.
        static string Talk(int player)
        {
            string said = Press(player, out string prompt);
            Assert.Equal("Talk to Newt", prompt);
            Assert.NotNull(said);
            return said;
        }

        // Nothing left to say and no deal: no prompt, the press is refused, nothing is said.
        static void Done(int player)
        {
            var interactor = World.Interactor(player);
            Assert.Equal(Interactability.Disabled, Game.Newt.GetComponent<IInteractable>().GetInteractability(interactor));
            Assert.Null(Press(player, out string prompt));
            Assert.Null(prompt);
        }

        // Whether the chat line shows this line, in his tongue or translated (void words are recoloured as "Void").
        static bool Is(string said, Line line)
        {
            string Shown(string s) => Regex.Replace(s, @"\b(?:[Tt]he )?[Vv]oid\b", m => m.Length > 4 ? "The Void" : "Void");
            return said != null && (said.Contains(Shown(line.Tongue)) || said.Contains(Shown(line.English)));
        }

        static bool IsAny(string said, IEnumerable<Line> lines) => lines.Any(l => Is(said, l));
        static Line Own(string body) => NewtVoice.CharacterLines[body];
        static Line Stage(string body, int i) => NewtVoice.CharacterStage[body][i];
        static IEnumerable<Line> Lore => NewtVoice.Lore.Select(l => l.line);

        [Fact]
        public void TalkingToNewtOverAFewVisits()
        {
            const int seed = 1;
            NewRun(new[] { "CommandoBody", "HuntressBody" });
            // The Huntress carries a Pearl and a lunar item: a deal is open for her.
            Game.Player(1).inventory.GiveItemPermanent(RoR2Content.Items.Pearl);
            Game.Player(1).inventory.GiveItemPermanent(ItemCatalog.FindItemIndex("LunarDagger"));

            // First visit: each survivor's own greeting, the trade explanation, the stage line.
            Assert.True(Is(Talk(0), Own("CommandoBody")));
            Assert.True(IsAny(Talk(0), NewtVoice.TradeIntro));
            Assert.True(Is(Talk(0), Stage("CommandoBody", 0)));
            Done(0);
            Assert.True(Is(Talk(1), Own("HuntressBody")));
            Assert.True(IsAny(Talk(1), NewtVoice.TradeIntro));
            Assert.True(Is(Talk(1), Stage("HuntressBody", 0)));
            Assert.Equal("Barter", World.Interactor(1).GetContextString(Game.Newt.gameObject));

            // One clear later: the stage line, then a lore line (rolled with this seed), then nothing more.
            NextVisit();
            UnityEngine.Random.InitState(seed);
            Assert.True(Is(Talk(0), Stage("CommandoBody", 0)));
            Assert.True(IsAny(Talk(0), Lore));
            Done(0);

            // Two clears after the explanation it comes back once, ahead of the stage line.
            NextVisit();
            Assert.True(IsAny(Talk(0), NewtVoice.TradeIntro));
            Assert.True(Is(Talk(0), Stage("CommandoBody", 1)));
            Assert.True(IsAny(Talk(1), NewtVoice.TradeIntro));
            Assert.True(Is(Talk(1), Stage("HuntressBody", 1)));
            Assert.Equal("Barter", World.Interactor(1).GetContextString(Game.Newt.gameObject));

            NextVisit();
            Assert.True(Is(Talk(0), Stage("CommandoBody", 2)));

            // The Huntress leaves before her line arrives: it goes to nobody else.
            int lines = Chat.readOnlyLog.Count;
            World.Interactor(1).AttemptInteraction(Game.Newt.gameObject);
            UnityEngine.Object.Destroy(Game.players[1].playerCharacterMasterController.networkUser.gameObject);
            Game.Pass(1.5f);
            Assert.Equal(lines, Chat.readOnlyLog.Count);
        }

        [Fact]
        public void NewtsVoiceHisTalkAnimationAndTheExplanationThatStays()
        {
            NewRun(new[] { "CommandoBody" });
            var newt = Game.Newt;
            var animator = newt.modelLocator.modelTransform.GetComponent<Animator>();
            int bodyLayer = animator.GetLayerIndex("Body");
            int sounds = Util.playedSounds.Count;

            World.Interactor().AttemptInteraction(newt.gameObject);
            var state = animator.GetCurrentAnimatorStateInfo(bodyLayer);
            Assert.True(state.IsName("Spawn"));
            Assert.Equal(0.25f, state.normalizedTime);
            Game.Pass(1.5f);
            string greeting = World.ChatText().Last();
            Assert.True(Is(greeting, Own("CommandoBody")));
            Assert.Contains(Util.playedSounds.Skip(sounds), s => s.Key == "Play_newtShopkeep_VO" && s.Value == newt.gameObject);

            string explanation = Talk(0);
            Game.Pass(12f);
            var shown = UnityEngine.Object.FindObjectOfType<RoR2.UI.ChatBox>().GetComponentInChildren<TextMeshProUGUI>().text;
            Assert.DoesNotContain(greeting, World.ChatText());
            Assert.DoesNotContain(greeting, World.Plain(shown));
            Assert.Contains(explanation, World.ChatText());
        }

        [Fact]
        public void TheArtificersGreetingByUnlocksAndPartySize()
        {
            NewRun(new[] { "MageBody" });
            Assert.True(Is(Talk(0), NewtVoice.ArtificerStillFrozen));
            NewRun(new[] { "MageBody" }, true);
            Assert.True(Is(Talk(0), NewtVoice.ArtificerAlone));
            NewRun(new[] { "MageBody", "CommandoBody" }, true, true);
            Assert.True(Is(Talk(0), NewtVoice.ArtificerWithCompany));
            // Every player must have her: one without keeps her frozen.
            NewRun(new[] { "MageBody", "CommandoBody" }, true, false);
            Assert.True(Is(Talk(0), NewtVoice.ArtificerStillFrozen));
        }

        [Fact]
        public void TheStageLineFollowsTheClearsIntoTheLoop()
        {
            NewRun(new[] { "HuntressBody" });
            Talk(0);
            Talk(0);
            // Clears 1 to 3 go by without a word; at clear 4 the reminder still comes first.
            for (int clear = 1; clear <= 4; clear++) NextVisit();
            Assert.True(IsAny(Talk(0), NewtVoice.TradeIntro));
            Assert.True(Is(Talk(0), Stage("HuntressBody", 3)));
            NextVisit();
            Assert.True(IsAny(Talk(0), NewtVoice.CharacterLoop["HuntressBody"][3]));
            NextVisit();
            Assert.True(IsAny(Talk(0), NewtVoice.CharacterLoop["HuntressBody"][0]));
        }

        // The lore lines Newt says over the visits of one run, until he has said as many as expected.
        static List<Line> LoreOfARun(string[] expansions, bool artificer, int expected)
        {
            var enabled = Game.expansions.ToList();
            Game.expansions.Clear();
            Game.expansions.UnionWith(expansions);
            try
            {
                NewRun(new[] { "CommandoBody" }, artificer);
                Talk(0);
                Talk(0);
                UnityEngine.Random.InitState(5);
                var said = new List<Line>();
                for (int visit = 0; visit < 40 && said.Count < expected; visit++)
                {
                    Game.EnterStage("bazaar");
                    for (int press = 0; press < 4 && World.Interactor().GetContextString(Game.Newt.gameObject) != null; press++)
                    {
                        string line = Press(0, out _);
                        said.AddRange(Lore.Where(l => Is(line, l)));
                    }
                }
                return said;
            }
            finally
            {
                Game.expansions.Clear();
                Game.expansions.UnionWith(enabled);
            }
        }

        static void SaidEachOnce(IEnumerable<LoreLine> expected, List<Line> said)
            => Assert.Equal(expected.Select(l => l.line.English).OrderBy(e => e), said.Select(l => l.English).OrderBy(e => e));

        [Fact]
        public void LoreByExpansionAndArtificerEachOnceARun()
        {
            // No expansion enabled and nobody has the Artificer: only the plain lines, each once.
            var plain = NewtVoice.Lore.Where(l => l.dlc == null && !l.needsArtificerFree).ToList();
            SaidEachOnce(plain, LoreOfARun(new string[0], false, plain.Count));

            // With DLC2 and the Artificer for everyone: her line and DLC2's join them, and no other expansion's.
            var more = NewtVoice.Lore.Where(l => l.dlc == null || l.dlc == "DLC2").ToList();
            SaidEachOnce(more, LoreOfARun(new[] { "DLC2" }, true, more.Count));
        }
    }
}
