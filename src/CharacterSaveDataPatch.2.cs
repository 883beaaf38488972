using HarmonyLib;

namespace Outerward
{
    [HarmonyPatch(typeof(CharacterSaveData))]
    public static class CharacterSaveDataPatch
    {
        [HarmonyPatch(MethodType.Constructor, [typeof(Character)])]
        public static void Constructor(CharacterSaveData __instance, Character _char)
        {
            // We want specifically modded visual data if we have it, so we can preserve the RaceGUID.
            ModdedCharacterVisualData instance;
            // Modded data is copied with the modded copy constructor, which keeps RaceGUID; any
            // other data is converted from vanilla.
            if (_char.VisualData.GetType() == typeof(ModdedCharacterVisualData)) 
                instance = new ModdedCharacterVisualData(_char.VisualData as ModdedCharacterVisualData);
            else 
                instance = ModdedCharacterVisualData.FromVanillaData(_char.VisualData);
            // This overwrites whatever the original constructor put in VisualData.
            __instance.VisualData = instance;
        }
    }
}
