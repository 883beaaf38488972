using HarmonyLib;
using UnityEngine;

namespace Outerward
{

    public static class CharacterVisualsExtensions
    {
        /// <summary>
        /// This works on a copy, so the shared source material is untouched. The copy gets a fully
        /// transparent colour, which hides the skin it replaces.
        /// </summary>
        private static Material MakeTransparent(Material matSource)
        {
            Material mat = new Material(matSource);
            mat.SetInt("_Mode", 3);
            mat.SetInt("_SrcBlend", 5);
            mat.SetInt("_DstBlend", 10);
            mat.SetInt("_ZWrite", 0);
            mat.renderQueue = 0;
            Color c = new Color(0f, 0f, 0f, 0f);
            mat.color = c;
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.DisableKeyword("_OPAQUE");
            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            return mat;
        }

        // Much cleaner
        public static bool RemoveSkin(this CharacterVisuals __instance, SkinnedMeshRenderer renderer)
        {
            // Should always have at least 1
            Material[] mats = renderer.sharedMaterials;
            int? indexToRemove = null;

            // NOTE: We do not check commonly found materials, like faceEyes, eyeBrows, unless case becomes an issue.
            for (int i = 0; i < mats.Length; i++)
            {
                // Only the first material whose name contains "_skin" is replaced.
                if (mats[i].name.Contains("_skin"))
                {
                    indexToRemove = i;
                    mats[i] = MakeTransparent(mats[i]);
                    break;
                }
            }

            // sharedMaterials gives back an array copy, so the edited array has to be assigned
            // back to take effect.
            renderer.sharedMaterials = mats;
            // True only when a "_skin" material was found and replaced.
            return indexToRemove != null; // We do break up this method a bit, so in these cases, we may want to return false if we've for some reason failed to get any mat with "_skin"
        }

        // Region where we define new custom stuff

        public static void ApplySkinMaterial(this CharacterVisuals __instance, EquipmentSlot.EquipmentSlotIDs slot, SkinnedMeshRenderer renderer)
        {
            // Only modded data uses the race's Force flags. Other data goes to the renderer
            // overload, which the ApplySkinMaterial prefix below handles.
            if (__instance.VisualData is ModdedCharacterVisualData modVisualData)
            {
                RaceData race = ModdedCharacterVisualData.GetRace(modVisualData.RaceGUID);
                // For modded data, slots other than Chest and Foot are left untouched.
                switch (slot)
                {
                    case EquipmentSlot.EquipmentSlotIDs.Chest:
                        // With ForceDefaultBody the body's skin is made transparent; otherwise the
                        // race skin is applied.
                        if (race.ForceDefaultBody)
                            RemoveSkin(__instance, renderer);
                        else
                            __instance.ApplySkinMaterial(renderer);
                        break;

                    case EquipmentSlot.EquipmentSlotIDs.Foot:
                        if (race.ForceDefaultFeet)
                            RemoveSkin(__instance, renderer);
                        else
                            __instance.ApplySkinMaterial(renderer);
                        break;
                }
            }
            else // fallback
                __instance.ApplySkinMaterial(renderer);
        }

        /// <summary>
        /// Returns true when at least one "_skin" material was replaced, or when the race is
        /// unknown and nothing changed. Returns false for non-modded data or when no "_skin" slot
        /// exists.
        /// </summary>
        public static bool ApplyDefaultSkins(this CharacterVisuals __instance, SkinnedMeshRenderer renderer)
        {
            bool flag = false;
            if (__instance.VisualData is ModdedCharacterVisualData modVisualData)
            {
                RaceData race = ModdedCharacterVisualData.GetRace(modVisualData.RaceGUID);
                if (race == null) return true;

                Material[] mats = renderer.sharedMaterials;
                Material skin = race.GetRaceMaterial(modVisualData.Gender);
                // Each call gets its own copy, so renaming it does not touch the race's material.
                if (skin != null) skin = new Material(skin);
                // Unlike RemoveSkin there is no break, so every "_skin" slot gets the same copied
                // material.
                for (int i = 0; i < mats.Length; i++)
                {
                    if (mats[i].name.Contains("_skin"))
                    {
                        flag = true;
                        // The slot's old name is kept so later "_skin" name checks still find this
                        // material.
                        skin.name = mats[i].name;
                        mats[i] = skin;
                    }
                }
                renderer.sharedMaterials = mats;
            }
            return flag;
        }

