/*
 * Turns one attack's roll rules into a table of roll outcomes, then maps those outcomes onto one
 * enemy as a distribution of final damage values. Roll splits the attack into black-hole, normal,
 * critical and justice cases and runs a per-slot probability table for each. Calculate then
 * applies blocking, splash conditions, evasion and reflection to every outcome, using GetDamage to
 * turn a success count into a number. Roll never looks at the enemy, so one outcome list can be
 * passed to Calculate for several targets, each filling its own Damage table and summary chances
 * through Add.
 */
using System;
using System.Collections.Generic;

namespace FtkDamagePreview
{
    // Weapon information that does not depend on the enemy.
    internal sealed class AttackRules
    {
        /// <summary>
        /// Multiplier scales weapon damage per hit; CriticalBonus is the fraction of the rounded
        /// normal damage that a critical outcome adds.
        /// </summary>
        internal float Multiplier = 1F, CriticalBonus;
        internal bool IgnoreDefense, RequiresPerfect, Harmless, Petrify;
        /// <summary>
        /// Secondary marks a splash target rather than the selected one, and the two splash flags
        /// then limit which outcomes can reach it.
        /// </summary>
        internal bool Secondary, SplashOnPerfect, JusticeSplash;
    }

    // The game first decides hit or miss, then the weapon damage,
    // and only then subtracts defense.
    internal sealed class DamageDistribution
    {
        /// <summary>
        /// Summed over every recorded entry, zero-damage misses included, so it is the mean of the
        /// whole table.
        /// </summary>
        internal double ExpectedDamage { get; private set; }
        internal double KillChance { get; private set; }
        /// <summary>
        /// Counted before blocking is checked, so a perfect roll against a blocked target still
        /// adds here.
        /// </summary>
        internal double PerfectChance { get; private set; }
        internal double EffectChance { get; private set; }

        /// <summary>
        /// Walks the table upward from the threshold; for {0: 0.3, 5: 0.5, 12: 0.2} and threshold 5
        /// it returns 0.7, and clamping absorbs rounding drift above one.
        /// </summary>
        internal double ProbabilityAtLeast(long threshold)
        {
            var total = 0D;
            foreach (var pair in Damage)
                if (pair.Key >= threshold)
                    total += pair.Value;
            return ClampProbability(total);
        }

        // Branch bits: 1 Distract used, 2 Encourage used, 4 Royal Drool used.
        internal static List<RollOutcome> Roll(RollRules rules)
        {
            var outcomes = new List<RollOutcome>();
            // Critical takes its share first, called shot only from the rest, justice from what
            // neither took, and normal is the remainder; critical 0.2, called 0.1 and justice 0.15
            // give 0.08, 0.108 and 0.612.
            var critical = ClampProbability(rules.Critical);
            var called = (1D - critical) * ClampProbability(rules.CalledShot);
            var justice = (1D - critical - called) * ClampProbability(rules.Justice);
            var normal = 1D - critical - called - justice;
            var blackHole = ClampProbability(rules.BlackHole);
            // Black hole can replace only normal and critical rolls; called-shot and justice
            // outcomes keep their full share.
            var hole = (critical + normal) * blackHole;
            if (hole > 0D)
                outcomes.Add(new RollOutcome { BlackHole = true, Probability = hole });
            AddSlotOutcomes(outcomes, rules, normal * (1D - blackHole), false, false);
            // Called shots join the critical branch, so they get the critical slot rule and the
            // critical bonus.
            AddSlotOutcomes(outcomes, rules, critical * (1D - blackHole) + called, true, false);
            AddSlotOutcomes(outcomes, rules, justice, false, true);
            return outcomes;
        }

