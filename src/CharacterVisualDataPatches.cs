using HarmonyLib;

namespace Outerward
{


    [HarmonyPatch(typeof(CharacterVisualData))]
    public static class CharacterVisualDataPatches
    {
        [HarmonyPrefix]
        [HarmonyPatch("ToNetworkData")]
        public static bool ToNetworkData(CharacterVisualData __instance, ref string __result)
        {
            // Non-modded data runs the vanilla ToNetworkData unchanged.
            if (!__instance.isModded()) return true;

            RaceInfo normalized = __instance.GetNormalized();
            // The network string is the RaceInfo text passed through Encryptor.EncodeString.
            __result = Encryptor.EncodeString(normalized.ToString());

            return false;
        }
    }
}
