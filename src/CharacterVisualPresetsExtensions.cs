/*
 * Reports the race count from ModdedCharacterVisualData.RacesByIndex; the presets instance it
 * extends is ignored.
 */
using UnityEngine;

namespace Outerward
{
    // This gives us an easy extension method for retrieving the number of total races loaded.
    public static class CharacterVisualPresetsExtensions
    {
        public static int GetTotalRaces(this CharacterVisualsPresets __instance)
        {
            // The presets instance is unused; the count is RacesByIndex's size.
            return ModdedCharacterVisualData.RacesByIndex.Count;
        }
    }
}
