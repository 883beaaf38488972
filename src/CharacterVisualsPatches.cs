/*
 * Redirects the game's default-visual logic to race parts when a character's visual data is
 * ModdedCharacterVisualData with a known race; otherwise it lets the original methods run.
 * InitDefaultVisuals decides which data type the character holds, and the presets getter picks the
 * skin material once. The head, body and feet loaders instantiate the race's parts,
 * ApplySkinMaterial swaps in the race skin, and ActivateDefaultVisuals controls whether default
 * parts stay visible when gear is equipped. Most patches are prefixes that return false to skip
 * the original once they have handled the call.
 */
using HarmonyLib;
using System;
using System.Linq;
using UnityEngine;

namespace Outerward
{
    [HarmonyPatch(typeof(CharacterVisuals))]
    public static partial class CharacterVisualsPatches
    {
        /// <summary>
        /// Replaces the getter entirely. Presets and the skin material are resolved only while
        /// m_visualsPresets is null and UseDefaultVisuals is set, so the skin chosen on that first
        /// read stays for the life of the object. Otherwise the stored field is returned as is,
        /// which may be null.
        /// Always returns m_visualsPresets and only fills it when it is null and UseDefaultVisuals
        /// is set. Modded data with an unknown race leaves m_skinMat unchanged.
        /// </summary>
        [HarmonyPatch(nameof(CharacterVisuals.VisualPresets), MethodType.Getter)]
        [HarmonyPrefix]
        public static bool GetVisualPresets(CharacterVisuals __instance, ref CharacterVisualsPresets __result)
        {
            // If visual presets is null and we use default body,
            if (__instance.m_visualsPresets == null && __instance.UseDefaultVisuals)
            {
                __instance.m_visualsPresets = CharacterManager.CharacterVisualsPresets;
                // m_skinMat Set to our new skin.

                ModdedCharacterVisualData modVisuals = __instance.VisualData as ModdedCharacterVisualData;
                if (modVisuals != null)
                {
                    // A modded race that cannot be found leaves m_skinMat untouched.
                    RaceData currentRace = ModdedCharacterVisualData.GetRace(modVisuals.RaceGUID);
                    if (currentRace != null)
                        __instance.m_skinMat = currentRace.GetRaceMaterial(modVisuals.Gender);
                }
                else
                {
                    // Vanilla data picks the gendered skin array by SkinIndex; for example, a
                    // female with SkinIndex 2 gets FSkins[2].
                    __instance.m_skinMat = __instance.VisualData.Gender == Character.Gender.Male ?
                        __instance.m_visualsPresets.MSkins[__instance.VisualData.SkinIndex] :
                        __instance.m_visualsPresets.FSkins[__instance.VisualData.SkinIndex];
                }
            }

            __result = __instance.m_visualsPresets;
            return false;
        }

