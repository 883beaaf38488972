/*
 * Makes character save loading work with the modded visual-data type. A prefix converts the save's
 * visual data before the game's LoadCharSave runs. A transpiler then rewrites the same method so
 * that the visual-data copy it constructs is built with the modded class.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace Outerward
{
    /// <summary>
    /// Character patches that make sure a loaded character carries ModdedCharacterVisualData, so
    /// its race id travels with it.
    /// </summary>
    [HarmonyPatch(typeof(Character))]
    public static class CharacterPatch
    {
        /// <summary>
        /// The check matches the exact type, not a subclass. A plain vanilla object goes through
        /// FromVanillaData, while an object of any derived type is copied with the modded copy
        /// constructor.
        /// </summary>
        [HarmonyPatch(nameof(Character.LoadCharSave))]
        [HarmonyPrefix]
        public static void LoadCharSave(Character __instance, CharacterSaveData _save)
        {
            // give the save a modified character visual data if it has none
            if (_save.VisualData.GetType() == typeof(CharacterVisualData))
                _save.VisualData = ModdedCharacterVisualData.FromVanillaData(_save.VisualData);
            else
                _save.VisualData = new ModdedCharacterVisualData(_save.VisualData);
        }

        /// <summary>
        /// The loop edits the CodeInstruction objects in place and returns the same sequence.
        /// </summary>
        [HarmonyPatch(nameof(Character.LoadCharSave))]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> LoadCharSave_Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // make the character save data load use a modified data wrapper
            // Replace any call to construct a copy of visual data with one that copies modded data.
            var nonmodifiedConstructor = AccessTools.Constructor(typeof(CharacterVisualData), new Type[] { typeof(CharacterVisualData) });
            foreach (var instruction in instructions)
            {
                // Only the first newobj of the vanilla copy constructor is given the modded
                // constructor with the same signature. The loop stops there, so any later calls
                // keep the vanilla type.
                if (instruction.opcode == OpCodes.Newobj && Equals(nonmodifiedConstructor, instruction.operand))
                {
                    instruction.operand = AccessTools.Constructor(typeof(ModdedCharacterVisualData), new Type[] { typeof(CharacterVisualData) });
                    break;
                }
            }

            return instructions;
        }
    }
}
