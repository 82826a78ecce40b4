/*
 * Drives the plug-in end to end: xUnit builds a fresh Battle for each test and disposes it after,
 * and each test calls the hooked stance methods, runs frames and compares the drawn texts with
 * numbers worked out from the battle's fixed stats. Hooks are checked through Harmony's patch
 * info, counting only postfixes owned by ftk.damagepreview. The tests cover the preview's numbers,
 * proficiencies, area targets, when the panel clears, a failed read, removal of the patches and
 * where the panel sits on the screen.
 */
using System;
using System.Linq;
using GridEditor;
using HarmonyLib;
using Xunit;

namespace FtkDamagePreview.Tests
{
    // The plug-in's jobs, through the game's hooked methods and the frames the host runs.
    public sealed class PluginTests : IDisposable
    {
        /// <summary>
        /// These names must match the stub's methods, since Patched looks each one up by name
        /// through AccessTools.
        /// </summary>
        private static readonly string[] Hooked = { "DisplayBattleActionInfo", "SelectEnemyDummy", "BattleButtonsOff" };
        private readonly Battle battle = new Battle();

        public void Dispose()
        {
            battle.Dispose();
        }

        private static bool Patched(string method)
        {
            // Harmony gives null patch info for a method nobody patched, which counts as not
            // patched here.
            var info = Harmony.GetPatchInfo(AccessTools.Method(typeof(uiBattleStanceButtons), method));
            return info != null && info.Postfixes.Any(patch => patch.owner == "ftk.damagepreview");
        }

        [Fact]
        public void Loading_installs_the_hooks_and_a_normal_attack_draws_a_preview()
        {
            // Written while the plug-in loads, and caught because Battle swapped the console
            // first.
            Assert.Contains("Damage preview hooks installed.", battle.Log);
            Assert.All(Hooked, method => Assert.True(Patched(method)));
            battle.Stance.DisplayBattleActionInfo(battle.Normal, true);
            // Ghoul: one success (0.5) hits 5 - 2 = 3 unless evaded (0.2); two (0.25) hit 8, a kill.
            Assert.Equal(new[] { "Avg 3.2", "Kill 25%" }, battle.Frame().Take(2));
        }

        [Fact]
        public void Normal_attack_lists_each_damage_with_exact_and_at_least_chances()
        {
            battle.Stance.DisplayBattleActionInfo(battle.Normal, true);
            // Two slots at 50% give 0, 1 and 2 successes at 25%, 50% and 25%. Exact for 0 adds the
            // evaded single hits: 0.25 + 0.5 x 0.2 = 35%; 3 keeps 0.5 x 0.8 = 40%; a perfect roll
            // is not evaded, so 8 keeps 25%. At least sums from each row down, so 3 gets 40 + 25 =
            // 65%, and the average is 0.4 x 3 + 0.25 x 8 = 3.2.
            Assert.Equal(new[]
            {
                "Avg 3.2", "Kill 25%", "Perfect 25%", "Damage", "Exact", "At least",
                "0", "35%", "100%", "3", "40%", "65%", "8", "25%", "25%",
            }, battle.Frame());
        }

        [Fact]
        public void Proficiency_changes_the_numbers_and_shows_its_effect()
        {
            var table = battle.Proficiency;
            table.m_SlotOverride = 1;
            table.m_DmgMultiplier = 1.5F;
            table.m_DmgTypeOverride = FTK_weaponStats2.DamageType.MAGIC;
            battle.Ghoul.m_Health = 20;
            battle.Stance.DisplayBattleActionInfo(battle.Skill, true);
            // One slot: half the rolls hit 10 * 1.5 = 15 less resistance 1.
            Assert.Equal(new[] { "Avg 7.0", "Kill 0%", "Perfect 50%", "Damage" }, battle.Frame().Take(4));
            // With armour ignored the resistance of 1 no longer comes off this magic hit, so 15 at
            // 50% averages 7.5; the effect chance shows as 0.4 x 0.5 = 20%.
            table.m_IgnoresArmor = true;
            ProficiencyManager.Instance.m_Proficiencies[FTK_proficiencyTable.ID.ATTACK] =
                new ProficiencyBase { m_Category = ProficiencyBase.Category.Poison };
            table.m_ChanceToAffect = 0.4F;
            battle.Stance.DisplayBattleActionInfo(battle.Skill, true);
            Assert.Equal(new[] { "Avg 7.5", "Kill 0%", "Perfect 50%", "Effect on target 20%" }, battle.Frame().Take(4));
            // The Ghoul becomes immune to the proficiency's own category, Poison, so the effect
            // chance drops to zero while the damage stays.
            battle.Ghoul.m_Immunities.Add(ProficiencyBase.Category.Poison);
            battle.Stance.DisplayBattleActionInfo(battle.Skill, true);
            Assert.Equal("Effect on target 0%", battle.Frame()[3]);

            // A proficiency aimed at friends draws nothing against an enemy, and neither does
            // having no proficiency selected.
            table.m_TargetFriendly = true;
            battle.Stance.DisplayBattleActionInfo(battle.Skill, true);
            Assert.Empty(battle.Frame());
            table.m_TargetFriendly = false;
            // The value -1 is the stub's default for no selected proficiency.
            battle.Stance.m_SelectedProf = (FTK_proficiencyTable.ID)(-1);
            battle.Stance.DisplayBattleActionInfo(battle.Skill, true);
            Assert.Empty(battle.Frame());
        }