        /// <summary>
        /// Loads the race head for the gender and head variation in place of the vanilla default
        /// head. It then hides the previous Head object and points Head at the new one.
        /// Falls back to the original when the race is unknown, when no default head should load,
        /// or when instantiation gives nothing.
        /// </summary>
        [HarmonyPatch(nameof(CharacterVisuals.LoadDefaultHead))]
        [HarmonyPrefix]
        public static bool LoadDefaultHead(CharacterVisuals __instance)
        {
            // use the default armor for head
            ModdedCharacterVisualData modData = __instance.VisualData as ModdedCharacterVisualData;
            if (modData != null)
            {
                RaceData race = ModdedCharacterVisualData.GetRace(modData.RaceGUID);

                // This shouldn't be needed...
                // invalid race (dont want to fuck anything up)
                bool isValidRace = (race == null);
                // The flag is true when no race was found, and the return value reuses it. A
                // missing race returns true, so the original runs. A found race with
                // ShouldLoadDefaultHead false returns false, so no default head is loaded at all.
                if (isValidRace || !__instance.ShouldLoadDefaultHead())
                    return isValidRace;

                // Edits.
                Transform transform = __instance.InstantiateVisuals(race.GetPart(RaceData.BodyPart.Head, modData.Gender, modData.HeadVariationIndex).transform, null);
                // If instantiation yields nothing, execution reaches the final return true and the
                // vanilla head is loaded instead.
                if (transform)
                {
                    transform.SetParent(__instance.transform, false);
                    transform.ResetLocal();
                    __instance.DefaultHeadVisuals = transform.GetComponent<ArmorVisuals>();
                    __instance.DefaultHeadVisuals.ApplyToCharacterVisuals(__instance);
                    __instance.DefaultHeadVisuals.gameObject.SetActive(true);
                    __instance.FinalizeSkinnedRenderer(__instance.DefaultHeadVisuals.Renderer);
                    // The previous head is hidden before Head points to the new one.
                    if (__instance.Head)
                        __instance.Head.gameObject.SetActive(false);
                    __instance.Head = __instance.m_defaultHeadVisuals.transform;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Follows the same flow as LoadDefaultHead, but for the body. It uses the race's single
        /// body part for the gender and ShouldLoadDefaultArmor as the gate.
        /// </summary>
        [HarmonyPatch(nameof(CharacterVisuals.LoadDefaultBody))]
        [HarmonyPrefix]
        public static bool LoadDefaultBody(CharacterVisuals __instance)
        {
            // use the default armor for body
            ModdedCharacterVisualData modData = __instance.VisualData as ModdedCharacterVisualData;
            if (modData != null)
            {
                RaceData race = ModdedCharacterVisualData.GetRace(modData.RaceGUID);

                // invalid race (dont want to fuck anything up)
                bool isValidRace = (race == null);
                // Same fallbacks as LoadDefaultHead, with ShouldLoadDefaultArmor as the gate.
                if (isValidRace || !__instance.ShouldLoadDefaultArmor())
                    return isValidRace;

                Transform transform = __instance.InstantiateVisuals(race.GetPart(RaceData.BodyPart.Body, modData.Gender).transform, null);
                if (transform)
                {
                    transform.SetParent(__instance.transform, false);
                    transform.ResetLocal();
                    __instance.DefaultBodyVisuals = transform.GetComponent<ArmorVisuals>();
                    __instance.DefaultBodyVisuals.ApplyToCharacterVisuals(__instance);
                    __instance.DefaultBodyVisuals.gameObject.SetActive(true);
                    // The race skin is applied only when the race asks for it, and this call goes
                    // through the ApplySkinMaterial patch below.
                    // This line not being patched caused us to not be able to recolor body/skin...
                    if (race.UseRaceMaterial)
                        __instance.ApplySkinMaterial(__instance.DefaultBodyVisuals.Renderer);
                    __instance.FinalizeSkinnedRenderer(__instance.DefaultBodyVisuals.Renderer);
                    // Index 1 of EditorDefaultVisuals is only set outside play mode.
                    if (!Application.isPlaying)
                        __instance.EditorDefaultVisuals[1] = __instance.m_defaultBodyVisuals;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Follows the same flow for the feet, gated by ShouldLoadDefaultBoots.
        /// </summary>
        [HarmonyPatch(nameof(CharacterVisuals.LoadDefaultBoots))]
        [HarmonyPrefix]
        public static bool LoadDefaultBoots(CharacterVisuals __instance)
        {
            // use the default armor for feet
            ModdedCharacterVisualData modData = __instance.VisualData as ModdedCharacterVisualData;
            if (modData != null)
            {
                RaceData race = ModdedCharacterVisualData.GetRace(modData.RaceGUID);

                // invalid race (dont want to fuck anything up)
                bool isValidRace = (race == null);
                // Same fallbacks as LoadDefaultHead, with ShouldLoadDefaultBoots as the gate.
                if (isValidRace || !__instance.ShouldLoadDefaultBoots())
                    return isValidRace;

                Transform transform = __instance.InstantiateVisuals(race.GetPart(RaceData.BodyPart.Feet, modData.Gender).transform, null);
                if (transform)
                {
                    transform.SetParent(__instance.transform, false);
                    transform.ResetLocal();
                    __instance.DefaultFootVisuals = transform.GetComponent<ArmorVisuals>();
                    __instance.DefaultFootVisuals.ApplyToCharacterVisuals(__instance);
                    __instance.DefaultFootVisuals.gameObject.SetActive(true);
                    if (race.UseRaceMaterial)
                        __instance.ApplySkinMaterial(__instance.DefaultFootVisuals.Renderer);
                    __instance.FinalizeSkinnedRenderer(__instance.DefaultFootVisuals.Renderer);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shows and hides the default head, body and feet for race characters, returning true only
        /// when there is no race, so that the vanilla code runs.
        /// Replaces the original for modded data with a known race. On deactivation, each Force
        /// flag keeps that default visual shown.
        /// </summary>
        [HarmonyPatch(nameof(CharacterVisuals.ActivateDefaultVisuals))]
        [HarmonyPrefix]
        public static bool ActivateDefaultVisuals(CharacterVisuals __instance, EquipmentSlot.EquipmentSlotIDs _slotID, bool _activate)
        {
            // If we loaded a different default visual, we should not use the default.
            RaceData race = null;
            ModdedCharacterVisualData modData = __instance.VisualData as ModdedCharacterVisualData;
            if (modData != null)
                race = ModdedCharacterVisualData.GetRace(modData.RaceGUID);

            // no custom race found
            if (race == null)
                return true;

            switch (_slotID)
            {
                case EquipmentSlot.EquipmentSlotIDs.Head:
                    if (_activate)
                    {
                        if (__instance.DefaultHelmVisuals == null)
                        {
                            __instance.LoadDefaultHelm();
                            // Bounds slots are 1 for the helmet, 2 for the chest and 3 for
                            // the feet.
                            // Slot 1 records the helm's bounds only if a helm was actually loaded;
                            // the body and feet branches below store theirs in slots 2 and 3.
                            if (__instance.DefaultHelmVisuals)
                                __instance.m_visualsSkinnedMeshCenterSize[1] = __instance.DefaultHelmVisuals.GetComponent<SkinnedMeshRenderer>().localBounds;
                        }
                        else
                        {
                            __instance.DefaultHelmVisuals.gameObject.SetActive(true);
                        }
                    }
                    else if(!_activate && __instance.DefaultHelmVisuals != null)
                    {
                        // While gear is equipped, the default part stays visible only if the race
                        // forces it and a "_skin" material is found. For example, ForceDefaultHead
                        // true with no "_skin" material found gives false, so the part is hidden.
                        __instance.DefaultHelmVisuals.gameObject.SetActive(race.ForceDefaultHead && __instance.HasSkinMaterial(EquipmentSlot.EquipmentSlotIDs.Head));
                    }
                    break;
                case EquipmentSlot.EquipmentSlotIDs.Body:
                    if (_activate)
                    {
                        if (__instance.DefaultBodyVisuals == null)
                        {
                            __instance.LoadDefaultBody();
                            if (__instance.DefaultBodyVisuals)
                                __instance.m_visualsSkinnedMeshCenterSize[2] = __instance.DefaultBodyVisuals.GetComponent<SkinnedMeshRenderer>().localBounds;
                        }
                        else
                        {
                            __instance.DefaultBodyVisuals.gameObject.SetActive(true);
                        }
                    }
                    else if (!_activate && __instance.DefaultBodyVisuals != null)
                    {
                        __instance.DefaultBodyVisuals.gameObject.SetActive(race.ForceDefaultBody && __instance.HasSkinMaterial(EquipmentSlot.EquipmentSlotIDs.Body));
                    }
                    break;
                case EquipmentSlot.EquipmentSlotIDs.Feet:
                    if (_activate)
                    {
                        if (__instance.DefaultFootVisuals == null)
                        {
                            __instance.LoadDefaultBoots();
                            if (__instance.DefaultFootVisuals)
                                __instance.m_visualsSkinnedMeshCenterSize[3] = __instance.DefaultFootVisuals.GetComponent<SkinnedMeshRenderer>().localBounds;
                        }
                        else
                        {
                            __instance.DefaultFootVisuals.gameObject.SetActive(true);
                        }
                    }
                    else if (!_activate && __instance.DefaultFootVisuals != null)
                    {
                        __instance.DefaultFootVisuals.gameObject.SetActive(race.ForceDefaultFeet && __instance.HasSkinMaterial(EquipmentSlot.EquipmentSlotIDs.Feet));
                    }
                    break;
            }
            // Bounds are reapplied after every slot, including slots outside the three handled
            // cases.
            __instance.SetSkinnedMeshRendersLarge(__instance.m_largeBounds);

            return false;
        }

        /// <summary>
        /// Runs before the original initialisation, so the data type is settled first. Characters
        /// using default visuals get a fresh modded copy of their data. Characters holding the
        /// exact modded type without default visuals get a plain vanilla copy, which makes every
        /// as-cast in this class yield null so the vanilla paths run.
        /// </summary>
        [HarmonyPatch(nameof(CharacterVisuals.InitDefaultVisuals))]
        [HarmonyPrefix]
        public static void InitDefaultVisuals(CharacterVisuals __instance)
        {
            // if using default (important to not use custom model) or the character visual is still vanilla
            // Required to do this so the character is adequately marked as a different race
            if (__instance.UseDefaultVisuals)
                __instance.m_character.VisualData = new ModdedCharacterVisualData(__instance.m_character.VisualData);
            else if (__instance.m_character.VisualData.GetType() == typeof(ModdedCharacterVisualData))
                __instance.m_character.VisualData = new CharacterVisualData(__instance.m_character.VisualData);
        }
    }
}
