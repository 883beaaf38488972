using HarmonyLib;
using UnityEngine;

namespace Outerward
{

    public static partial class CharacterVisualsExtensions
    {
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
            // Only modded data with a known race uses the race's Force flags. Other data goes to
            // the renderer overload, which the ApplySkinMaterial prefix below handles.
            if (__instance.VisualData is ModdedCharacterVisualData modVisualData && ModdedCharacterVisualData.GetRace(modVisualData.RaceGUID) != null)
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
        /// Replaces each material whose name contains "_skin" with a copy of the race's gendered
        /// skin material. When the race data is missing, the original runs instead.
        /// The ApplySkinMaterial prefix hands its work to this method.
        /// Returns true when at least one "_skin" material was replaced, or when the race is
        /// unknown and nothing changed. Returns false for non-modded data or when no "_skin" slot
        /// exists. It also returns false, leaving the slots as they are, when the race has no skin
        /// material for the gender.
        /// </summary>
        public static bool ApplyDefaultSkins(this CharacterVisuals __instance, SkinnedMeshRenderer renderer)
        {
            bool replaced = false;
            if (__instance.VisualData is ModdedCharacterVisualData modVisualData)
            {
                RaceData race = ModdedCharacterVisualData.GetRace(modVisualData.RaceGUID);
                // if still null some shit happened i dont want to loose time to fix
                if (race == null) return true;

                Material[] mats = renderer.sharedMaterials;
                Material skin = race.GetRaceMaterial(modVisualData.Gender);
                // Each call gets its own copy, so renaming it does not touch the race's material.
                // Working on a copy keeps the renaming below from altering the race's shared
                // material.
                if (skin != null) skin = new Material(skin);
                else return replaced;
                // Unlike RemoveSkin there is no break, so every "_skin" slot gets the same copied
                // material.
                for (int i = 0; i < mats.Length; i++)
                {
                    // if it has the skin part it should be the right mesh renderer
                    if (mats[i].name.Contains("_skin"))
                    {
                        replaced = true;
                        // The slot's old name is kept so later "_skin" name checks still find this
                        // material.
                        // The copy takes the slot's old name, so it still contains "_skin" and is
                        // found again by HasSkinMaterial and by later calls. All matching slots
                        // share the one copy, which ends up named after the last match.
                        skin.name = mats[i].name;
                        mats[i] = skin;
                    }
                }
                // Renderer.sharedMaterials hands back a copy of the array, so the edited array
                // must be assigned back for the swap to take effect.
                renderer.sharedMaterials = mats;
            }
            return replaced;
        }
    }

    public static partial class CharacterVisualsPatches
    {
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
    }
}
