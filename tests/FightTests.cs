// Issue 8: fights around Newt. He can't be killed, a lens holder's hit may be turned back on them (the void
// reflection), and the Tricorn backfires when fired at him in the Bazaar.
using System.Linq;
using EntityStates.NewtMonster;
using RoR2;
using UnityEngine;
using Xunit;

namespace NewtsBargain.Tests
{
    public class FightTests
    {
        static void Bazaar(params string[] survivors)
        {
            World.Start();
            World.Defaults();
            World.Bazaar(survivors);
        }

        static void Shoot(CharacterBody from, float damage = 1f, float proc = 1f)
            => Game.Newt.healthComponent.TakeDamage(new DamageInfo { attacker = from.gameObject, damage = damage, procCoefficient = proc });

        // Shoots Newt (1 damage a hit) until a hit is turned back and the shooter dies; returns the hits that hurt him.
        static int ShootUntilReflected(CharacterBody from)
        {
            for (int i = 0; i < 400; i++)
            {
                Shoot(from);
                if (!from) return i;
            }
            throw new Xunit.Sdk.XunitException("no hit was reflected in 400");
        }

        // How many chat lines carry one of these lines, in his tongue or in English (where he writes "the Void").
        static int Said(Line[] lines) => World.ChatText().Count(c => lines.Any(l =>
            c.Contains(l.English, System.StringComparison.OrdinalIgnoreCase) || c.Contains(l.Tongue)));

        static bool Kicking() => EntityStateMachine.FindByCustomName(Game.Newt.gameObject, "Body").state is KickFromShop;

        static string Name(int player) => Game.players[player].playerCharacterMasterController.networkUser.userName;

        static Line[] VoidLost => NewtVoice.VoidLost.Concat(NewtVoice.VoidLostSolo).ToArray();

        [Fact]
        public void NewtCannotBeKilledWhileAPlayerDies()
        {
            Bazaar("CommandoBody");
            var newt = Game.Newt.healthComponent;
            newt.TakeDamage(new DamageInfo { damage = 1e6f });
            Assert.Equal(1f, newt.health);
            newt.Suicide();
            newt.TrueKill();
            newt.Die();
            Assert.True(newt && newt.alive);

            var player = Game.Player(0);
            player.healthComponent.TakeDamage(new DamageInfo { damage = 1e6f });
            Assert.False(player);
            // Not turned back by Newt: the game's own death quote.
            Assert.Contains(World.ChatText(), c => c == Name(0) + " died." || c == Name(0) + " has fallen.");
        }

        [Fact]
        public void LensHolderIsVoidKilledWithNewtsQuoteAndKickedOut()
        {
            Bazaar("CommandoBody", "HuntressBody");
            var player = Game.Player(0);
            player.inventory.GiveItemPermanent(DLC1Content.Items.CritGlassesVoid, 10);
            // Seeded so that the game's own lens roll comes up on a hit before the turned one.
            UnityEngine.Random.InitState(1);
            int hurt = ShootUntilReflected(player);

            // No damage from the turned hit, and (a boss during his hits) no game's lens instakill on the others.
            var newt = Game.Newt.healthComponent;
            Assert.Equal(newt.fullHealth - hurt, newt.health);
            Assert.Contains(Name(0) + " was lost to the void at the hands of the Shopkeeper.", World.ChatText());
            Assert.DoesNotContain(World.ChatText(), c => c == Name(0) + " died." || c == Name(0) + " has fallen.");
            Assert.True(Kicking());
            Game.Pass(1.5f);
            Assert.Equal(1, Said(VoidLost));
            Assert.Equal(0, Said(NewtVoice.Kick));

            // Another lens holder turned back while he kicks: the next Bazaar's kickout still has its line.
            Game.Player(1).inventory.GiveItemPermanent(DLC1Content.Items.CritGlassesVoid, 10);
            ShootUntilReflected(Game.Player(1));
            Game.Pass(6f);
            Game.EnterStage("bazaar");
            Game.Pass(3f);
            EntityStateMachine.FindByCustomName(Game.Newt.gameObject, "Body").SetNextState(new KickFromShop());
            Game.Pass(1f);
            Assert.Equal(1, Said(NewtVoice.Kick));
        }

