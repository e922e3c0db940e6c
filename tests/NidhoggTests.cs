using System.Linq;
using UnityEngine;
using WingsOfTheForgottenGods.Abilities;
using WingsOfTheForgottenGods.Abilities.Nidhogg;
using WingsOfTheForgottenGods.Visuals;
using Xunit;

namespace WingsOfTheForgottenGods.Tests
{
    [Collection("Host")]
    public sealed class NidhoggTests
    {
        private readonly HostFixture _host;
        public NidhoggTests(HostFixture host) { _host = host; _host.Host.NewPlayer(); }

        private Player Me => _host.Host.Player;
        private Character Creature(string name) => _host.Host.Creatures.Single(creature => creature != null && creature.m_name == name);
        private static bool Bound(Character character) => character.GetSEMan().HaveStatusEffect(SE_NidhoggBound.EffectHash);
        private string IconText() => Me.GetSEMan().GetStatusEffects().Single(effect => effect is SE_NidhoggWings).GetIconText();

        [Fact]
        public void TentaclesCostHealthBindAndDrainEnemiesWithin20MetresHealTheCasterAndCoolDown()
        {
            // A plain "hold 0.1" first, so the press is a new one and the wings are built.
            _host.Run("wfg.wings equip nidhogg", "spawn Greyling 5", "spawn Troll 10", "spawn BlobTar 15", "spawn Wolf 25", "hold 0.1", "hold 0.1 SecondaryAttack");
            Assert.Equal(5f, Me.GetHealth(), 3);
            Assert.Equal("...", IconText());
            Assert.NotNull(Me.GetComponentInChildren<NidhoggWingVeinVfx>(true));

            _host.Run("hold 1.2");
            Character greyling = Creature("Greyling"), troll = Creature("Troll"), blob = Creature("BlobTar"), wolf = Creature("Wolf");
            Assert.True(Bound(greyling) && Bound(troll) && Bound(blob));
            Assert.False(Bound(wolf) || Bound(Me));
            Assert.True(troll.IsStaggering() && !wolf.IsStaggering());

            // One drain tick: 12 × 1.1 from each of the three, 35% of it back to the caster.
            _host.Run("hold 1");
            Assert.Equal(6.8f, greyling.GetHealth(), 3);
            Assert.Equal(586.8f, troll.GetHealth(), 3);
            Assert.Equal(80f, wolf.GetHealth());
            Assert.Equal(5f + 3 * 4.62f, Me.GetHealth(), 3);
            Assert.False(troll.CanMove());

            // The bind runs out by mass: the Troll (200) after 4 ticks, the BlobTar (10) after 5 (5 s at quality 1).
            _host.Run("hold 8");
            Assert.True(greyling == null);
            Assert.Equal(600f - 4 * 13.2f, troll.GetHealth(), 3);
            Assert.Equal(100f - 5 * 13.2f, blob.GetHealth(), 3);
            Assert.False(Bound(troll) || Bound(blob));
            Assert.True(troll.CanMove());

            // Still cooling down: a new press does nothing.
            Assert.Equal("1:20", IconText());
            _host.Run("hold 0.1", "hold 0.1 SecondaryAttack");
            Assert.Equal(25f, Me.GetHealth());
        }

        [Fact]
        public void RefusedCastsCostNothingAndCancelledOnesBindNothing()
        {
            _host.Run("wfg.wings equip nidhogg", "spawn Greyling 5", "hold 0.1");
            string airborne = _host.Run("hold 0.3 Jump", "hold 0.02 SecondaryAttack");
            string swimming = _host.Run("hold 3", "water 3", "hold 0.5", "hold 0.1 SecondaryAttack");
            const string ground = "[Center] Tentacles of the Abyss can only be cast while standing on the ground.";
            Assert.Contains(ground, airborne);
            Assert.Contains(ground, swimming);
            Assert.Equal(25f, Me.GetHealth());

            // Health at the cost is refused; a little above it casts and leaves the rest.
            _host.Run("water -10000", "hold 2");
            Me.SetHealth(20f);
            Assert.Contains("[Center] Not enough health to cast Tentacles of the Abyss.", _host.Run("hold 0.1 SecondaryAttack"));
            Assert.Equal(20f, Me.GetHealth());
            Assert.Equal("Ready", IconText());
            Me.SetHealth(20.5f);
            Assert.DoesNotContain("[Center]", _host.Run("hold 0.1", "hold 0.1 SecondaryAttack"));
            Assert.Equal(0.5f, Me.GetHealth(), 3);

            // A teleport before the impact (1.12 s) cancels the cast: nothing is bound; cost and cooldown stay.
            Character greyling = Creature("Greyling");
            _host.Run("hold 0.5", "teleport 0 0 0", "hold 1.5");
            Assert.False(Bound(greyling));
            Assert.Equal(0.5f, Me.GetHealth(), 3);
            Assert.Equal("1:28", IconText());
        }

