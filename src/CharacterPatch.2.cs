using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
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
        [HarmonyPrefix]
        [HarmonyPatch("LoadCharSave")]
        public static void LoadCharSave(Character __instance, CharacterSaveData _save)
        {
            // The type check is exact, so subclasses are not matched. Plain vanilla data is
            // converted with FromVanillaData, and anything else is copied through the modded copy
            // constructor.
            if (_save.VisualData.GetType() == typeof(CharacterVisualData)) 
                _save.VisualData = ModdedCharacterVisualData.FromVanillaData(_save.VisualData);
            else 
                _save.VisualData = new ModdedCharacterVisualData(_save.VisualData);
        }

        /// <summary>
        /// The loop edits the CodeInstruction objects in place and returns the same sequence.
        /// </summary>
        [HarmonyPatch("LoadCharSave")]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> LoadCharSave_Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // Replace any call to construct a copy of visual data with one that copies modded data.
            ConstructorInfo ctorVanilla = AccessTools.Constructor(typeof(CharacterVisualData), [typeof(CharacterVisualData)]);
            foreach (CodeInstruction c in instructions)
            {
                if (c.opcode == OpCodes.Newobj && Equals(ctorVanilla, c.operand))
                {
                    c.operand = AccessTools.Constructor(typeof(ModdedCharacterVisualData), [typeof(CharacterVisualData)]);
                    // Only the first matching copy construction is swapped; any later ones keep
                    // the vanilla constructor.
                    break;
                }
            }
            return instructions;
        }
    }
}