        public static void LoadCharacterCreationHair(this CharacterVisuals __instance, string raceId, int _gender, int _hairStyleIndex, int _hairColorIndex)
        {
            // The cache key holds gender, race id and style but no colour. For example, gender 1
            // and style 3 give "previewVisualHair_1_<raceId>_3", and a cached hair is only
            // recoloured.
            string text = string.Format("previewVisualHair_{0}_{1}_{2}", _gender, raceId, _hairStyleIndex);
            RaceData race = ModdedCharacterVisualData.GetRace(raceId);
            // An unknown race id falls back to the vanilla preview loader with the same indexes.
            if (race == null)
            {
                __instance.LoadCharacterCreationHair(_hairStyleIndex, _hairColorIndex);
            }
            else if (__instance.m_armorVisualPreview.ContainsKey(text))
            {
                if (!__instance.m_armorVisualPreview[text].gameObject.activeSelf)
                    __instance.m_armorVisualPreview[text].gameObject.SetActive(true);

                // Style index 0 keeps its own material; no colour is applied to it.
                if (_hairStyleIndex != 0)
                {
                    Material material = race.GetPart<Material>(RaceData.BodyPart.HairColor, _gender, _hairColorIndex);
                    __instance.m_armorVisualPreview[text].Renderer.material = material;
                }
            }
            else
            {
                // GetVisualPresets below only fills m_visualsPresets and m_skinMat while
                // UseDefaultVisuals is true.
                __instance.UseDefaultVisuals = true;
                Transform transform = __instance.InstantiateVisuals(race.GetPart(RaceData.BodyPart.Hair, _gender, _hairStyleIndex).transform, null);
                Material material2 = race.GetPart<Material>(RaceData.BodyPart.HairColor, _gender, _hairColorIndex);

                __instance.DefaultHairVisuals = transform.GetComponent<ArmorVisuals>();
                __instance.DefaultHairVisuals.ApplyToCharacterVisuals(__instance);
                if (!__instance.DefaultHairVisuals.gameObject.activeSelf)
                    __instance.DefaultHairVisuals.gameObject.SetActive(true);

                if (_hairStyleIndex != 0)
                    __instance.DefaultHairVisuals.Renderer.material = material2;

                __instance.FinalizeSkinnedRenderer(__instance.DefaultHairVisuals.Renderer);
                // Cached under the key, so picking this combination again reactivates it instead
                // of instantiating it again.
                __instance.m_armorVisualPreview.Add(text, __instance.DefaultHairVisuals);
            }
        }

        public static void LoadCharacterCreationHead(this CharacterVisuals __instance, string raceId, int _gender, int _headVariationIndex)
        {
            // The head key holds gender, race id and head index, one cached instance for each
            // combination.
            string text = string.Format("previewVisualHead_{0}_{1}_{2}", _gender, raceId, _headVariationIndex);
            RaceData race = ModdedCharacterVisualData.GetRace(raceId);

            // An unknown race id falls back to the vanilla head preview loader.
            if (race == null)
            {
                __instance.LoadCharacterCreationHead(0, _gender, _headVariationIndex);
            }
            else if (__instance.m_armorVisualPreview.ContainsKey(text))
            {
                if (!__instance.m_armorVisualPreview[text].gameObject.activeSelf)
                    __instance.m_armorVisualPreview[text].gameObject.SetActive(true);
            }
            else
            {
                __instance.UseDefaultVisuals = true;
                Transform transform = __instance.InstantiateVisuals(race.GetPart(RaceData.BodyPart.Head, _gender, _headVariationIndex).transform, null);
                transform.SetParent(__instance.transform, false);
                transform.ResetLocal();

                __instance.DefaultHeadVisuals = transform.GetComponent<ArmorVisuals>();
                __instance.DefaultHeadVisuals.ApplyToCharacterVisuals(__instance);
                __instance.DefaultHeadVisuals.gameObject.SetActive(true);
                __instance.FinalizeSkinnedRenderer(__instance.DefaultHeadVisuals.Renderer);
                __instance.m_armorVisualPreview.Add(text, __instance.DefaultHeadVisuals);
            }
        }
    }

