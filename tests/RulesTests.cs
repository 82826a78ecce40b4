/*
 * Checks the damage preview from the dice roll to the drawn text, using a fresh Battle fixture per
 * test and disposing it after. DamageDistribution.Roll turns roll rules into weighted outcomes,
 * and Calculate turns outcomes, attack and target rules into damage, kill and effect chances.
 * GamePreview.Read builds the same distribution from live battle state, so those tests change one
 * field of the fixture, read the perfect chance, and then put the field back before the next case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GridEditor;
using Xunit;

namespace FtkDamagePreview.Tests
{
    // The rules the preview rests on: the roll, the damage of each outcome, the passives read from
    // the game, and the percent text.
    public sealed class RulesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test gets its own
        /// Battle; only state held outside the instance, such as EncounterSession.Instance or
        /// HauntManager, can carry over.
        /// </summary>
        private readonly Battle battle = new Battle();

        public void Dispose()
        {
            battle.Dispose();
        }

        [Fact]
        public void Roll_shares_critical_called_justice_and_black_hole()
        {
            // One slot with every roll event on: critical takes 0.1 first, called shot then 0.9 *
            // 0.1, justice 0.81 * 0.15, and the remaining 0.6885 is a plain roll.
            var outcomes = DamageDistribution.Roll(new RollRules
            {
                Slots = 1, Skill = 0.49F, Critical = 0.1F, CalledShot = 0.1F, Justice = 0.15F, BlackHole = 0.5F,
            });
            // 0.1, 0.09, 0.1215 and 0.6885 before the Black Hole takes half of 0.1 and 0.6885.
            Assert.Equal(0.39425, outcomes.Where(o => o.BlackHole).Sum(o => o.Probability), 6);
            // 0.14 is the 0.05 of critical that Black Hole leaves plus the 0.09 from called shot,
            // so called-shot outcomes also count as critical.
            Assert.Equal(0.14, outcomes.Where(o => o.Critical).Sum(o => o.Probability), 6);
            // Justice keeps all of its 0.1215 because Black Hole only splits the critical and
            // plain shares.
            Assert.Equal(0.1215, outcomes.Where(o => o.Justice).Sum(o => o.Probability), 6);
            Assert.Equal(1D, outcomes.Sum(o => o.Probability), 9);
        }

        [Theory]
        [InlineData(0.49F, 0, false, false, false, 0D, 0D, 0D, 0.25, 0.5, 0.25)]
        [InlineData(0.755F, 0, false, false, false, 0D, 0D, 0D, 0.0576, 0.3648, 0.5776)]
        [InlineData(0.49F, 1, false, false, false, 0D, 0D, 0D, 0D, 0.5, 0.5)]
        [InlineData(0.49F, 0, true, false, false, 0D, 0D, 0D, 0D, 0D, 1D)]
        [InlineData(0.49F, 0, false, true, false, 0D, 0D, 0D, 1D, 0D, 0D)]
        [InlineData(0.49F, 1, false, true, false, 0D, 0D, 0D, 0D, 1D, 0D)]
        [InlineData(0.49F, 0, false, false, true, 0D, 0D, 0D, 0.5, 0.5, 0D)]
        // Each support event turns at most one slot.
        [InlineData(0.49F, 0, false, false, false, 1D, 0D, 0D, 0D, 0.25, 0.75)]
        [InlineData(0.49F, 0, false, false, false, 0D, 1D, 0D, 0.75, 0.25, 0D)]
        [InlineData(0.49F, 0, false, false, false, 0D, 1D, 1D, 1D, 0D, 0D)]
        public void Roll_applies_skill_focus_conditions_and_supports_to_each_slot(float skill, int focus,
            bool illuminated, bool darkness, bool shocked, double encourage, double distract, double drool,
            double none, double one, double two)
        {
            // Two slots at skill 0.49 pass at 0.5 each, giving 0.25, 0.5 and 0.25; at 0.755 each
            // slot passes at 0.76, so none is 0.24^2 = 0.0576.
            var outcomes = DamageDistribution.Roll(new RollRules
            {
                Slots = 2, Skill = skill, Focus = focus, Illuminated = illuminated, Darkness = darkness,
                Shocked = shocked, Encourage = encourage, Distract = distract, RoyalDrool = drool,
            });
            var expected = new[] { none, one, two };
            // Sums over every outcome with that success count, since flags such as critical can
            // split one count into several outcomes.
            for (var successes = 0; successes <= 2; successes++)
                Assert.Equal(expected[successes],
                    outcomes.Where(o => o.Successes == successes).Sum(o => o.Probability), 9);
        }

        // One certain outcome: successes of the given slots, against 10 weapon damage.
        private static DamageDistribution Hit(AttackRules attack, TargetRules target, int successes = 1,
            int slots = 1, bool critical = false, bool justice = false)
        {
            // Fills in 10 weapon damage when the test leaves it at 0; this writes to the caller's
            // TargetRules object.
            target.WeaponDamage = target.WeaponDamage == 0 ? 10 : target.WeaponDamage;
            var outcome = new RollOutcome
                { Successes = successes, Probability = 1D, Critical = critical, Justice = justice };
            return DamageDistribution.Calculate(slots, new[] { outcome }, attack, target);
        }

        private static int Only(DamageDistribution distribution)
        {
            // Assert.Single fails the test unless the distribution has exactly one damage value,
            // so callers can compare a single number.
            return Assert.Single(distribution.Damage).Key;
        }

        [Fact]
        public void Damage_takes_critical_frozen_defense_and_the_physical_cap()
        {
            // Ignoring defense does not drop a negative defense: -2 still adds 2 to the 10.
            var ignore = new AttackRules { IgnoreDefense = true };
            // The critical bonus is half of 10, not of the frozen 5.
            Assert.Equal(10, Only(Hit(new AttackRules { CriticalBonus = 0.5F },
                new TargetRules { Health = 99, FrozenMultiplier = 0.5F }, critical: true)));
            Assert.Equal(12, Only(Hit(ignore, new TargetRules { Health = 99, Defense = -2 })));
            Assert.Equal(10, Only(Hit(ignore, new TargetRules { Health = 99, Defense = 3 })));
            // One success of two slots gives 5, and with RequiresPerfect the defense of 3 still
            // applies, leaving 2.
            Assert.Equal(2, Only(Hit(new AttackRules { IgnoreDefense = true, RequiresPerfect = true },
                new TargetRules { Health = 99, Defense = 3 }, 1, 2)));
            // A physical hit of 2000 is held to 1000, while the same hit without Physical keeps
            // its full 2000.
            Assert.Equal(1000, Only(Hit(new AttackRules(),
                new TargetRules { Health = 9999, WeaponDamage = 2000, Physical = true })));
            Assert.Equal(2000, Only(Hit(new AttackRules(), new TargetRules { Health = 9999, WeaponDamage = 2000 })));
        }

        [Fact]
        public void Blocked_reflecting_and_splash_targets_take_nothing_unless_their_rule_allows()
        {
            Assert.Equal(0, Only(Hit(new AttackRules(), new TargetRules { Health = 20, DamageBlocked = true })));
            Assert.Equal(0, Only(Hit(new AttackRules(), new TargetRules { Health = 20, Reflecting = true })));
            var petrify = new AttackRules { Petrify = true };
            // Petrify against a reflecting target splits evenly between 0 and 10 damage, and the
            // effect chance of 0.5 is reported as given.
            var stone = Hit(petrify, new TargetRules { Health = 20, Reflecting = true, EffectChance = 0.5 });
            Assert.Equal(new[] { 0.5, 0.5 }, stone.Damage.Values);
            Assert.Equal(new[] { 0, 10 }, stone.Damage.Keys);
            Assert.Equal(0.5, stone.EffectChance);
            // When health equals the 10 damage, 0 is the only value left.
            Assert.Equal(0, Only(Hit(petrify, new TargetRules { Health = 10, Reflecting = true, EffectChance = 0.5 })));

            var perfectSplash = new AttackRules { Secondary = true, SplashOnPerfect = true };
            // A secondary target with SplashOnPerfect takes nothing from one success of two, but
            // takes 10 from one success of one.
            Assert.Equal(0, Only(Hit(perfectSplash, new TargetRules { Health = 20 }, 1, 2)));
            Assert.Equal(10, Only(Hit(perfectSplash, new TargetRules { Health = 20 })));
            var justiceSplash = new AttackRules { Secondary = true, JusticeSplash = true };
            // JusticeSplash hits the secondary target only on a justice outcome.
            Assert.Equal(0, Only(Hit(justiceSplash, new TargetRules { Health = 20 })));
            Assert.Equal(10, Only(Hit(justiceSplash, new TargetRules { Health = 20 }, justice: true)));
        }

        [Fact]
        public void Exact_health_kills_and_overkill_counts_in_the_average()
        {
            // A kill needs damage at least equal to health: 10 kills 10 health but not 11.
            Assert.Equal(1D, Hit(new AttackRules(), new TargetRules { Health = 10 }).KillChance);
            Assert.Equal(0D, Hit(new AttackRules(), new TargetRules { Health = 11 }).KillChance);
            // The average uses the full 10 damage, not the 4 health that remain.
            Assert.Equal(10D, Hit(new AttackRules(), new TargetRules { Health = 4 }).ExpectedDamage);
        }

        [Fact]
        public void Read_gives_no_preview_without_encounter_live_target_or_slots()
        {
            // Each of the three checks removes one requirement, then puts it back before the next
            // check, so that only one requirement is missing each time.
            EncounterSession.Instance = null;
            Assert.Null(GamePreview.Read(battle.Stance, battle.Normal));
            EncounterSession.Instance = battle.Session;
            battle.Ghoul.m_Health = 0;
            Assert.Null(GamePreview.Read(battle.Stance, battle.Normal));
            battle.Ghoul.m_Health = 8;
            battle.Weapon._slots = 0;
            Assert.Null(GamePreview.Read(battle.Stance, battle.Normal));
        }

        // The Ghoul's perfect chance, which every passive below moves from 0.25.
        private double Perfect(uiBattleButton button = null)
        {
            // Takes the first target preview; with the fixture's default rolls that is 0.25, or
            // 0.5 per slot over two slots.
            return GamePreview.Read(battle.Stance, button ?? battle.Normal)[0].Distribution.PerfectChance;
        }

        [Fact]
        public void Called_shot_and_justice_follow_weapon_focus_and_attack()
        {
            var skills = battle.Player.m_CharacterStats.m_CharacterSkills;
            var listener = battle.Player.m_CurrentDummy.m_EventListener;
            skills.m_CalledShot = true;
            listener.m_WeaponType = Weapon.WeaponType.ARCHERY;
            // Called shot with archery lifts the perfect chance from 0.25 to 0.325.
            Assert.Equal(0.325, Perfect(), 6);
            // One Focus: a 5% critical, then only the second slot rolls.
            battle.Player.m_CharacterStats.SpentFocus = 1;
            // 0.05 + 0.95 * 0.5 = 0.525.
            Assert.Equal(0.525, Perfect(), 6);
            battle.Player.m_CharacterStats.SpentFocus = 0;
            skills.m_CalledShot = false;

            skills.m_Justice = true;
            // Justice does nothing with archery, but with swords it gives 0.25 + 0.15 * 0.75 =
            // 0.3625.
            Assert.Equal(0.25, Perfect());
            listener.m_WeaponType = Weapon.WeaponType.SWORDS;
            Assert.Equal(0.3625, Perfect(), 6);
            battle.Proficiency.m_Target = CharacterDummy.TargetType.AOE;
            // Justice also does nothing for an AOE skill, for a charged special attack, or when
            // the Ghoul is the only enemy left.
            Assert.Equal(0.25, Perfect(battle.Skill));
            battle.Player.m_CurrentDummy.m_SpecialAttack = CharacterDummy.SpecialAttack.Charged;
            Assert.Equal(0.25, Perfect());
            battle.Player.m_CurrentDummy.m_SpecialAttack = CharacterDummy.SpecialAttack.None;
            battle.Session.m_EnemyMembers.RemoveAll(enemy => enemy != battle.Ghoul);
            Assert.Equal(0.25, Perfect());
        }

        [Fact]
        public void Black_hole_distract_and_royal_drool_follow_their_conditions()
        {
            battle.Player.m_CharacterStats.m_CharacterSkills.m_BlackHole = true;
            // Black Hole lowers the chance to 0.235, but not against a boss.
            Assert.Equal(0.235, Perfect(), 6);
            battle.Ghoul.m_EnemyCombat.m_IsBoss = true;
            Assert.Equal(0.25, Perfect());

            // 0.15 * 0.8^2 = 0.096 turns each pass into a fail.
            battle.Imp.m_CanDistract = true;
            // Each slot passes at 0.5 * (1 - 0.096) = 0.452.
            Assert.Equal(0.452 * 0.452, Perfect(), 6);
            battle.Player.m_CharacterStats.SpentFocus = 1;
            // With one Focus spent and distract still on, the value is the 0.525 seen above.
            Assert.Equal(0.525, Perfect(), 6);
            battle.Player.m_CharacterStats.SpentFocus = 0;
            battle.Imp.m_CanDistract = false;

            var royal = new Haunt();
            royal.m_Entry.m_AbilityChance = 0.2F;
            HauntManager.m_ActiveScourges[HauntManager.Scourge.Royal] = royal;
            // Royal drool has no effect until the haunt is cooled down; then its 0.2 chance gives
            // each slot 0.4, and 0.4^2 = 0.16.
            Assert.Equal(0.25, Perfect());
            royal.m_CooledDown = true;
            Assert.Equal(0.16, Perfect(), 6);
        }

        [Fact]
        public void Percent_text_marks_near_certain_and_exact_values()
        {
            // 0.9995 for 10 damage against 5 health, and the rest for nothing, so values land just
            // beyond the 99.9% and 0.1% bounds.
            var outcomes = new[]
            {
                new RollOutcome { Successes = 1, Probability = 0.9995 },
                new RollOutcome { Probability = 0.0005 },
            };
            var target = new TargetRules { Health = 5, WeaponDamage = 10, EffectChance = 0D };
            var preview = new TargetPreview
            {
                Health = 5, ShowEffect = true,
                Distribution = DamageDistribution.Calculate(1, outcomes, new AttackRules(), target),
            };
            // Labels records the text of every label drawn by the panel, in the order it was
            // drawn.
            var drawn = battle.Labels(() =>
                new PreviewPanel().Draw(null, new List<TargetPreview> { preview }));
            // The average 9.995 shows as 10.0; the table rows give, for 0 and then for 10 damage,
            // the chance of exactly that value and of at least that value.
            Assert.Equal(new[]
            {
                "Avg 10.0", "Kill >99.9%", "Perfect >99.9%", "Effect on target 0%", "Damage", "Exact", "At least",
                "0", "<0.1%", "100%", "10", ">99.9%", ">99.9%",
            }, drawn);
        }
    }
}