        // With Brother's Promise (Enemies Returns): no quote, the player is back a moment later (once, with Dio's Best
        // Friend too), and Newt keeps the promise once they are; holding neither, the player stays dead.
        [Fact]
        public void BrothersPromiseSparesTheQuoteAndKicksAfterRevival() => World.Isolated(typeof(FightTests), nameof(PromiseScenario));

        public static void PromiseScenario()
        {
            World.Start(withMods: true);
            var promise = ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex("LunarFlower"));
            var dio = ItemCatalog.FindItemIndex("ExtraLife");
            UnityEngine.Random.InitState(8);
            foreach (int held in new[] { 2, 1, 0 })
            {
                Game.StartRun("CommandoBody");
                Game.EnterStage("bazaar");
                Game.Pass(3f);
                var inv = Game.players[0].inventory;
                inv.GiveItemPermanent(DLC1Content.Items.CritGlassesVoid, 10);
                if (held > 0) inv.GiveItemPermanent(promise, 1);
                if (held > 1) inv.GiveItemPermanent(dio, 1);
                ShootUntilReflected(Game.Player(0));
                int deathQuotes = World.ChatText().Count(c => c == Name(0) + " died." || c == Name(0) + " has fallen.");
                int voidQuotes = World.ChatText().Count(c => c.Contains("lost to the void"));

                Game.Pass(1.5f);
                Assert.False((bool)Game.Player(0));
                Assert.Equal(held == 0, Kicking());
                Game.Pass(1.5f);
                Assert.True(Kicking());
                Assert.Equal(held > 0, (bool)Game.Player(0));
                // One of the two spent.
                Assert.Equal(System.Math.Max(0, held - 1), inv.GetItemCountPermanent(promise) + inv.GetItemCountPermanent(dio));
                Game.Pass(1.5f);
                Assert.Equal(held > 0 ? 1 : 0, Said(NewtVoice.PromiseKept));
                Assert.Equal(held > 0 ? 0 : 1, Said(VoidLost));
                Assert.Equal((held > 0 ? 1 : 0, held > 0 ? 0 : 1), (deathQuotes, voidQuotes));
                Assert.Equal(0, Said(NewtVoice.Kick));
            }
        }

        [Fact]
        public void LensMissesWarnAtMostEvery12Seconds()
        {
            Bazaar("CommandoBody");
            var player = Game.Player(0);
            player.inventory.GiveItemPermanent(DLC1Content.Items.CritGlassesVoid, 1);
            for (int i = 0; i < 5; i++) { Shoot(player, proc: 0.01f); Game.Pass(1f); }
            Assert.Equal(1, Said(NewtVoice.LensWarning));
            Game.Pass(8f);
            Shoot(player, proc: 0.01f);
            Game.Pass(1.5f);
            Assert.Equal(2, Said(NewtVoice.LensWarning));
            // A lens holder is warned, never tickled.
            Assert.Equal(0, Said(NewtVoice.Tickle));
        }

        [Fact]
        public void LenslessShotsTickleOncePer12SecondsPerAttackerAndNotAfterAKickout()
        {
            Bazaar("MageBody", "CommandoBody");
            var p1 = Game.Player(0);
            var p2 = Game.Player(1);
            Shoot(p1);
            Game.Pass(6f);
            Shoot(p1);
            Shoot(p2);
            Game.Pass(1f);
            Assert.Equal(2, Said(NewtVoice.Tickle));
            Game.Pass(6f);
            Shoot(p1);
            Game.Pass(1f);
            Assert.Equal(3, Said(NewtVoice.Tickle));

            // Both windows over; the Tricorn's backfire kicks them out, and shots no longer tickle him.
            Game.Pass(12f);
            p2.inventory.SetEquipmentIndex(DLC1Content.Equipment.BossHunter.equipmentIndex);
            Game.Pass(0.1f);
            Assert.True(p2.equipmentSlot.ExecuteIfReady());
            Shoot(p1);
            Shoot(p2);
            Game.Pass(1f);
            Assert.Equal(3, Said(NewtVoice.Tickle));
            Assert.Equal(0, Said(NewtVoice.LensWarning));
        }

