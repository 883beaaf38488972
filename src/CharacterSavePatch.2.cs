using HarmonyLib;

namespace Outerward
{

    [HarmonyPatch(typeof(CharacterSave))]
    public static class CharacterSavePatch
    {
        [HarmonyPostfix]
        [HarmonyPatch("PrepareSave")]
        public static void PrepareSave(CharacterSave __instance)
        {
            // Only exact vanilla data is replaced, so data already modded is saved unchanged.
            if (__instance.PSave.VisualData.GetType() == typeof(CharacterVisualData))
            {
                // The replacement is rebuilt from the live character found by UID, not from the
                // saved copy, so that character must exist.
                Character character = CharacterManager.Instance.GetCharacter(__instance.PSave.UID);
                CharacterVisualData oldData = __instance.PSave.VisualData;
                ModdedCharacterVisualData visualData = new ModdedCharacterVisualData(character.VisualData);

                __instance.PSave.VisualData = visualData;
            }
        }
    }
}
