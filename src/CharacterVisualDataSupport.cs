using UnityEngine;

namespace Outerward
{
    // Represents a modified character visual preset
    public struct RaceInfo
    {
        public int hairStyle, hairColor, skinIndex, faceIndex, raceGUID;
        public Character.Gender gender;

        /// <summary>
        /// Fields are written in this fixed order, each followed by ';'. Gender 1, style 3, colour
        /// 2, skin -1, face 0 and guid 0 give "1;3;2;-1;0;0;".
        /// </summary>
        public override string ToString()
        {
            // Since this will never be constructed for vanilla races, we can mutate these values.
            string result =
                ((int)gender).ToString() + ";" +
                hairStyle.ToString() + ";" +
                hairColor.ToString() + ";" +
                skinIndex.ToString() + ";" +
                faceIndex.ToString() + ";" +
                raceGUID.ToString() + ";";
            return result;
        }
    }

    // I wish I could do this normally..
    public static class CharacterVisualDataExtensions
    {
        /// <summary>
        /// True only for SkinIndex exactly -1; vanilla indexes and -999 count as not modded.
        /// </summary>
        public static bool isModded(this CharacterVisualData __instance)
        {
            // default is -1 for my mod.
            return __instance.SkinIndex == -1;
        }

        // Just get the values we need with normalized values
        public static RaceInfo GetNormalized(this CharacterVisualData __instance)
        {
            // Each index is clamped: style 0–14, colour 0–10, skin -999–2, face 0–1. For example,
            // HairStyleIndex 20 becomes 14. raceGUID is not set here and stays 0.
            RaceInfo info = new RaceInfo
            {
                hairStyle = Mathf.Clamp(__instance.HairStyleIndex, 0, 14), 
                hairColor = Mathf.Clamp(__instance.HairColorIndex, 0, 10),
                skinIndex = Mathf.Clamp(__instance.SkinIndex, -999, 2),
                faceIndex = Mathf.Clamp(__instance.HeadVariationIndex, 0, 1),
                gender = __instance.Gender
            };

            return info;
        }
    }
}
