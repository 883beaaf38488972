/*
 * Turns the character-creation skin selector into a race selector and routes the panel's preview
 * and save through race data. Every method reads the selected race name from the skin selector's
 * string value. The head, hair style and hair colour limits are resized to the lists that race
 * provides, with vanilla presets used when the race returns none. Previews load race heads and
 * hair, and confirming builds the new save with modded visual data holding that race name.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Outerward
{
    /// <summary>
    /// Helpers that keep the hair selections within the lists of the race now picked in the skin
    /// selector.
    /// </summary>
    public static class CharacterCreationPanelExtensions
    {
        /// <summary>
        /// Resizes the hair-style selector to the hair list for the current race and gender, or to
        /// the vanilla list when the race is unknown or GetParts returns null, then pulls an out-of-range index back to
        /// the last valid one. Example: with 6 styles and index 8, MaxLimit becomes 6, the index
        /// becomes 5 and the selector is set to 6, one above the zero-based index. An empty list
        /// gives index -1 and selector value 0.
        /// </summary>
        public static void RefreshHairIndex(this CharacterCreationPanel __instance)
        {
            // The skin selector holds race ids, because StartInit fills its content with the
            // modRaces keys.
            string newRace = __instance.m_skinSelector.m_stringSelector.Value;
            RaceData race = ModdedCharacterVisualData.GetRace(newRace);

            // get the correct list depending on the race
            // When the race gives no hair list for this gender, the vanilla preset hairs set the
            // limit.
            var targetList = race?.GetParts(RaceData.BodyPart.Hair, __instance.m_gender) ?? CharacterManager.m_characterVisualsPresets.Hairs.ToList();

            // refresh hair index depending on race
            // Clamp to the last entry when the old index is past the new list. The selector value
            // is index + 1; for example, 5 hairs and index 7 give index 4 and selector 5. An empty
            // list gives index -1 and selector 0.
            __instance.m_hairStyleSelector.MaxLimit = targetList.Count;

            if (__instance.m_hairStyleIndex >= __instance.m_hairStyleSelector.MaxLimit)
            {
                __instance.m_hairStyleIndex = __instance.m_hairStyleSelector.MaxLimit - 1;
                __instance.m_hairStyleSelector.SetValue(__instance.m_hairStyleIndex + 1);
            }
        }

        /// <summary>
        /// Resizes the same way as RefreshHairIndex, but for hair colour materials. The race list
        /// is turned into an array so that both sources share one type, and the vanilla
        /// HairMaterials array is used when the race gives none.
        /// </summary>
        public static void RefreshHairColorIndex(this CharacterCreationPanel __instance)
        {
            string newRace = __instance.m_skinSelector.m_stringSelector.Value;
            RaceData race = ModdedCharacterVisualData.GetRace(newRace);

            // get the correct array depending on the race
            // Same rule as RefreshHairIndex, with the race's hair colour materials and the vanilla
            // HairMaterials as the fallback.
            Material[] targetArray = race?.GetParts<Material>(RaceData.BodyPart.HairColor, __instance.m_gender)?.ToArray() ?? CharacterManager.m_characterVisualsPresets.HairMaterials;

            // refresh hair color index depending on race
            __instance.m_hairColorSelector.MaxLimit = targetArray.Length;

            if (__instance.m_hairColorIndex >= __instance.m_hairColorSelector.MaxLimit)
            {
                __instance.m_hairColorIndex = __instance.m_hairColorSelector.MaxLimit - 1;
                __instance.m_hairColorSelector.SetValue(__instance.m_hairColorIndex + 1);
            }
        }
    }

    [HarmonyPatch(typeof(CharacterCreationPanel))]
    public static class CharacterCreationPanelPatch
    {
        /// <summary>
        /// Replaces the original preview refresh by returning false, so the head and hair are
        /// loaded through the race-aware overloads, keyed by race name instead of skin index. Only
        /// the gear body matching the gender is left active, and SetActive is called only when the
        /// state actually differs.
        /// </summary>
        [HarmonyPatch(nameof(CharacterCreationPanel.RefreshCharPreview))]
        [HarmonyPrefix]
        public static bool RefreshCharPreview(CharacterCreationPanel __instance)
        {
            // The request flag is cleared first, so this rebuild counts as the pending preview
            // refresh.
            __instance.m_refreshPreviewWanted = false;
            __instance.m_characterVisuals.ResetDataCharacterCreation();

            // This is where the magic happens
            string newRace = __instance.m_skinSelector.m_stringSelector.Value;

            __instance.m_characterVisuals.LoadCharacterCreationHead(newRace, (int)__instance.m_gender, __instance.m_headVariationIndex);
            __instance.m_characterVisuals.LoadCharacterCreationHair(newRace, (int)__instance.m_gender, __instance.m_hairStyleIndex, __instance.m_hairColorIndex);

            bool isMale = __instance.m_gender == Character.Gender.Male;

            // Only toggle when the state differs from the wanted one, so unchanged gear bodies are
            // not re-enabled.
            if (__instance.m_gearBodyMale.gameObject.activeSelf != isMale)
                __instance.m_gearBodyMale.gameObject.SetActive(isMale);

            if (__instance.m_gearBodyFemale.gameObject.activeSelf != !isMale)
                __instance.m_gearBodyFemale.gameObject.SetActive(!isMale);

            return false;
        }

        /// <summary>
        /// Replaces the original. The head limit comes from the race's head list for the gender, or
        /// from the vanilla MHeadsBlack list when the race has none, and the index is pulled back
        /// the same way as for hair.
        /// </summary>
        [HarmonyPatch(nameof(CharacterCreationPanel.RefreshHeadIndex))]
        [HarmonyPrefix]
        public static bool RefreshHeadIndex(CharacterCreationPanel __instance)
        {
            string newRace = __instance.m_skinSelector.m_stringSelector.Value;
            RaceData race = ModdedCharacterVisualData.GetRace(newRace);

            // get the correct list depending on the race
            var targetList = race?.GetParts(RaceData.BodyPart.Head, __instance.m_gender) ?? CharacterManager.m_characterVisualsPresets.MHeadsBlack.ToList();

            // refresh head index depending on race
            __instance.m_faceSelector.MaxLimit = targetList.Count;

            if (__instance.m_headVariationIndex >= __instance.m_faceSelector.MaxLimit)
            {
                __instance.m_headVariationIndex = __instance.m_faceSelector.MaxLimit - 1;
                __instance.m_faceSelector.SetValue(__instance.m_headVariationIndex + 1);
            }

            return false;
        }

        [HarmonyPatch(nameof(CharacterCreationPanel.StartInit))]
        [HarmonyPostfix]
        public static void StartInit(CharacterCreationPanel __instance)
        {
            // The selector's names come from modRaces, while its limit comes from RacesByIndex.
            // The two collections need the same number of entries for every selector position to
            // have a name.
            int racesCount = CharacterManager.CharacterVisualsPresets.GetTotalRaces();

            // add races count and a custom name for it
            // Use our new race data.
            __instance.m_skinSelector.m_stringSelector.m_content = ModdedCharacterVisualData.modRaces.Keys.ToArray();
            __instance.m_skinSelector.MaxLimit = racesCount;
        }

        /// <summary>
        /// Runs after the original handler, so the stored index is re-clamped to the current race's
        /// list.
        /// </summary>
        [HarmonyPatch(nameof(CharacterCreationPanel.OnHairStyleChanged))]
        [HarmonyPostfix]
        public static void OnHairStyleChanged(CharacterCreationPanel __instance, int _index)
        {
            __instance.RefreshHairIndex();
        }

        [HarmonyPatch(nameof(CharacterCreationPanel.OnHairColorChanged))]
        [HarmonyPostfix]
        public static void OnHairColorChanged(CharacterCreationPanel __instance, int _index)
        {
            __instance.RefreshHairColorIndex();
        }

        /// <summary>
        /// Hooked on both skin and gender changes, because either one changes which hair and colour
        /// lists apply.
        /// </summary>
        [HarmonyPatch(nameof(CharacterCreationPanel.OnSexeChanged))]
        [HarmonyPostfix]
        public static void OnCharChanged(CharacterCreationPanel __instance, int _index)
        {
            // when we switch models or skin type, reset hair index.
            __instance.RefreshHairIndex();
            __instance.RefreshHairColorIndex();
        }

        // Harmony keeps one target per patch method, so the skin change gets its own postfix.
        [HarmonyPatch(nameof(CharacterCreationPanel.OnSkinChanged))]
        [HarmonyPostfix]
        public static void OnSkinChanged(CharacterCreationPanel __instance, int _index)
        {
            OnCharChanged(__instance, _index);
        }

        /// <summary>
        /// Replaces OnConfirmSave so the new save stores ModdedCharacterVisualData with the
        /// selected race id.
        /// </summary>
        [HarmonyPatch(nameof(CharacterCreationPanel.OnConfirmSave))]
        [HarmonyPrefix]
        public static bool OnConfirmSave(CharacterCreationPanel __instance)
        {
            // Since we overwrite default skins, we won't need to use OnSkinChanged as well.
            __instance.m_creationConfirmed = true;
            CharacterSave characterSave = SaveManager.Instance.CreateNewCharacterSave();
            characterSave.PSave.Name = __instance.m_charName;

            // Use modded version to track raceGUID
            var visualData = new ModdedCharacterVisualData();
            visualData.Gender = __instance.m_gender;
            visualData.RaceGUID = __instance.m_skinSelector.m_stringSelector.Value;
            visualData.SkinIndex = __instance.m_skinColorIndex;
            visualData.HeadVariationIndex = __instance.m_headVariationIndex;
            visualData.HairColorIndex = __instance.m_hairColorIndex;
            visualData.HairStyleIndex = __instance.m_hairStyleIndex;

            // VisualData must be assigned before the legacy loop, because that loop may overwrite
            // SkinIndex on it.
            characterSave.PSave.VisualData = visualData;
            characterSave.PSave.Food = 800f;
            characterSave.PSave.Drink = 800f;
            characterSave.PSave.HardcoreMode = CharacterManager.Instance.HardcoreMode;
            if (__instance.m_legacy != null)
            {
                List<LegacyChestData> list = new();
                for (int i = 0; i < __instance.m_legacy.LegacyChestSave.LegacyChestList.Count; i++)
                {
                    list.Add(LegacyChestData.InheritLegacy(__instance.m_legacy.LegacyChestSave.LegacyChestList[i]));
                    // This runs after SkinIndex was copied from the panel, so an inherited chest
                    // storing item 4000220 overrides the chosen skin index with -999.
                    // SkinIndex -999 is also the lowest value GetNormalized keeps.
                    // force default skin
                    if (list[list.Count - 1].StoredItemID == 4000220)
                        characterSave.PSave.VisualData.SkinIndex = -999; 
                }

                // An empty inherited list is stored as null rather than as an empty list.
                characterSave.PSave.PendingLegacyData = (list.Count > 0 ? list : null);
            }
            // Hand the finished save to the panel's listeners, as the skipped original would.
            __instance.onSaveSelected.Invoke(characterSave);
            return false;
        }
    }
}
