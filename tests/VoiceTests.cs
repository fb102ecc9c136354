// Issue 7: Newt's voice and his remarks, driven through the game's own steps in the Bazaar.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates.NewtMonster;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace NewtsBargain.Tests
{
    /// <summary>
    /// These tests read Newt's lines back from the chat log. They rely on each World.Bazaar or
    /// Arrive leaving a fresh log, so that his greeting is the first line of his that Said returns.
    /// </summary>
    public class VoiceTests
    {
        /// <summary>
        /// The sound event that must play on Newt's own object for each of his lines.
        /// </summary>
        const string Voice = "Play_newtShopkeep_VO";

        // His lines in the chat as sent (rich text), and the last one as a player reads it.
        static List<string> Said() => Chat.readOnlyLog.Where(l => l.Contains(">Newt:")).ToList();
        static string Last() => World.Plain(Said().Last());

        // Whether the shown line is one of the set's, in his tongue or in English (void words are recased).
        static bool From(Line[] set, string shown) => set.Any(l =>
            shown.IndexOf(l.English, StringComparison.OrdinalIgnoreCase) >= 0
            || shown.IndexOf(l.Tongue.Replace("{v}", "").Replace("{/v}", ""), StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// Resolves an item by its internal name through the catalog.
        /// </summary>
        static ItemDef Item(string name) => ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(name));

        // A new run; the first player is given the items, `cleared` stages pass, then the Bazaar and Newt's greeting.
        static void Arrive(string[] survivors, int cleared = 0, params ItemDef[] items)
        {
            // Calls World.Start every time, so a test can call Arrive repeatedly and get a
            // separate run each time.
            World.Start();
            Game.StartRun(survivors);
            foreach (var i in items) Game.players[0].inventory.GiveItemPermanent(i);
            // Each cleared stage is golemplains, entered before the Bazaar.
            for (int k = 0; k < cleared; k++) Game.EnterStage("golemplains");
            Game.EnterStage("bazaar");
            // Three seconds give the greeting time to go out before the caller reads the chat.
            Game.Pass(3f);
        }

        /// <summary>
        /// A bare SceneExitController on a new object with the given name. The farewell test shows
        /// that the object name, the destination and useRunNextStageScene all choose the line. A
        /// null dest leaves destinationScene null.
        /// </summary>
        static SceneExitController Exit(string name, string dest, bool useNext = false)
        {
            var exit = new GameObject(name).AddComponent<SceneExitController>();
            exit.destinationScene = dest == null ? null : SceneCatalog.FindSceneDef(dest);
            exit.useRunNextStageScene = useNext;
            return exit;
        }

        /// <summary>
        /// Matches the exact object name; First throws when no such shop is on the stage.
        /// </summary>
        static PurchaseInteraction Shop(string name) => UnityEngine.Object.FindObjectsOfType<PurchaseInteraction>().First(p => p.name == name);

        /// <summary>
        /// One second after the interaction gives any purchase remark time to reach the chat.
        /// </summary>
        static void Use(UnityEngine.Component thing) { World.Interactor().AttemptInteraction(thing.gameObject); Game.Pass(1f); }

        [Fact]
        public void HisLinesGoOutOnlyInTheBazaarWithHisVoiceAndNeverTwiceInARow()
        {
            // Seeds UnityEngine.Random so that the line choices repeat from one test run to the
            // next.
            UnityEngine.Random.InitState(7);
            // Sounds from earlier tests are counted here and skipped below.
            int voices = Util.playedSounds.Count(s => s.Key == Voice);
            World.Bazaar("CommandoBody");
            Assert.Single(Said());
            Assert.True(From(NewtVoice.Greet, Last()), Last());

            // Ten exits start at once: ten plain farewells, none the same as the one before.
            for (int i = 0; i < 10; i++) Exit("Portal", "golemplains").Begin();
            var lines = Said();
            Assert.Equal(11, lines.Count);
            // Starting at 1 compares every farewell with the line before it, and the first
            // farewell with the greeting.
            for (int i = 1; i < lines.Count; i++)
            {
                Assert.True(From(NewtVoice.Farewell, World.Plain(lines[i])));
                Assert.NotEqual(lines[i - 1], lines[i]);
            }
            // The client hears his voice, on him, for every line.
            Assert.Equal(11, Util.playedSounds.Skip(voices).Count(s => s.Key == Voice && s.Value == Game.Newt.gameObject));

            // Outside the Bazaar he says nothing, and a greeting still pending when the visitors leave is dropped.
            Game.StartRun("CommandoBody");
            Game.EnterStage("bazaar");
            // Leaving the Bazaar with no time passed means the greeting is still pending when the
            // stage changes.
            Game.EnterStage("golemplains");
            Game.Pass(3f);
            Exit("Portal", "goldshores").Begin();
            Assert.Empty(Said());
        }

        [Fact]
        public void WhoTranslatesDecidesWhatEveryoneReads()
        {
            // The four Heresy items, held by a Commando, must credit Heretic, just as the Heretic
            // survivor does.
            var heresies = new[] { "LunarPrimaryReplacement", "LunarSecondaryReplacement", "LunarUtilityReplacement", "LunarSpecialReplacement" }.Select(Item).ToArray();
            var lens = DLC1Content.Items.CritGlassesVoid;
            // Each party lists its survivors, the items given to the first player, the expected
            // colour of the translated line and the credit at its end. With Artificer and Acrid
            // present, the lens holder goes uncredited, and Artificer is named before Acrid even
            // though Acrid is listed first. The lenses alone give their own colour.
            var parties = new (string[] survivors, ItemDef[] items, string color, string credit)[]
            {
                (new[] { "HereticBody" }, new ItemDef[0], "#AFC8FF", "Heretic"),
                (new[] { "CommandoBody" }, heresies, "#AFC8FF", "Heretic"),
                (new[] { "CommandoBody", "CrocoBody", "MageBody" }, new[] { lens }, "#AFC8FF", "Artificer, Acrid"),
                (new[] { "FalseSonBody" }, new ItemDef[0], "#AFC8FF", "False Son"),
                (new[] { "CommandoBody" }, new[] { lens }, "#C9A6FF", "Lost Seer's Lenses"),
            };
            foreach (var p in parties)
            {
                Arrive(p.survivors, 0, p.items);
                // Single: each Arrive leaves exactly one line of his, the greeting.
                string line = Said().Single();
                Assert.Contains("<color=" + p.color + "><i>«", line);
                Assert.EndsWith("<color=#9A9AA3>[" + p.credit + "]</color></size></size>", line);
            }

            // Nobody to translate: his own tongue, spaced and wavered, with no credit.
            World.Bazaar("CommandoBody");
            string tongue = Said().Single();
            Assert.Contains("<cspace=0.08em>", tongue);
            Assert.Contains("<voffset=0.06em>", tongue);
            Assert.DoesNotContain("«", tongue);
            // Checked on the plain text, where a "[" could only come from a credit.
            Assert.DoesNotContain("[", World.Plain(tongue));
        }

        [Fact]
        public void VoidWordsArePurpleAndLinkedAndPearlsYellow()
        {
            // Seed 3 and at most twelve arrivals. The loop stops at the first line that mentions
            // Pearls, and the test fails if no line does.
            UnityEngine.Random.InitState(3);
            bool pearls = false;
            for (int i = 0; i < 12 && !pearls; i++)
            {
                // Holding a void item makes him give the purify hint, so every line here carries
                // void words.
                Arrive(new[] { "CommandoBody" }, 0, Item("BleedOnHitVoid"));
                string line = Said().Single();
                Assert.Contains("<color=#ED7FCD><link=\"newtvoid\">", line);
                // A fixed word of his tongue must survive into the plain text.
                Assert.Contains("llkaë", World.Plain(line));
                // When Pearls appears, it must sit inside its own yellow colour tag.
                if (line.Contains("Pearls")) { Assert.Contains("<color=#FFEB04>Pearls</color>", line); pearls = true; }
            }
            Assert.True(pearls);
        }

        [Fact]
        public void SettingsTranslateQuietAndSilenceHim()
        {
            try
            {
                // Always translate gives the translated colour and no credit, even though nobody
                // in the party translates.
                World.Set("Always translate Newt", true);
                World.Bazaar("CommandoBody");
                Assert.Contains("<color=#AFC8FF><i>«", Said().Single());
                Assert.DoesNotContain("[", World.Plain(Said().Single()));
                // The settings are reset here so that only the next one is changed.
                World.Defaults();

                // No comments: the greeting is dropped, the purify hint still speaks.
                World.Set("Newt comments on the Bazaar", false);
                World.Bazaar("CommandoBody");
                Assert.Empty(Said());
                Arrive(new[] { "CommandoBody" }, 0, Item("BleedOnHitVoid"));
                Assert.True(From(NewtVoice.PurifyHintSolo, Last()));

                // Comments are still off here, and with speech off as well, even the purify hint
                // goes unsaid.
                World.Set("Newt speaks", false);
                Arrive(new[] { "CommandoBody" }, 0, Item("BleedOnHitVoid"));
                Assert.Empty(Said());
            }
            finally { World.Defaults(); }
        }

        [Fact]
        public void HeGreetsWithTheHintOrTheGreetingOfTheLoop()
        {
            Arrive(new[] { "CommandoBody" }, 0, Item("BleedOnHitVoid"));
            Assert.True(From(NewtVoice.PurifyHintSolo, Last()), Last());
            // Five cleared stages give the loop greeting and four give the ordinary one, so the
            // switch falls between them.
            Arrive(new[] { "CommandoBody" }, 5);
            Assert.True(From(NewtVoice.GreetLoop, Last()), Last());
            Arrive(new[] { "CommandoBody" }, 4);
            Assert.True(From(NewtVoice.Greet, Last()), Last());
        }

        [Fact]
        public void HeKicksAndSaysNoFarewellAfter()
        {
            World.Bazaar("CommandoBody");
            var body = EntityStateMachine.FindByCustomName(Game.Newt.gameObject, "Body");
            // Newt's "Body" state machine is sent into the game's kick state, and 0.6 seconds
            // later the kick line must be his second line.
            body.SetNextState(new KickFromShop());
            Game.Pass(0.6f);
            Assert.Equal(2, Said().Count);
            Assert.True(From(NewtVoice.Kick, Last()), Last());
            // No farewell after it.
            Exit("Portal", "goldshores").Begin();
            Assert.Equal(2, Said().Count);
            Game.Pass(4f);

            // The next stage in the Bazaar, farewells are back.
            Game.EnterStage("bazaar");
            Game.Pass(3f);
            // In the new Bazaar visit the goldshores exit again gets its Gilded farewell.
            Exit("Portal", "goldshores").Begin();
            Assert.True(From(NewtVoice.Gilded, Last()), Last());
        }

        [Fact]
        public void HisFarewellNamesWhereTheVisitorsGo()
        {
            // Each row gives the exit's object name, its destination, whether the run's next stage
            // is used, and the set the farewell must come from. The three rows with no destination
            // are told apart by object name alone.
            var exits = new (string name, string dest, bool useNext, Line[] set)[]
            {
                ("PortalTrial", null, false, NewtVoice.Hallowed),
                ("HallowPortal", null, false, NewtVoice.Hallowed),
                ("GongPortal", null, false, NewtVoice.Hallowed),
                ("Portal", "goldshores", false, NewtVoice.Gilded),
                ("Portal", "arena", false, NewtVoice.VoidFields),
                ("Portal", "voidstage", false, NewtVoice.VoidLocus),
                ("Portal", "lemuriantemple", false, NewtVoice.Altar),
                ("Portal", "habitat", false, NewtVoice.Colony),
                ("Portal", "habitatfall", false, NewtVoice.Dieback),
                ("Portal", "meridian", false, NewtVoice.Meridian),
                ("Portal", "moon2", false, NewtVoice.Commencement),
                ("Portal", "golemplains", false, NewtVoice.Farewell),
                // The run's next stage (an ordinary one) wins over the exit's own destination.
                ("Portal", "goldshores", true, NewtVoice.Farewell),
            };
            // All the exits begin in one visit, one farewell each, and the count after the loop
            // adds the greeting.
            World.Bazaar("CommandoBody");
            foreach (var e in exits)
            {
                Exit(e.name, e.dest, e.useNext).Begin();
                Assert.True(From(e.set, Last()), e.name + " " + e.dest + ": " + Last());
            }
            Assert.Equal(exits.Length + 1, Said().Count);

            // With False Son, the meridian exit gives its own line instead of the Meridian one.
            World.Bazaar("FalseSonBody");
            Exit("Portal", "meridian").Begin();
            Assert.True(From(NewtVoice.MeridianParadox, Last()), Last());
        }

        [Fact]
        public void FreeingTheArtificerGetsHisLine()
        {
            World.Bazaar("CommandoBody");
            // Coins so that the LockedMage purchase goes through.
            Game.players[0].playerCharacterMasterController.networkUser.AwardLunarCoins(10);
            Use(Shop("LockedMage"));
            // Time is passed on top of the second that Use already waits, before the chat is read.
            Game.Pass(1.5f);
            Assert.Equal(2, Said().Count);
            Assert.True(From(NewtVoice.Artificer, Last()), Last());
        }

        [Fact]
        public void HeRemarksOnTheFirstOfEveryThreeUsesOfEachBudAndCauldron()
        {
            World.Bazaar("CommandoBody");
            Game.players[0].playerCharacterMasterController.networkUser.AwardLunarCoins(10);
            // Buds are the LunarShopTerminal objects, and the order FindObjectsOfType returns
            // decides which one is buds[0].
            var buds = UnityEngine.Object.FindObjectsOfType<PurchaseInteraction>().Where(p => p.name == "LunarShopTerminal").ToList();
            var counts = new List<int>();
            // Three uses of the first bud, one of the second, then a fourth of the first. Remarks
            // fall on the first bud's first and fourth use and on the second bud's first, so
            // counts runs 1, 1, 1, 2, 3.
            foreach (var bud in new[] { buds[0], buds[0], buds[0], buds[1], buds[0] })
            {
                Use(bud);
                counts.Add(Said().Count - 1);
                // Last() is his latest line, so after a silent use it is still the previous bud
                // remark. The zero case covers a use before any remark.
                Assert.True(From(NewtVoice.Bud, Last()) || counts.Last() == 0);
            }
            Assert.Equal(new[] { 1, 1, 1, 2, 3 }, counts);

            var inv = Game.players[0].inventory;
            // The items each cauldron consumes. Each cauldron's first use draws a remark naming
            // its kind.
            inv.GiveItemPermanent(Item("Syringe"), 3);
            Use(Shop("LunarCauldron, WhiteToGreen"));
            Assert.True(From(NewtVoice.CauldronWhite, Last()), Last());
            inv.GiveItemPermanent(Item("Feather"), 5);
            Use(Shop("LunarCauldron, GreenToRed"));
            Assert.True(From(NewtVoice.CauldronGreen, Last()), Last());
            // Six lines: the greeting, three bud remarks and two cauldron remarks.
            Assert.Equal(6, Said().Count);
        }

        [Fact]
        public void OtherModsNewtChatIsBlockedWhileHisOwnGoesThrough()
        {
            World.Bazaar("CommandoBody");
            // Three token-like keys that mention him or his role must not appear in the chat,
            // while the plain sentence naming him must.
            foreach (string token in new[] { "ENEMIES_RETURNS_JUDGEMENT_NEWT_GREET", "MYMOD_SHOPKEEPER_HELLO", "MYMOD_newt_LINE", "Hello, Newt." })
                Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = token });
            // His own lines are unaffected, so the greeting is still his only line.
            Assert.Single(Said());
            Assert.Equal(new[] { "Hello, Newt." }, World.ChatText().Where(l => !l.StartsWith("Newt:")));
        }

        [Fact]
        public void TheLettersOfHisVoidWordsWaverInTheChatBox()
        {
            Arrive(new[] { "CommandoBody" }, 0, Item("BleedOnHitVoid"));
            // The chat box's text component must carry a VoidRipple.
            var text = Traverse<TMP_InputField>(UnityEngine.Object.FindObjectOfType<ChatBox>()).textComponent;
            Assert.NotNull(text.GetComponent<VoidRipple>());
            // Two vertex snapshots 0.02 seconds apart. Letters inside a newtvoid link must have
            // moved and all other letters must have stayed still.
            Game.Pass(0.02f);
            var before = text.DisplayedVertices;
            Game.Pass(0.02f);
            var after = text.DisplayedVertices;
            var info = text.textInfo;
            // Only the first linkCount entries are read, because TextMeshPro's linkInfo array can
            // be longer than the number of links in use.
            var linked = info.linkInfo.Take(info.linkCount).Where(l => l.GetLinkID() == "newtvoid")
                .SelectMany(l => Enumerable.Range(l.linkTextfirstCharacterIndex, l.linkTextLength)).ToHashSet();
            int moved = 0, still = 0;
            for (int i = 0; i < info.characterCount; i++)
            {
                var ch = info.characterInfo[i];
                if (!ch.isVisible) continue;
                bool inLink = linked.Contains(i);
                // Compares the first vertex of each visible character; invisible characters are
                // skipped because they are not drawn.
                bool same = before[ch.vertexIndex] == after[ch.vertexIndex];
                if (inLink) { Assert.False(same); moved++; } else { Assert.True(same); still++; }
            }
            // Both counts must be above zero, so the check really covered linked and unlinked
            // letters.
            Assert.True(moved > 0 && still > 0);
        }

        /// <summary>
        /// Reads ChatBox's non-public messagesText field through Harmony's Traverse.
        /// </summary>
        static T Traverse<T>(ChatBox box) => HarmonyLib.Traverse.Create(box).Field("messagesText").GetValue<T>();
    }
}
