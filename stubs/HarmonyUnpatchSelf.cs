// Stand-in for one member of the Harmony that BepInEx ships: Lib.Harmony has no UnpatchSelf.
namespace HarmonyLib
{
    public static class HarmonyUnpatchSelf
    {
        /// <summary>
        /// Removes only the patches made under this instance's own id.
        /// </summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
