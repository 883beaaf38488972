/*
 * Sets a save record's visual data from the source character. Modded data is copied with the
 * modded copy constructor; any other type is converted through FromVanillaData, so the record
 * always holds a modded object.
 */
using HarmonyLib;
using System;

namespace Outerward
{
    [HarmonyPatch(typeof(CharacterSaveData))]
    public static class CharacterSaveDataPatch
    {
        [HarmonyPatch(MethodType.Constructor, new Type[] { typeof(Character) })]
        [HarmonyPostfix]
        public static void Constructor(CharacterSaveData __instance, Character _char)
        {
            // We want specifically modded visual data if we have it, so we can preserve the RaceGUID.
            ModdedCharacterVisualData savevisual;
            // Modded data is copied with the modded copy constructor, which keeps RaceGUID; any
            // other data is converted from vanilla.
            if (_char.VisualData.GetType() == typeof(ModdedCharacterVisualData))
                savevisual = new ModdedCharacterVisualData(_char.VisualData as ModdedCharacterVisualData);
            else
                savevisual = ModdedCharacterVisualData.FromVanillaData(_char.VisualData);

            // This overwrites whatever the original constructor put in VisualData.
            __instance.VisualData = savevisual;
        }
    }
}