        [Fact]
        public void MaximumEitrRisesWithQualityWhileWorn()
        {
            Assert.Contains("max eitr 25 ", _host.Run("wfg.wings equip nidhogg", "hold 0.1", "stats"));
            float[] eitr = new float[3];
            for (int i = 0; i < 3; i++) { _host.Run("upgrade", "hold 0.1"); eitr[i] = Me.GetMaxEitr(); }
            Assert.Equal(new[] { 30f, 35f, 40f }, eitr);
            _host.Run("equip CrimsonTarWings_Item", "hold 0.1");
            Assert.Equal(0f, Me.GetMaxEitr());
        }

        [Fact]
        public void TarSticksWithoutTheWingsAndNotWithThem()
        {
            _host.Run("tar", "hold 1 Forward Run");
            Assert.True(Me.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectTared));
            Assert.True(Me.GetVelocity().magnitude <= 1.001f);

            // Equipping clears the tar on the player; stepping in again adds none and does not slow.
            _host.Run("wfg.wings equip nidhogg", "hold 0.1");
            Assert.False(Me.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectTared));
            _host.Run("tar", "hold 1 Forward Run");
            Assert.False(Me.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectTared));
            Assert.True(Me.GetVelocity().magnitude > 5f);
        }

        [Fact]
        public void TarBlobsLeaveAWearerAloneAndOthersDoNot()
        {
            _host.Run("spawn BlobTar 6", "spawn Greyling 8", "hold 0.1");
            BaseAI blob = Creature("BlobTar").GetComponent<BaseAI>(), greyling = Creature("Greyling").GetComponent<BaseAI>();
            Assert.Same(Me, blob.GetTargetCreature());
            _host.Run("wfg.wings equip nidhogg", "hold 0.1");
            Assert.Null(blob.GetTargetCreature());
            Assert.Same(Me, greyling.GetTargetCreature());
        }

        [Fact]
        public void MeleeHitsHealTheWearerOnceASecondAndOtherHitsDoNot()
        {
            _host.Run("wfg.wings equip nidhogg", "give BowFineWood", "spawn Greyling 1", "spawn Wolf 1.5", "hold 1.1");
            Me.SetHealth(10f);
            // After the equip's minor action, one unarmed swing hits both for 5: one heal of 5% × 1.1.
            _host.Run("hold 0.1 Attack");
            Assert.Equal(15f, Creature("Greyling").GetHealth());
            Assert.Equal(75f, Creature("Wolf").GetHealth());
            Assert.Equal(10.275f, Me.GetHealth(), 4);

            // A bow's projectile hits the Troll (over the small ones) and heals nothing.
            _host.Run("equip BowFineWood", "spawn Troll 4", "hold 1.1", "hold 1.2 Attack", "hold 0.5");
            Assert.True(Creature("Troll").GetHealth() < 600f);
            Assert.Equal(10.275f, Me.GetHealth(), 4);

            // A melee-tagged hit on a non-enemy (another player) heals nothing either.
            _host.Run("remote", "hold 0.1");
            Player other = Character.GetAllCharacters().OfType<Player>().Single(player => player != Me);
            HitData hit = new HitData();
            hit.m_damage.m_blunt = 10f;
            hit.SetAttacker(Me);
            NidhoggLeech.MarkMeleeHit(ref hit);
            other.Damage(hit);
            Assert.Equal(15f, other.GetHealth());
            Assert.Equal(10.275f, Me.GetHealth(), 4);
        }

        [Fact]
        public void ProgressionTables()
        {
            // Bind seconds: above the quality's mass limit 4 s; else 8/7/6/5 s by mass, at most 4 + quality.
            Assert.Equal(5f, WingAbilityProgression.NidhoggBindDurationForMass(5f, 1));
            Assert.Equal(4f, WingAbilityProgression.NidhoggBindDurationForMass(11f, 1));
            Assert.Equal(8f, WingAbilityProgression.NidhoggBindDurationForMass(10f, 4));
            Assert.Equal(6f, WingAbilityProgression.NidhoggBindDurationForMass(12f, 2));
            Assert.Equal(6f, WingAbilityProgression.NidhoggBindDurationForMass(20f, 3));
            Assert.Equal(5f, WingAbilityProgression.NidhoggBindDurationForMass(30f, 4));
            Assert.Equal(4f, WingAbilityProgression.NidhoggBindDurationForMass(31f, 4));
            // The Troll's size and mass, the Wolf's size floor (height 1.2: none), the BlobTar's mass.
            Assert.Equal(new[] { 200f, 25f, 10f }, new[] { "Troll", "Wolf", "BlobTar" }
                .Select(name => CreatureWeightRules.EffectiveMass(ZNetScene.instance.GetPrefab(name).GetComponent<Character>())));
            // Eitr and healing by quality; out-of-range qualities are clamped.
            Assert.Equal(new[] { 25f, 25f, 30f, 35f, 40f, 40f }, new[] { 0, 1, 2, 3, 4, 9 }.Select(WingAbilityProgression.NidhoggEitrBonus));
            Assert.Equal(new[] { 1.1f, 1.2f, 1.3f, 1.5f }, new[] { 1, 2, 3, 4 }.Select(WingAbilityProgression.NidhoggHealingMultiplier));
        }
    }
}
