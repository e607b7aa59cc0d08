// Stand-in for HarmonyX's Harmony.UnpatchSelf, which BepInEx's Harmony has and Lib.Harmony 2.4.3 lacks
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony h) => h.UnpatchAll(h.Id);
    }
}
