/*
 * After every read of the visual presets getter, runs OuterwardPlugin.InitializeDefaultRaces for
 * as long as ResourceLoaded reports false.
 */
using HarmonyLib;
using UnityEngine;

namespace Outerward
{
    // cant use the getter directly
    [HarmonyPatch(typeof(CharacterManager), nameof(CharacterManager.CharacterVisualsPresets), MethodType.Getter)]
    public static class CharacterManager_CharacterVisualsPresets
    {
        [HarmonyPostfix]
        public static void Postfix(CharacterManager __instance)
        {
            if (!OuterwardPlugin.ResourceLoaded)
                OuterwardPlugin.InitializeDefaultRaces();
        }
    }
}
