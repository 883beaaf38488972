/*
 * Helpers on character visuals for the race system: a check for skin materials on equipped gear,
 * and race-aware creation-preview loaders for hair and head. The loaders fall back to the game's
 * own overloads when the race name is unknown. Otherwise they instantiate the race's part once,
 * cache it in m_armorVisualPreview under a key built from gender, race and index, and reactivate
 * the cached object on later calls.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Outerward
{
    public static partial class CharacterVisualsExtensions
    {
        /// <summary>
        /// Returns true when any shared material on the renderer checked for the slot has "_skin"
        /// in its name. The Head and Body cases both inspect the equipped body renderer and Feet
        /// inspects the foot renderer; every other slot returns false.
        /// </summary>
        public static bool HasSkinMaterial(this CharacterVisuals __instance, EquipmentSlot.EquipmentSlotIDs slot)
        {
            bool flag;
            switch (slot)
            {
                case EquipmentSlot.EquipmentSlotIDs.Head:
                {
                    flag = (__instance.EquippedBodyVisuals.Renderer.sharedMaterials.FirstOrDefault((Material x) => x.name.Contains("_skin")) != null);
                    break;
                }
                case EquipmentSlot.EquipmentSlotIDs.Body:
                {
                    flag = (__instance.EquippedBodyVisuals.Renderer.sharedMaterials.FirstOrDefault((Material x) => x.name.Contains("_skin")) != null);
                    break;
                }
                case EquipmentSlot.EquipmentSlotIDs.Feet:
                {
                    flag = (__instance.EquippedFootVisuals.Renderer.sharedMaterials.FirstOrDefault((Material x) => x.name.Contains("_skin")) != null);
                    break;
                }
                default:
                    flag = false;
                    break;
            }
            return flag;
        }

        /// <summary>
        /// This works on a copy, so the shared source material is untouched. The copy gets a fully
        /// transparent colour, which hides the skin it replaces.
        /// </summary>
        internal static Material MakeTransparent(Material matSource)
        {
            Material material = new Material(matSource);
            material.SetInt("_Mode", 3);
            material.SetInt("_SrcBlend", 5);
            material.SetInt("_DstBlend", 10);
            material.SetInt("_ZWrite", 0);
            material.renderQueue = 0;
            material.color = new Color(0f, 0f, 0f, 0f);
            material.DisableKeyword("_ALPHATEST_ON");
            material.DisableKeyword("_OPAQUE");
            material.DisableKeyword("_ALPHAPREMULTIPLY_ON");

            return material;
        }

        public static void LoadCharacterCreationHair(this CharacterVisuals __instance, string raceId, int _gender, int _hairStyleIndex, int _hairColorIndex)
        {
            // The cache key holds gender, race id and style but no colour. For example, gender 1
            // and style 3 give "previewVisualHair_1_<raceId>_3", and a cached hair is only
            // recoloured.
            // The key leaves out the colour index, so one cached hair object serves every colour,
            // and the colour is reapplied on each cached hit.
            string hairId = string.Format("previewVisualHair_{0}_{1}_{2}", _gender, raceId, _hairStyleIndex);

            RaceData race = ModdedCharacterVisualData.GetRace(raceId);
            // Get the default hair visual.
            if (race == null)
            {
                // An unknown race id falls back to the vanilla preview loader with the same indexes.
                // Without race data the vanilla overload is used, and nothing is cached under the
                // race key.
                __instance.LoadCharacterCreationHair(_hairStyleIndex, _hairColorIndex);
            }
            // If at some point we have already used this hairstyle Accesory
            // We will get it from this structure.
            else if (__instance.m_armorVisualPreview.ContainsKey(hairId))
            {
                if (!__instance.m_armorVisualPreview[hairId].gameObject.activeSelf)
                {
                    __instance.m_armorVisualPreview[hairId].gameObject.SetActive(true);
                }
                // Style index 0 keeps its own material; no colour is applied to it.
                // Style index 0 keeps the prefab's own material; any other style gets the race
                // colour material for the requested index.
                if (_hairStyleIndex != 0)
                {
                    Material material = race.GetPart<Material>(RaceData.BodyPart.HairColor, _gender, _hairColorIndex);
                    __instance.m_armorVisualPreview[hairId].Renderer.material = material;
                }
            }
            else
            {
                // On first use of this key, the race's hair prefab is instantiated, stored as the
                // default hair visuals, coloured, finalised and cached, so later calls with the
                // same key take the branch above.
                // GetVisualPresets below only fills m_visualsPresets and m_skinMat while
                // UseDefaultVisuals is true.
                __instance.UseDefaultVisuals = true;
                Transform transform = __instance.InstantiateVisuals(race.GetPart(RaceData.BodyPart.Hair, _gender, _hairStyleIndex).transform, null);

                Material material = race.GetPart<Material>(RaceData.BodyPart.HairColor, _gender, _hairColorIndex);

                __instance.DefaultHairVisuals = transform.GetComponent<ArmorVisuals>();
                {
                    __instance.DefaultHairVisuals.ApplyToCharacterVisuals(__instance);
                    if (!__instance.DefaultHairVisuals.gameObject.activeSelf)
                    {
                        __instance.DefaultHairVisuals.gameObject.SetActive(true);
                    }
                    if (_hairStyleIndex != 0)
                       __instance.DefaultHairVisuals.Renderer.material = material;
                }
                __instance.FinalizeSkinnedRenderer(__instance.DefaultHairVisuals.Renderer);
                // Cached under the key, so picking this combination again reactivates it instead
                // of instantiating it again.
                __instance.m_armorVisualPreview.Add(hairId, __instance.DefaultHairVisuals);
            }
        }

        public static void LoadCharacterCreationHead(this CharacterVisuals __instance, string raceId, int _gender, int _headVariationIndex)
        {
            // The head key holds gender, race id and head index, one cached instance for each
            // combination.
            // Head keys include the variation index, so each head variant is instantiated once and
            // afterwards only reactivated.
            string headId = string.Format("previewVisualHead_{0}_{1}_{2}", _gender, raceId, _headVariationIndex);

            RaceData race = ModdedCharacterVisualData.GetRace(raceId);
            // Get the default head visual.
            // An unknown race id falls back to the vanilla head preview loader.
            if (race == null)
            {
                __instance.LoadCharacterCreationHead(0, _gender, _headVariationIndex);
            }
            // If at some point we have already used this head Accesory
            // We will get it from this structure.
            else if (__instance.m_armorVisualPreview.ContainsKey(headId))
            {
                if (!__instance.m_armorVisualPreview[headId].gameObject.activeSelf)
                {
                    __instance.m_armorVisualPreview[headId].gameObject.SetActive(true);
                }
            }
            else
            {
                __instance.UseDefaultVisuals = true;
                Transform transform = __instance.InstantiateVisuals(race.GetPart(RaceData.BodyPart.Head, _gender, _headVariationIndex).transform, null);
                // The new head is parented to the visuals object without keeping its world
                // position and passed through ResetLocal, before being registered as the default
                // head, activated, finalised and cached.
                transform.SetParent(__instance.transform, false);
                transform.ResetLocal();
                __instance.DefaultHeadVisuals = transform.GetComponent<ArmorVisuals>();
                __instance.DefaultHeadVisuals.ApplyToCharacterVisuals(__instance);
                __instance.DefaultHeadVisuals.gameObject.SetActive(true);
                __instance.FinalizeSkinnedRenderer(__instance.DefaultHeadVisuals.Renderer);
                __instance.m_armorVisualPreview.Add(headId, __instance.DefaultHeadVisuals);
            }
        }
    }
}