        private static void AddSlotOutcomes(List<RollOutcome> outcomes,
            RollRules rules, double probability, bool critical, bool justice)
        {
            if (probability <= 0D)
                return;
            // Rows are success counts and columns an 8-value bitmask of support effects already
            // spent on that path, so Distract, Encourage and Royal Drool can each change at most
            // one slot per roll.
            var current = new double[rules.Slots + 1, 8];
            var next = new double[rules.Slots + 1, 8];
            current[0, 0] = probability;
            var skillChance = SkillRollChance(rules.Skill);
            // Probability mass moves from current into next one slot at a time; with 2 slots at
            // chance 0.51 it ends as 0.2401, 0.4998 and 0.2601 for 0, 1 and 2 successes.
            for (var slot = 0; slot < rules.Slots; slot++)
            {
                // Spent Focus covers the first Focus slots; Illuminated covers every slot.
                var canUseFocus = slot < rules.Focus || rules.Illuminated;
                var lossOnly = rules.Darkness || (slot == 0 && rules.Shocked);
                for (var success = 0; success <= slot; success++)
                for (var branch = 0; branch < 8; branch++)
                {
                    var value = current[success, branch];
                    if (value == 0D)
                        continue;
                    // A Focus success wins over darkness or shock; otherwise critical and justice
                    // rolls succeed on any slot that is not forced to fail.
                    if (canUseFocus || (!lossOnly && (critical || justice)))
                        next[success + 1, branch] += value;
                    else if (lossOnly)
                        next[success, branch] += value;
                    else
                    {
                        var pass = value * skillChance;
                        var fail = value - pass;
                        // Distract turns a pass into a failure, Royal Drool does the same to
                        // passes Distract left, and Encourage turns a failure into a success, each
                        // only while its bit is still clear on this path.
                        var distracted = (branch & 1) == 0 ? pass * rules.Distract : 0D;
                        var drooled = (branch & 4) == 0 ? (pass - distracted) * rules.RoyalDrool : 0D;
                        var encouraged = (branch & 2) == 0 ? fail * rules.Encourage : 0D;
                        next[success, branch | 1] += distracted;
                        next[success, branch | 4] += drooled;
                        next[success + 1, branch] += pass - distracted - drooled;
                        next[success + 1, branch | 2] += encouraged;
                        next[success, branch] += fail - encouraged;
                    }
                }
                // Without the clear, the previous slot's mass would be added into the next slot's
                // results.
                var swap = current;
                current = next;
                next = swap;
                Array.Clear(next, 0, next.Length);
            }
            // Branch bits only tracked spent effects, so they are summed away; success counts with
            // no mass produce no outcome.
            for (var success = 0; success <= rules.Slots; success++)
            {
                var hitProbability = 0D;
                for (var branch = 0; branch < 8; branch++)
                    hitProbability += current[success, branch];
                if (hitProbability > 0D)
                    outcomes.Add(new RollOutcome
                    {
                        Successes = success,
                        Probability = hitProbability,
                        Critical = critical,
                        Justice = justice,
                    });
            }
        }

        /// <summary>
        /// Counts how many of the 100 values 0.00 to 0.99 are at or below the skill; skill 0.5
        /// passes 0 through 50, giving 0.51, and any skill of 0.99 or more gives 1.
        /// </summary>
        private static double SkillRollChance(float skill)
        {
            var passed = 0;
            for (var value = 0; value < 100; value++)
                if (value / 100F <= skill)
                    passed++;
            return passed / 100D;
        }