        [Fact]
        public void TricornAimedAtNewtInTheBazaarBackfires()
        {
            Bazaar("CommandoBody");
            var player = Game.Player(0);
            var newt = Game.Newt;
            player.inventory.SetEquipmentIndex(DLC1Content.Equipment.BossHunter.equipmentIndex);
            player.inputBank.aimDirection = (newt.corePosition - player.inputBank.aimOrigin).normalized;
            Game.Pass(0.1f);

            var slot = player.equipmentSlot;
            Assert.Same(newt.mainHurtBox, slot.targetHurtBox);
            Assert.True(slot.indicator.active);
            Assert.Equal("finger2.3.r_end", slot.indicator.targetTransform.name);
            Assert.Equal("BossHunterIndicator", slot.indicator.visualizerPrefab.name);

            int fx = EffectManager.spawned.Count;
            Assert.True(slot.ExecuteIfReady());
            var spawned = EffectManager.spawned.Skip(fx).ToList();
            Assert.Contains(spawned, e => e.Key.name == "BossHunterKillEffect" && e.Value == player.corePosition);
            var model = player.modelLocator.modelTransform;
            Assert.Contains(spawned, e => e.Key.name == "BossHunterHatEffect" && e.Value == model.Find("DisplayTricorn").position);
            Assert.Contains(spawned, e => e.Key.name == "BossHunterGunEffect" && e.Value == model.Find("DisplayBossHunterGun").position);
            Assert.Equal(DLC1Content.Equipment.BossHunterConsumed.equipmentIndex, player.inventory.currentEquipmentIndex);
            Assert.Equal(1f, player.healthComponent.health);
            Assert.Equal(0f, player.healthComponent.shield);
            Assert.True(newt && newt.healthComponent.alive);
            Assert.True(Kicking());
            Game.Pass(1f);
            Assert.Equal(1, Said(NewtVoice.TricornLaugh));
            Assert.Equal(0, Said(NewtVoice.Kick));
        }

        [Fact]
        public void TricornWorksAsTheGamesOwnOutsideTheBazaarOrAimedAway()
        {
            // In the Bazaar, aimed 30 degrees away from Newt at a boss.
            Bazaar("CommandoBody");
            var player = Game.Player(0);
            AssertKillsBoss(player, Game.SpawnBoss("LoaderBody", new Vector3(20f * Mathf.Sin(30f * Mathf.Deg2Rad), 0f, 20f * Mathf.Cos(30f * Mathf.Deg2Rad))));

            // Outside the Bazaar, Newt in the aim before the boss.
            Game.EnterStage("golemplains");
            Game.SpawnNewt();
            AssertKillsBoss(Game.Player(0), Game.SpawnBoss("LoaderBody", new Vector3(0f, 0f, 40f)));
            Assert.False(Kicking());
        }

        static void AssertKillsBoss(CharacterBody player, CharacterBody boss)
        {
            player.inventory.SetEquipmentIndex(DLC1Content.Equipment.BossHunter.equipmentIndex);
            player.inputBank.aimDirection = (boss.mainHurtBox.transform.position - player.inputBank.aimOrigin).normalized;
            Game.Pass(0.1f);
            Assert.Same(boss.mainHurtBox, player.equipmentSlot.targetHurtBox);
            Assert.True(player.equipmentSlot.ExecuteIfReady());
            Assert.False(boss);
            Assert.Equal(DLC1Content.Equipment.BossHunterConsumed.equipmentIndex, player.inventory.currentEquipmentIndex);
            Assert.Equal(player.healthComponent.fullHealth, player.healthComponent.health);
        }
    }
}
