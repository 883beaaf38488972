/*
 * After PrepareSave runs, visual data that is still of the exact vanilla type is replaced with a
 * modded copy. The copy is made from the live character's visual data, which is looked up through
 * CharacterManager by the save's UID.
 */
using HarmonyLib;

namespace Outerward
{
    [HarmonyPatch(typeof(CharacterSave))]
    public static class CharacterSavePatch
    {
        [HarmonyPatch(nameof(CharacterSave.PrepareSave))]
        [HarmonyPostfix]
        public static void PrepareSave(CharacterSave __instance)
        {
            // if for some reason the character visual data isnt using the moddified one, useful for disabling the mod too
            // Only exact vanilla data is replaced, so data already modded is saved unchanged.
            if (__instance.PSave.VisualData.GetType() == typeof(CharacterVisualData))
            {
                // The replacement is rebuilt from the live character found by UID, not from the
                // saved copy, so that character must exist.
                var character = CharacterManager.Instance.GetCharacter(__instance.PSave.UID);
                __instance.PSave.VisualData = new ModdedCharacterVisualData(character.VisualData);
            }
        }
    }
}
