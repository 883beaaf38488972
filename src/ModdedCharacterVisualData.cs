/*
 * Visual data that also names the character's race. The registered races are kept here, by id for
 * the selector's names and by index in selector order; both always hold the same races.
 */
using System.Collections.Generic;

namespace Outerward
{
    public class ModdedCharacterVisualData : CharacterVisualData
    {
        public static Dictionary<string, RaceData> modRaces = new();
        public static List<RaceData> RacesByIndex = new();

        public string RaceGUID;

        // SkinIndex -1 marks the data as modded (see isModded).
        public ModdedCharacterVisualData()
        {
            SkinIndex = -1;
        }

        // Same signature as the game's copy constructor, which the LoadCharSave transpiler swaps for this one.
        public ModdedCharacterVisualData(CharacterVisualData data) : base(data)
        {
            if (data is ModdedCharacterVisualData modded)
                RaceGUID = modded.RaceGUID;
        }

        public ModdedCharacterVisualData(ModdedCharacterVisualData data) : this((CharacterVisualData)data)
        {
        }

        /// <summary>
        /// Names the default race of the vanilla skin index and marks the data as modded. A skin
        /// index outside the races, such as -999, is kept and names no race.
        /// </summary>
        public static ModdedCharacterVisualData FromVanillaData(CharacterVisualData data)
        {
            ModdedCharacterVisualData modded = new ModdedCharacterVisualData(data);
            if (data.SkinIndex >= 0 && data.SkinIndex < RacesByIndex.Count)
            {
                modded.RaceGUID = RacesByIndex[data.SkinIndex].RaceGUID;
                modded.SkinIndex = -1;
            }
            return modded;
        }

        public static RaceData GetRace(string raceGUID)
        {
            return raceGUID != null && modRaces.TryGetValue(raceGUID, out RaceData race) ? race : null;
        }

        public static void AddRace(RaceData race)
        {
            modRaces.Add(race.RaceGUID, race);
            RacesByIndex.Add(race);
        }
    }
}
