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
        /// <summary>
        /// Runs after every read of the presets getter. The ResourceLoaded check is all that keeps
        /// race setup from repeating.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(CharacterManager __instance)
        {
            // do our post; after resources are loaded, and after it sets default values
            // On first load, this will fully initialize the game.
            if (!OuterwardPlugin.ResourceLoaded)
                OuterwardPlugin.InitializeDefaultRaces();
        }
    }
}
