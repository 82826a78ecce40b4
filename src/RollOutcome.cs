/*
 * Holds one roll result: a success count, its probability and three flags.
 */
namespace FtkDamagePreview
{
    internal struct RollOutcome
    {
        internal int Successes;
        internal double Probability;
        internal bool Critical;
        internal bool Justice;
        internal bool BlackHole;
    }
}