    [HarmonyPatch(typeof(CharacterVisuals))]
    public static class CharacterVisualsPatches
    {

        /// <summary>
        /// Always returns m_visualsPresets and only fills it when it is null and UseDefaultVisuals
        /// is set. Modded data with an unknown race leaves m_skinMat unchanged.
        /// </summary>
        [HarmonyPatch("VisualPresets", MethodType.Getter)]
        [HarmonyPrefix]
        public static bool GetVisualPresets(CharacterVisuals __instance, ref CharacterVisualsPresets __result) // This function determines the visual presets (base skins)
        {
            // If visual presets is null and we use default body,
            if (__instance.m_visualsPresets == null && __instance.UseDefaultVisuals)
            {
                __instance.m_visualsPresets = CharacterManager.CharacterVisualsPresets;
                // m_skinMat Set to our new skin.
                if (__instance.VisualData is ModdedCharacterVisualData modVisualData)
                {
                    RaceData race = ModdedCharacterVisualData.GetRace(modVisualData.RaceGUID);

                    if (race != null)
                        __instance.m_skinMat = race.GetRaceMaterial(modVisualData.Gender);
                }
                else
                    __instance.m_skinMat = ((__instance.VisualData.Gender == Character.Gender.Male) ? __instance.m_visualsPresets.MSkins[__instance.VisualData.SkinIndex] : __instance.m_visualsPresets.FSkins[__instance.VisualData.SkinIndex]);

            }

            __result = __instance.m_visualsPresets;
            return false;
        }

