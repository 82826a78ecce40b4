namespace FtkDamagePreview
{
    // Inputs gathered from the normal combat calculations.
    internal sealed class RollRules
    {
        internal int Slots;
        internal int Focus;
        internal float Skill;
        internal bool Illuminated, Darkness, Shocked;
        internal float Critical, CalledShot, Justice, BlackHole;
        internal double Encourage, Distract, RoyalDrool;
    }

    // Enemy values needed after one roll outcome is known.
    internal sealed class TargetRules
    {
        internal int Health;
        internal int WeaponDamage;
        internal int Defense;
        internal bool Physical;
        internal double Evasion;
        internal bool DamageBlocked, Reflecting;
        /// <summary>
        /// One leaves damage unchanged; only frozen enemies get the game's frozen percentage.
        /// </summary>
        internal float FrozenMultiplier = 1F;
        /// <summary>
        /// Null means the attack has no status effect; zero means this enemy is immune.
        /// </summary>
        internal double? EffectChance;
    }
}
