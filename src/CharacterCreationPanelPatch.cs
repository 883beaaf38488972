using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Outerward
{
    /// <summary>
    /// Helpers that keep the hair selections within the lists of the race now picked in the skin
    /// selector.
    /// </summary>
    public static class CharacterCreationPanelExtensions
    {
        public static void RefreshHairIndex(this CharacterCreationPanel __instance)
        {
            // The skin selector holds race ids, because StartInit fills its content with the
            // modRaces keys.
            string raceId = __instance.m_skinSelector.m_stringSelector.Value;
            RaceData race = ModdedCharacterVisualData.GetRace(raceId);
            // When the race gives no hair list for this gender, the vanilla preset hairs set the
            // limit.
            var hairs = race.GetParts(RaceData.BodyPart.Hair, __instance.m_gender) ?? CharacterManager.m_characterVisualsPresets.Hairs.ToList();
            __instance.m_hairStyleSelector.MaxLimit = hairs.Count;
            // Clamp to the last entry when the old index is past the new list. The selector value
            // is index + 1; for example, 5 hairs and index 7 give index 4 and selector 5. An empty
            // list gives index -1 and selector 0.
            if (__instance.m_hairStyleIndex >= __instance.m_hairStyleSelector.MaxLimit)
            {
                __instance.m_hairStyleIndex = __instance.m_hairStyleSelector.MaxLimit - 1;
                __instance.m_hairStyleSelector.SetValue(__instance.m_hairStyleIndex + 1);
            }
        }

        public static void RefreshHairColorIndex(this CharacterCreationPanel __instance)
        {
            string raceId = __instance.m_skinSelector.m_stringSelector.Value;
            RaceData race = ModdedCharacterVisualData.GetRace(raceId);
            // Same rule as RefreshHairIndex, with the race's hair colour materials and the vanilla
            // HairMaterials as the fallback.
            var mats = race.GetParts<Material>(RaceData.BodyPart.HairColor, __instance.m_gender)?.ToArray() ?? CharacterManager.m_characterVisualsPresets.HairMaterials;
            __instance.m_hairColorSelector.MaxLimit = mats.Length;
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
        /// Replaces RefreshCharPreview fully, since returning false skips the original. Head and
        /// hair are loaded by race id instead of by skin index.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("RefreshCharPreview")]
        public static bool RefreshCharPreview(CharacterCreationPanel __instance)
        {
            // The request flag is cleared first, so this rebuild counts as the pending preview
            // refresh.
            __instance.m_refreshPreviewWanted = false;
            __instance.m_characterVisuals.ResetDataCharacterCreation();

            // This is where the magic happens
            string raceId = __instance.m_skinSelector.m_stringSelector.Value;
            __instance.m_characterVisuals.LoadCharacterCreationHead(raceId, (int)__instance.m_gender, __instance.m_headVariationIndex);
            __instance.m_characterVisuals.LoadCharacterCreationHair(raceId, (int)__instance.m_gender, __instance.m_hairStyleIndex, __instance.m_hairColorIndex);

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
        /// Replaces RefreshHeadIndex. It uses the race's head list, falls back to the vanilla
        /// MHeadsBlack count, and clamps the same way as the hair helpers.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("RefreshHeadIndex")]
        public static bool RefreshHeadIndex(CharacterCreationPanel __instance)
        {
            string raceId = __instance.m_skinSelector.m_stringSelector.Value;
            RaceData race = ModdedCharacterVisualData.GetRace(raceId);

            var heads = race.GetParts(RaceData.BodyPart.Head, __instance.m_gender) ?? CharacterManager.m_characterVisualsPresets.MHeadsBlack.ToList();
            __instance.m_faceSelector.MaxLimit = heads.Count;
            if (__instance.m_headVariationIndex >= __instance.m_faceSelector.MaxLimit)
            {
                __instance.m_headVariationIndex = __instance.m_faceSelector.MaxLimit - 1;
                __instance.m_faceSelector.SetValue(__instance.m_headVariationIndex + 1);
            }

            return false;
        }

        [HarmonyPostfix]
        [HarmonyPatch("StartInit")]
        public static void StartInit(CharacterCreationPanel __instance)
        {
            // MaxLimit comes from RacesByIndex, while the content comes from the modRaces keys.
            // Both need the same number of entries for every race to be reachable.
            int totalRaces = CharacterManager.CharacterVisualsPresets.GetTotalRaces();
            // Use our new race data.
            __instance.m_skinSelector.m_stringSelector.m_content = ModdedCharacterVisualData.modRaces.Keys.ToArray();
            __instance.m_skinSelector.MaxLimit = totalRaces;
        }

        /// <summary>
        /// Runs after the original handler, so the stored index is re-clamped to the current race's
        /// list.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch("OnHairStyleChanged")]
        public static void OnHairStyleChanged(CharacterCreationPanel __instance, int _index)
        {
            __instance.RefreshHairIndex();
        }

        [HarmonyPostfix]
        [HarmonyPatch("OnHairColorChanged")]
        public static void OnHairColorChanged(CharacterCreationPanel __instance, int _index)
        {
            __instance.RefreshHairColorIndex();
        }

        /// <summary>
        /// One postfix serves both OnSkinChanged and OnSexeChanged. A new race or gender changes
        /// the list sizes, so both hair indexes are re-clamped.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch("OnSkinChanged")]
        [HarmonyPatch("OnSexeChanged")]
        public static void OnCharChanged(CharacterCreationPanel __instance, int _index)
        {
            // when we switch models or skin type, reset hair index.
            __instance.RefreshHairIndex();
            __instance.RefreshHairColorIndex();
        }

        /// <summary>
        /// Replaces OnConfirmSave so the new save stores ModdedCharacterVisualData with the
        /// selected race id.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("OnConfirmSave")]
        public static bool OnConfirmSave(CharacterCreationPanel __instance)
        {
            // Since we overwrite default skins, we won't need to use OnSkinChanged as well.
            __instance.m_creationConfirmed = true;
            CharacterSave characterSave = SaveManager.Instance.CreateNewCharacterSave(true);
            characterSave.PSave.Name = __instance.m_charName;

            // Use modded version to track raceGUID
            ModdedCharacterVisualData visualData = new ModdedCharacterVisualData 
            {
                Gender = __instance.m_gender,
                RaceGUID = __instance.m_skinSelector.m_stringSelector.Value,
                SkinIndex = __instance.m_skinColorIndex,
                HeadVariationIndex = __instance.m_headVariationIndex,
                HairColorIndex = __instance.m_hairColorIndex,
                HairStyleIndex = __instance.m_hairStyleIndex,
            };

            // VisualData must be assigned before the legacy loop, because that loop may overwrite
            // SkinIndex on it.
            characterSave.PSave.VisualData = visualData;
            characterSave.PSave.Food = 800f;
            characterSave.PSave.Drink = 800f;
            characterSave.PSave.HardcoreMode = CharacterManager.Instance.HardcoreMode;

            if (__instance.m_legacy != null)
            {
                List<LegacyChestData> list = [];

                for (int i = 0; i < __instance.m_legacy.LegacyChestSave.LegacyChestList.Count; i++)
                {
                    // SkinIndex -999 is also the lowest value GetNormalized keeps.
                    list.Add(LegacyChestData.InheritLegacy(__instance.m_legacy.LegacyChestSave.LegacyChestList[i]));
                    // force default skin
                    if (list[list.Count - 1].StoredItemID == 4000220)
                        characterSave.PSave.VisualData.SkinIndex = -999;
                }

                // No inherited chests gives null rather than an empty list.
                characterSave.PSave.PendingLegacyData = (list.Count > 0) ? list : null;
            }
            // Hand the finished save to the panel's listeners, as the skipped original would.
            __instance.onSaveSelected.Invoke(characterSave);
            return false;
        }

    }
}
