/*
 * Reports the race count from ModdedCharacterVisualData.RacesByIndex; the presets instance it
 * extends is ignored.
 */
using UnityEngine;

namespace Outerward
{
    public static class CharacterVisualPresetsExtensions
    {
        public static int GetTotalRaces(this CharacterVisualsPresets __instance)
        {
            return ModdedCharacterVisualData.RacesByIndex.Count;
        }
    }
}