        /// <summary>
        /// Falls back to the original when the race is unknown, when no default head should load,
        /// or when instantiation gives nothing.
        /// </summary>
        [HarmonyPatch("LoadDefaultHead", MethodType.Normal)]
        [HarmonyPrefix]
        public static bool LoadDefaultHead(CharacterVisuals __instance)
        {
            // We only change values if the data is modded
            if (__instance.VisualData is ModdedCharacterVisualData modVisualData)
            {
                // This shouldn't be needed...
                RaceData race = ModdedCharacterVisualData.GetRace(modVisualData.RaceGUID);
                if (race == null || !__instance.ShouldLoadDefaultHead()) return true;

                // Edits.
                Transform transform = __instance.InstantiateVisuals(race.GetPart(RaceData.BodyPart.Head, modVisualData.Gender, modVisualData.HeadVariationIndex).transform, null);
                if (transform)
                {
                    // Original code.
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

        [HarmonyPatch("LoadDefaultBody", MethodType.Normal)]
        [HarmonyPrefix]
        public static bool LoadDefaultBody(CharacterVisuals __instance)
        {
            // We only change values if the data is modded
            if (__instance.VisualData is ModdedCharacterVisualData modVisualData)
            {
                // This shouldn't be needed...
                RaceData race = ModdedCharacterVisualData.GetRace(modVisualData.RaceGUID);
                // Same fallbacks as LoadDefaultHead, with ShouldLoadDefaultArmor as the gate.
                if (race == null || !__instance.ShouldLoadDefaultArmor()) return true;
                // Edits.
                Transform transform = __instance.InstantiateVisuals(race.GetPart(RaceData.BodyPart.Body, modVisualData.Gender).transform, null);
                if (transform)
                {
                    transform.SetParent(__instance.transform, false);
                    transform.ResetLocal();

                    __instance.DefaultBodyVisuals = transform.GetComponent<ArmorVisuals>();
                    __instance.DefaultBodyVisuals.ApplyToCharacterVisuals(__instance);
                    __instance.DefaultBodyVisuals.gameObject.SetActive(true);
                    // This line not being patched caused us to not be able to recolor body/skin...
                    __instance.ApplySkinMaterial(EquipmentSlot.EquipmentSlotIDs.Chest, __instance.DefaultBodyVisuals.Renderer);

                    __instance.FinalizeSkinnedRenderer(__instance.DefaultBodyVisuals.Renderer);
                    // Index 1 of EditorDefaultVisuals is only set outside play mode.
                    if (!Application.isPlaying)
                        __instance.EditorDefaultVisuals[1] = __instance.m_defaultBodyVisuals;

                    return false;
                }
            }
            return true;
        }

        [HarmonyPatch("LoadDefaultBoots", MethodType.Normal)]
        [HarmonyPrefix]
        public static bool LoadDefaultBoots(CharacterVisuals __instance)
        {
            // We only change values if the data is modded
            if (__instance.VisualData is ModdedCharacterVisualData modVisualData)
            {
                // This shouldn't be needed...
                RaceData race = ModdedCharacterVisualData.GetRace(modVisualData.RaceGUID);
                // Same fallbacks as LoadDefaultHead, with ShouldLoadDefaultBoots as the gate.
                if (race == null || !__instance.ShouldLoadDefaultBoots()) return true;

                // Edits.
                Transform transform = __instance.InstantiateVisuals(race.GetPart(RaceData.BodyPart.Feet, modVisualData.Gender).transform, null);
                if (transform)
                {
                    // Original code.
                    transform.SetParent(__instance.transform, false);
                    transform.ResetLocal();

                    __instance.DefaultFootVisuals = transform.GetComponent<ArmorVisuals>();
                    __instance.DefaultFootVisuals.ApplyToCharacterVisuals(__instance);
                    __instance.DefaultFootVisuals.gameObject.SetActive(true);
                    // Goes through the Foot slot, so ForceDefaultFeet decides between transparency
                    // and race skin.
                    __instance.ApplySkinMaterial(EquipmentSlot.EquipmentSlotIDs.Foot, __instance.DefaultFootVisuals.Renderer);

                    __instance.FinalizeSkinnedRenderer(__instance.DefaultFootVisuals.Renderer);
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// For modded data with a known race, the race skin replaces the "_skin" materials and the
        /// original is skipped.
        /// </summary>
        [HarmonyPatch("ApplySkinMaterial", MethodType.Normal)]
        [HarmonyPrefix]
        public static bool ApplySkinMaterial(CharacterVisuals __instance, SkinnedMeshRenderer _renderer)
        {
            // We only change values if the data is modded
            if (__instance.VisualData is ModdedCharacterVisualData modVisualData)
            {
                // This shouldn't be needed...
                RaceData race = ModdedCharacterVisualData.GetRace(modVisualData.RaceGUID);
                if (race == null) return true;
                __instance.ApplyDefaultSkins(_renderer);
                return false;
            }
            return true;
        }

        [HarmonyPatch("EquipVisuals", MethodType.Normal)]
        [HarmonyPostfix]
        public static void EquipVisuals(CharacterVisuals __instance, EquipmentSlot.EquipmentSlotIDs _slotID, ArmorVisuals _visuals)
        {
            // Re-applies race skin or transparency to newly equipped gear, only while default
            // visuals are used.
            if (__instance.VisualData is ModdedCharacterVisualData modVisualData && __instance.UseDefaultVisuals)
                __instance.ApplySkinMaterial(_slotID, _visuals.Renderer);
        }

        /// <summary>
        /// Replaces the original for modded data with a known race. On deactivation, each Force
        /// flag keeps that default visual shown.
        /// </summary>
        [HarmonyPatch("ActivateDefaultVisuals", MethodType.Normal)]
        [HarmonyPrefix]
        public static bool ActivateDefaultVisuals(CharacterVisuals __instance, EquipmentSlot.EquipmentSlotIDs _slotID, bool _activate)
        {
            // If we loaded a different default visual, we should not use the default.
            ArmorVisuals armorVisuals = null;
            RaceData race = null;
            if (__instance.VisualData is ModdedCharacterVisualData modVisualData)
                race = ModdedCharacterVisualData.GetRace(modVisualData.RaceGUID);
            if (race == null) return true;

            switch (_slotID)
            {
                case EquipmentSlot.EquipmentSlotIDs.Helmet:
                    {
                        if (_activate)
                        {
                            if (__instance.DefaultHelmVisuals == null)
                            {
                                __instance.LoadDefaultHelm();
                                if (__instance.DefaultHelmVisuals)
                                {
                                    // Bounds slots are 1 for the helmet, 2 for the chest and 3 for
                                    // the feet.
                                    __instance.m_visualsSkinnedMeshCenterSize[1] = __instance.DefaultHelmVisuals.GetComponent<SkinnedMeshRenderer>().localBounds;
                                }
                            }
                            else { 
                                __instance.DefaultHelmVisuals.gameObject.SetActive(true); 
                            }
                        }
                        else if (!_activate && __instance.DefaultHelmVisuals != null)
                        {
                            __instance.DefaultHelmVisuals.gameObject.SetActive(race.ForceDefaultHead);
                        }
                        break;
                    }
                case EquipmentSlot.EquipmentSlotIDs.Chest:
                    {
                        if (_activate)
                        {
                            if (__instance.DefaultBodyVisuals == null)
                            {
                                __instance.LoadDefaultBody();
                                __instance.m_visualsSkinnedMeshCenterSize[2] = __instance.DefaultBodyVisuals.GetComponent<SkinnedMeshRenderer>().localBounds;
                            }
                            else { __instance.DefaultBodyVisuals.gameObject.SetActive(true); }
                        }
                        else if (!_activate && __instance.DefaultBodyVisuals != null)
                        {
                            __instance.DefaultBodyVisuals.gameObject.SetActive(race.ForceDefaultBody);
                        }
                        break;
                    }
                case EquipmentSlot.EquipmentSlotIDs.Foot:
                    {
                        // Activating feet that are already loaded changes nothing.
                        if (_activate && __instance.DefaultFootVisuals == null)
                        {
                            __instance.LoadDefaultBoots();
                            __instance.m_visualsSkinnedMeshCenterSize[3] = __instance.DefaultFootVisuals.GetComponent<SkinnedMeshRenderer>().localBounds;
                        }
                        else if (!_activate && __instance.DefaultFootVisuals != null)
                        {
                            armorVisuals = __instance.DefaultFootVisuals;
                            armorVisuals.gameObject.SetActive(race.ForceDefaultFeet);
                            // Deactivated feet are detached here and handed back after the bounds
                            // update below.
                            __instance.DefaultFootVisuals = null;
                        }
                        break;
                    }
            }
            // Bounds are refreshed before the removed feet are reclaimed and returned.
            __instance.SetSkinnedMeshRendersLarge(__instance.m_largeBounds);
            if (armorVisuals != null && !_activate)
            {
                armorVisuals.ReclaimVisuals();
                CharacterManager.PutBackDefaultVisuals(armorVisuals);
            }

            return false;
        }
        /// <summary>
        /// This prefix returns void, so the original always runs. The character's data is wrapped
        /// as modded each time, before the original reads it.
        /// </summary>
        [HarmonyPatch("InitDefaultVisuals", MethodType.Normal)]
        [HarmonyPrefix]
        public static void InitDefaultVisuals(CharacterVisuals __instance)
        {
            // Required to do this so the character is adequately marked as a different race
            __instance.m_character.VisualData = new ModdedCharacterVisualData(__instance.m_character.VisualData);
        }
    }
}
