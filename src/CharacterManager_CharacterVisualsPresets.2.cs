using HarmonyLib;

namespace Outerward
{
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
