/*
 * Packs modded visual data into the network string. Data counts as modded when its SkinIndex is
 * -1; its indices are then clamped into a RaceInfo, whose text form is encoded in place of the
 * game's own format.
 */
using HarmonyLib;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

namespace Outerward
{
    // Represents a modified character visual preset
    public struct RaceInfo
    {
        public int hairStyle;
        public int hairColor;
        public int skinIndex;
        public int faceIndex;
        public int raceGUID;
        public Character.Gender gender;

        /// <summary>
        /// Fields are written in this fixed order, each followed by ';'. Gender 1, style 3, colour
        /// 2, skin -1, face 0 and guid 0 give "1;3;2;-1;0;0;".
        /// </summary>
        public override string ToString()
        {
            // Since this will never be constructed for vanilla races, we can mutate these values.
            // Fields are written as integers, each followed by a semicolon, in the order gender,
            // hair style, hair colour, skin, face, race. For example, gender 0, style 3, colour 2,
            // skin -1, face 1 and race 5 give "0;3;2;-1;1;5;".
            string result = ((int)gender).ToString() + ";" +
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
            // Clamping keeps each index in a fixed range. A style of 20 becomes 14 and a face of 3
            // becomes 1, while a skin index of -1 passes through unchanged.
            // Each index is clamped: style 0–14, colour 0–10, skin -999–2, face 0–1. For example,
            // HairStyleIndex 20 becomes 14. raceGUID is not set here and stays 0.
            RaceInfo info = new()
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

    [HarmonyPatch(typeof(CharacterVisualData))]
    public static class CharacterVisualDataPatches
    {
        [HarmonyPatch(nameof(CharacterVisualData.ToNetworkData))]
        [HarmonyPrefix]
        public static bool ToNetworkData(CharacterVisualData __instance, ref string __result)
        {
            // Data without the -1 skin marker falls through to the original serialisation.
            // Non-modded data runs the vanilla ToNetworkData unchanged.
            if (!__instance.isModded())
                return true;

            RaceInfo normalized = __instance.GetNormalized();
            // The network string is the RaceInfo text passed through Encryptor.EncodeString.
            __result = Encryptor.EncodeString(normalized.ToString());

            return false;
        }
    }
}