        /// <summary>
        /// Each outcome's probability is split into entries that add back to it, so the table
        /// carries the same total mass Roll produced.
        /// </summary>
        internal static DamageDistribution Calculate(int slots,
            IList<RollOutcome> outcomes, AttackRules attack, TargetRules target)
        {
            var result = new DamageDistribution();
            foreach (var outcome in outcomes)
            {
                if (outcome.BlackHole)
                {
                    // A black hole is recorded as damage equal to current health, which counts as
                    // a kill; splash and blocked targets get zero.
                    var holeDamage = !attack.Secondary && !target.DamageBlocked ? target.Health : 0;
                    result.Add(holeDamage, outcome.Probability, target.Health);
                    continue;
                }
                var perfect = outcome.Successes == slots;
                if (perfect)
                    result.PerfectChance += outcome.Probability;
                // A splash target takes nothing unless its condition holds: a perfect roll for
                // SplashOnPerfect, a justice roll for JusticeSplash.
                if (target.DamageBlocked || (attack.Secondary && ((attack.SplashOnPerfect && !perfect)
                    || (attack.JusticeSplash && !outcome.Justice))))
                {
                    result.Add(0, outcome.Probability, target.Health);
                    continue;
                }
                // A perfect roll cannot be evaded.
                var evasion = perfect ? 0D : target.Evasion;
                var hitChance = outcome.Probability * (1D - evasion);
                var damage = GetDamage(outcome, slots, attack, target);
                result.Add(0, outcome.Probability * evasion, target.Health);
                var affected = 0D;
                // With no effect, EffectChance is null, so affected stays zero.
                if ((!attack.RequiresPerfect || perfect) && (damage > 0 || attack.Harmless))
                    affected = hitChance * target.EffectChance.GetValueOrDefault();
                // Against a reflecting target, damaging hits record zero, except a petrifying hit
                // that does not kill: its affected share deals its damage and counts as effect,
                // the rest deals zero.
                if (target.Reflecting && damage > 0)
                {
                    if (attack.Petrify && damage < target.Health)
                    {
                        result.Add(damage, affected, target.Health);
                        result.Add(0, hitChance - affected, target.Health);
                        result.EffectChance += affected;
                    }
                    else
                        result.Add(0, hitChance, target.Health);
                }
                else
                {
                    result.Add(damage, hitChance, target.Health);
                    if (damage < target.Health)
                        result.EffectChance += affected;
                }
            }
            return result;
        }

        private static int GetDamage(RollOutcome outcome, int slots, AttackRules attack, TargetRules target)
        {
            // With 2 of 3 successes, weapon damage 20 and multiplier 1, 13.33 rounds to 13; zero
            // or less skips critical and defense entirely.
            var normal = RoundDamage((float)outcome.Successes / slots * target.WeaponDamage * attack.Multiplier);
            if (normal <= 0)
                return 0;
            // With CriticalBonus 0.5 this adds 7, since 6.5 rounds up.
            var critical = outcome.Critical ? RoundDamage(normal * attack.CriticalBonus) : 0;
            // Ignoring defense drops only positive defense, so negative defense still adds damage;
            // with RequiresPerfect it applies only on a perfect roll.
            var defense = attack.IgnoreDefense && (!attack.RequiresPerfect ||
                outcome.Successes == slots) ? Math.Min(0, target.Defense) : target.Defense;
            var frozen = RoundDamage(normal * target.FrozenMultiplier);
            // Frozen scales only the normal part: 13 + 7 - 4 defense gives 16; physical damage is
            // capped at 1000 and no result goes below 0.
            var damage = frozen + critical - defense;
            return Math.Max(0, Math.Min(target.Physical ? 1000 : int.MaxValue, damage));
        }

        /// <summary>
        /// Maps final damage to summed probability, kept sorted from low to high damage.
        /// </summary>
        internal readonly SortedDictionary<int, double> Damage =
            new SortedDictionary<int, double>();

        private void Add(int damage, double probability, int health)
        {
            if (probability <= 0D)
                return;
            double current;
            // A missing key leaves current at 0, so a new damage value starts from its own
            // probability.
            Damage.TryGetValue(damage, out current);
            Damage[damage] = current + probability;
            ExpectedDamage += damage * probability;
            // Exactly enough damage is enough to kill the enemy.
            if (damage >= health)
                KillChance += probability;
        }

        internal static double ClampProbability(double probability)
        {
            return Math.Max(0D, Math.Min(1D, probability));
        }

        // Rounds half away from zero.
        private static int RoundDamage(float value)
        {
            // The cast truncates toward zero, so adding half first rounds: 13.33 becomes 13, 6.5
            // becomes 7, -6.5 becomes -7.
            return (int)(value + (value > 0F ? 0.5F : -0.5F));
        }
    }
}