        [Fact]
        public void Area_attack_lists_other_live_enemies_at_half_strength()
        {
            battle.Proficiency.m_Target = CharacterDummy.TargetType.AOE;
            battle.Stance.DisplayBattleActionInfo(battle.Skill, true);
            // The Ghoul's fifteen texts come first, as for a normal attack. For the Imp, 2 at 0.5
            // x 0.5 plus 4 at 0.25 gives 0.5 + 1.0 = 1.5, and the 4 meets its health of 4 for Kill
            // 25%.
            var drawn = battle.Frame();
            Assert.Equal("Avg 3.2", drawn[0]);
            // Imp: half of 5 and 10 rounds to 3 and 5, less armour 1; evasion 0.5 spares a perfect
            // roll; the dead Husk is left out.
            Assert.Equal(new[] { "Other targets", "Imp", "Avg 1.5   Kill 25%" }, drawn.Skip(15));
        }

        [Fact]
        public void Preview_follows_the_target_and_clears_with_the_game_ui()
        {
            var stance = battle.Stance;
            stance.DisplayBattleActionInfo(battle.Normal, true);
            Assert.Equal("Kill 25%", battle.Frame()[1]);
            // Against the Imp, one hit of 5 - 1 = 4 kills unless evaded, 0.5 x 0.5, and a perfect
            // roll adds 0.25, so Kill reads 50%.
            stance.SelectEnemyDummy(battle.Imp);
            Assert.Equal("Kill 50%", battle.Frame()[1]);

            // Three ways the game closes the info: switching the buttons off, hiding the info, and
            // showing info for the flee button.
            Action[] closers =
            {
                () => stance.BattleButtonsOff(),
                () => stance.DisplayBattleActionInfo(battle.Normal, false),
                () => stance.DisplayBattleActionInfo(battle.Flee, true),
            };
            foreach (var close in closers)
            {
                stance.DisplayBattleActionInfo(battle.Normal, true);
                Assert.NotEmpty(battle.Frame());
                close();
                // Shown again behind the plug-in's back, only its own state keeps it clear.
                stance.m_InfoPanel.gameObject.SetActive(true);
                Assert.Empty(battle.Frame());
            }
            // The plug-in also draws nothing while the info panel itself is inactive, even after
            // it asked to show.
            stance.DisplayBattleActionInfo(battle.Normal, true);
            stance.m_InfoPanel.gameObject.SetActive(false);
            Assert.Empty(battle.Frame());
        }

        [Fact]
        public void Failed_read_warns_once_and_a_later_read_draws_again()
        {
            var flow = GameFlow.Instance;
            // With no GameFlow the read fails; the display call and a later select make two failed
            // reads but only one warning, and once GameFlow is back the next select draws again.
            GameFlow.Instance = null;
            battle.Stance.DisplayBattleActionInfo(battle.Normal, true);
            Assert.Empty(battle.Frame());
            battle.Stance.SelectEnemyDummy(battle.Ghoul);
            Assert.Empty(battle.Frame());
            Assert.Single(battle.Log.Split('\n'), line => line.Contains("Couldn't read this attack's preview"));
            GameFlow.Instance = flow;
            battle.Stance.SelectEnemyDummy(battle.Ghoul);
            Assert.Equal("Avg 3.2", battle.Frame()[0]);
        }

        [Fact]
        public void Destroying_the_plugin_removes_its_patches()
        {
            // Once the plug-in is gone the hooked methods run as the stub alone does: the panel
            // shows and the current enemy changes.
            UnityEngine.Object.Destroy(battle.Plugin);
            Assert.All(Hooked, method => Assert.False(Patched(method)));
            battle.Stance.DisplayBattleActionInfo(battle.Normal, true);
            Assert.True(battle.Stance.m_InfoPanel.gameObject.activeInHierarchy);
            battle.Stance.SelectEnemyDummy(battle.Imp);
            Assert.Same(battle.Imp, EncounterSession.Instance.GetCurrentEnemy());
        }

        /// <summary>
        /// Label sizes 117.6x24 and 78.4x16 are the same 98 by 20 box at 1.2 and 0.8, which is the
        /// screen height divided by 900.
        /// </summary>
        [Theory]
        // Right of the info panel, at 1.2 for 1080 lines.
        [InlineData(1920, 1080, 600F, "label at (926.4, 393.2) size 117.6x24")]
        // No room on the right: left of it.
        [InlineData(1920, 1080, 1500F, "label at (1111.2, 393.2) size 117.6x24")]
        // No room on either side, above or below: the top right corner.
        [InlineData(1920, 1080, -1F, "label at (1531.2, 25.2) size 117.6x24")]
        // At 0.8 for 720 lines, level with the info panel's top.
        [InlineData(1280, 720, 600F, "label at (921.6, 28.8) size 78.4x16")]
        public void Panel_is_placed_beside_the_info_panel_and_scaled(int width, int height, float left, string first)
        {
            UnityEngine.Screen.SetResolution(width, height, false);
            // A negative left makes the info panel cover the whole screen, leaving no room on any
            // side.
            battle.Info.screenRect = left < 0F ? new UnityEngine.Rect(0F, 0F, width, height)
                : new UnityEngine.Rect(left, 400F, 300F, 300F);
            battle.Stance.DisplayBattleActionInfo(battle.Normal, true);
            // Lines keeps the screen places, which Frame cuts off, since the place is what this
            // test compares.
            var lines = battle.Lines(battle.RunFrame);
            // The suffix pins the first label as the average line, so the place checked is the
            // panel's top line.
            Assert.StartsWith(first + ": Avg", lines[0]);
        }
    }
}
