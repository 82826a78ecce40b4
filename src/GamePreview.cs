/*
 * Reads the live combat state for the selected action and builds one damage preview per enemy it
 * would hit, or returns null when the action cannot be previewed. Read checks the encounter,
 * button and proficiency, while ReadRollRules and ReadAttackPassives gather the roll chances into
 * one RollRules that DamageDistribution.Roll turns into outcomes once. PreviewTarget builds
 * enemy-specific TargetRules and runs Calculate on those shared outcomes, first for the selected
 * enemy and then for each living splash target. The same AttackRules object is changed between
 * those stages, so the selected target's preview must be built before the splash flags and the
 * halved multiplier are set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FtkDamagePreview
{
    // One enemy with its damage distribution.
    internal sealed class TargetPreview
    {
        internal string Name;
        internal int Health;
        internal DamageDistribution Distribution;
        /// <summary>
        /// True only when the action carries an effect, even if this enemy is immune and its chance
        /// is zero.
        /// </summary>
        internal bool ShowEffect;
    }

    internal static class GamePreview
    {
        /// <summary>
        /// Compared against the selected proficiency to mean a plain weapon attack with no
        /// proficiency.
        /// </summary>
        private const GridEditor.FTK_proficiencyTable.ID NoProficiency =
            (GridEditor.FTK_proficiencyTable.ID)(-1);

        /// <summary>
        /// A null result means no preview; the plugin then draws nothing for this action.
        /// </summary>
        internal static List<TargetPreview> Read(uiBattleStanceButtons panel, uiBattleButton button)
        {
            var encounter = EncounterSession.Instance;
            var player = panel.CombatCow;
            if (encounter == null || player == null || player.m_CurrentDummy == null)
                return null;
            var target = encounter.GetCurrentEnemy();
            if (target == null || target.GetCurrentHealth() <= 0 || target.m_EnemyCombat == null)
                return null;
            var weapon = GridEditor.FTK_weaponStats2DB.GetDB().GetEntry(player.m_WeaponID);
            // Only proficiency buttons carry a proficiency; any other type except NormalButton is
            // rejected just below.
            var proficiencyId = button.m_ButtonType == uiBattleButton.BattleButtonType.ProficiencyButtons
                ? panel.GetCurrentSelectedProf()
                : NoProficiency;
            if (proficiencyId == NoProficiency
                && button.m_ButtonType != uiBattleButton.BattleButtonType.NormalButton)
                return null;
            var proficiency = proficiencyId == NoProficiency
                ? null : GridEditor.FTK_proficiencyTableDB.Get(proficiencyId);
            // Healing actions are not attacks.
            if (proficiency != null && proficiency.m_TargetFriendly)
                return null;
            // A proficiency's damage type replaces the weapon's unless it is NONE, and a NONE type
            // is allowed only for harmless actions.
            var damageType = proficiency != null
                && proficiency.m_DmgTypeOverride != GridEditor.FTK_weaponStats2.DamageType.NONE
                ? proficiency.m_DmgTypeOverride : weapon._dmgtype;
            if (damageType == GridEditor.FTK_weaponStats2.DamageType.NONE
                && (proficiency == null || !proficiency.m_Harmless))
                return null;
            var rules = ReadRollRules(encounter, player, target, weapon, proficiencyId, proficiency);
            // With no slots there is nothing to roll.
            if (rules.Slots <= 0)
                return null;
            // Outcomes depend only on the attacker, so they are computed once and reused for every
            // target.
            var outcomes = DamageDistribution.Roll(rules);
            var gameFlow = GameFlow.Instance;
            var effect = proficiency == null || ProficiencyManager.Instance == null
                ? null : ProficiencyManager.Instance.Get(proficiencyId);
            // An effect without a category is treated as no effect.
            if (effect != null && effect.m_Category == ProficiencyBase.Category.NONE)
                effect = null;
            // Harmless proficiencies get a zero multiplier but can still apply their effect;
            // Petrify is set for ReadOnly effects and changes how reflecting targets are handled
            // in Calculate.
            var attack = new AttackRules
            {
                Multiplier = proficiency == null ? 1F : proficiency.m_Harmless ? 0F
                    : proficiency.m_DmgMultiplier,
                CriticalBonus = gameFlow.m_CritDmgPercent,
                IgnoreDefense = proficiency != null && proficiency.m_IgnoresArmor,
                RequiresPerfect = proficiency != null && proficiency.m_FullSlots,
                Harmless = proficiency != null && proficiency.m_Harmless,
                Petrify = effect != null && effect.m_Category == ProficiencyBase.Category.ReadOnly,
            };
            var physical = damageType == GridEditor.FTK_weaponStats2.DamageType.PHYSICAL;
            var frozen = gameFlow.m_FrozenDmgPercent;
            // The selected target is previewed here, before attack is changed for splash targets.
            var targets = new List<TargetPreview>
            {
                PreviewTarget(target, player.m_CharacterStats, rules, outcomes, attack, physical, frozen, effect, proficiency)
            };
            var targetType = proficiency == null
                ? CharacterDummy.TargetType.SINGLE : proficiency.m_Target;
            // Splash targets exist for non-single proficiencies and whenever Justice has a chance
            // to trigger.
            if (targetType != CharacterDummy.TargetType.SINGLE || rules.Justice > 0F)
            {
                attack.Secondary = true;
                // Justice splashes as an area attack around a single target; other
                // requires-perfect proficiencies splash only on a perfect roll, and only when they
                // have no prefab.
                attack.JusticeSplash = targetType == CharacterDummy.TargetType.SINGLE;
                attack.SplashOnPerfect = !attack.JusticeSplash && attack.RequiresPerfect
                    && proficiency.m_ProficiencyPrefab == null;
                if (attack.JusticeSplash)
                    targetType = CharacterDummy.TargetType.AOE;
                if (targetType == CharacterDummy.TargetType.AOE)
                    attack.Multiplier *= 0.5F;
                var others = encounter.GetAoeTargets(target, targetType, null);
                foreach (var other in others)
                {
                    // Only living enemies get a preview.
                    var enemy = other as EnemyDummy;
                    if (enemy != null && enemy.GetCurrentHealth() > 0)
                        targets.Add(PreviewTarget(enemy, player.m_CharacterStats,
                            rules, outcomes, attack, physical, frozen, effect, proficiency));
                }
            }
            return targets;
        }

        private static RollRules ReadRollRules(EncounterSession session, CharacterOverworld player,
            EnemyDummy target, GridEditor.FTK_weaponStats2 weapon,
            GridEditor.FTK_proficiencyTable.ID id, GridEditor.FTK_proficiencyTable proficiency)
        {
            var stats = player.m_CharacterStats;
            var dummy = player.m_CurrentDummy;
            var focus = stats.SpentFocus;
            // A positive slot override replaces the weapon's slot count.
            var slots = proficiency != null && proficiency.m_SlotOverride > 0
                ? proficiency.m_SlotOverride : weapon._slots;
            var rules = new RollRules
            {
                Slots = slots,
                Focus = focus,
                Skill = stats.GetSkillValue(weapon._skilltest, true,
                    proficiency == null ? 0F : proficiency.m_PerSlotSkillRoll),
                Illuminated = dummy.Illuminated,
                Darkness = dummy.Darkness,
                Shocked = dummy.Shocked,
                Critical = dummy.Shocked ? 0F : stats.ChanceToCrit + 0.05F * focus,
            };
            ReadAttackPassives(session, player, target, weapon, id, proficiency, rules);
            // When no slot needs a skill roll, support effects cannot change anything, so their
            // chances stay zero.
            if (focus >= slots || rules.Illuminated || rules.Darkness)
                return rules;
            // Each live support consumes a sequential chance.
            var keepRoll = 1D;
            const float keepChance = 0.65F;
            foreach (var ally in session.GetOtherCombatPlayerMembers(dummy))
                if (ally != null && ally.CanEncourage())
                    keepRoll *= keepChance;
            rules.Encourage = 1D - keepRoll;
            // Distract is considered only when no Focus is spent.
            if (focus == 0)
            {
                // The per-enemy chance shrinks with slots: 3 slots give 0.15 × 0.512 = 0.0768, and
                // each eligible enemy multiplies the chance that none distracts.
                double distractChance = 0.15F * Mathf.Pow(0.8F, slots);
                var breakRoll = 1D;
                foreach (var enemy in session.GetOtherCombatEnemyMembers(target))
                    if (enemy != null && enemy.CanDistract())
                        breakRoll *= 1D - distractChance;
                rules.Distract = 1D - breakRoll;
            }
            var royal = HauntManager.IsScourgeActive(HauntManager.Scourge.Royal)
                ? HauntManager.GetHaunt(HauntManager.Scourge.Royal) : null;
            // Royal Drool needs the scourge active and cooled down; its chance is clamped into 0
            // to 1.
            if (royal != null && royal.IsScourgeCooledDown())
                rules.RoyalDrool = DamageDistribution.ClampProbability(royal.GetHauntDBEntry().m_AbilityChance);
            return rules;
        }

        /// <summary>
        /// Adds called shot, justice and black hole chances from the character's skills, but none
        /// at all during a special attack or for a non-single proficiency.
        /// </summary>
        private static void ReadAttackPassives(EncounterSession session, CharacterOverworld player,
            EnemyDummy target, GridEditor.FTK_weaponStats2 weapon,
            GridEditor.FTK_proficiencyTable.ID id, GridEditor.FTK_proficiencyTable proficiency,
            RollRules rules)
        {
            var skills = player.m_CharacterStats.m_CharacterSkills;
            var dummy = player.m_CurrentDummy;
            if (dummy.m_SpecialAttack != CharacterDummy.SpecialAttack.None
                || (proficiency != null && proficiency.m_Target != CharacterDummy.TargetType.SINGLE))
                return;
            if (dummy.m_EventListener != null && (skills.m_CalledShot || skills.m_Justice))
            {
                // The weapon type reported for this action decides which skills qualify.
                var type = dummy.m_EventListener.GetBestWeaponType(id);
                // Called Shot needs no spent Focus, a weapon that allows Focus, an archery or
                // boomerang type and a usable ability.
                if (skills.m_CalledShot && rules.Focus == 0 && !weapon.m_NoFocus
                    && (type == Weapon.WeaponType.ARCHERY || type == Weapon.WeaponType.Boomerang)
                    && dummy.CanUseAbility())
                    rules.CalledShot = 0.1F;
                // Fifteen percent, plus three percent for each spent Focus.
                if (skills.m_Justice && !rules.Shocked
                    && weapon.m_ObjectSlot == GridEditor.FTK_itembase.ObjectSlot.RightHand
                    && (type == Weapon.WeaponType.DAGGERS || type == Weapon.WeaponType.SWORDS
                        || type == Weapon.WeaponType.AXE || type == Weapon.WeaponType.SHIVS)
                    && session.GetAoeTargets(target, CharacterDummy.TargetType.AOE, null).Count > 0)
                    rules.Justice = 0.15F + 0.03F * rules.Focus;
            }
            // Black hole never applies to bosses or scourges.
            if (skills.m_BlackHole && !target.m_EnemyCombat.m_IsBoss && !target.m_EnemyCombat.m_IsScourge)
            {
                var role = FTKHub.Instance.GetTotalPartyItems(GridEditor.FTK_itembase.ID.MED_ROLE_ENFORCEMENT);
                // Each matching party item halves the chance: 1 Focus and one item give 0.08 × 0.5
                // = 0.04.
                rules.BlackHole = (0.06F + 0.02F * rules.Focus) * Mathf.Pow(0.5F, role);
            }
        }

        private static TargetPreview PreviewTarget(EnemyDummy enemy, CharacterStats stats,
            RollRules rules, List<RollOutcome> outcomes, AttackRules attack, bool physical,
            float frozen, ProficiencyBase effect, GridEditor.FTK_proficiencyTable proficiency)
        {
            // Enemies that cannot dodge have zero evasion.
            double evasion = enemy.CanDodge() ? enemy.GetEVDRating() : 0F;
            // A non-evasive enemy loses half its evasion per spent Focus.
            if (!enemy.IsEvasive())
                evasion *= Math.Pow(0.5, rules.Focus);
            var target = new TargetRules
            {
                Health = enemy.GetCurrentHealth(),
                WeaponDamage = stats.GetWeaponMaxDamage(enemy.m_EnemyCombat.m_RaceTypes),
                Defense = physical ? enemy.GetArmor() : enemy.GetResist(),
                Physical = physical,
                FrozenMultiplier = enemy.Frozen ? frozen : 1F,
                Evasion = DamageDistribution.ClampProbability(evasion),
                DamageBlocked = enemy.Petrified || enemy.Protected || enemy.Shielded,
                Reflecting = enemy.Reflecting,
                EffectChance = effect == null ? (double?)null : effect.IsImmune(enemy)
                    ? 0D : DamageDistribution.ClampProbability(proficiency.m_ChanceToAffect),
            };
            var distribution = DamageDistribution.Calculate(rules.Slots, outcomes, attack, target);
            return new TargetPreview
            {
                Name = enemy.m_EnemyCombat.GetEnemyDisplay(),
                Health = target.Health,
                Distribution = distribution,
                ShowEffect = target.EffectChance.HasValue,
            };
        }
    }
}
