/*
 * The plug-in the loader starts. Awake applies every Harmony patch of this assembly. The first read
 * of the game's visual presets after its resources are loaded registers the default races, one
 * for each of the game's own skins, with every part taken from those presets.
 */
using BepInEx;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;

namespace Outerward
{
    [BepInPlugin(GUID, NAME, VERSION)]
    public class OuterwardPlugin : BaseUnityPlugin
    {
        public const string GUID = "outerward";
        public const string NAME = "Outerward";
        public const string VERSION = "1.0.0";

        public static readonly string[] DefaultRaceNames = { "White", "Black", "Asian" };

        public static bool ResourceLoaded;

        internal void Awake()
        {
            new Harmony(GUID).PatchAll(typeof(OuterwardPlugin).Assembly);
        }

        public static void InitializeDefaultRaces()
        {
            // The field, not the patched getter, so that this does not run itself again.
            CharacterVisualsPresets presets = CharacterManager.m_characterVisualsPresets;
            if (presets == null)
                return;

            for (int skin = 0; skin < presets.MSkins.Length; skin++)
            {
                RaceData race = new RaceData { RaceGUID = DefaultRaceNames[skin], UseRaceMaterial = true };
                foreach (Character.Gender gender in new[] { Character.Gender.Male, Character.Gender.Female })
                {
                    bool male = gender == Character.Gender.Male;
                    race.Parts[(RaceData.BodyPart.Head, gender)] = presets.GetHeads(skin, gender).ToList<UnityEngine.Object>();
                    race.Parts[(RaceData.BodyPart.Hair, gender)] = presets.Hairs.ToList<UnityEngine.Object>();
                    race.Parts[(RaceData.BodyPart.HairColor, gender)] = presets.HairMaterials.ToList<UnityEngine.Object>();
                    race.Parts[(RaceData.BodyPart.Body, gender)] = new List<UnityEngine.Object> { male ? presets.MDefaultBody : presets.FDefaultBody };
                    race.Parts[(RaceData.BodyPart.Feet, gender)] = new List<UnityEngine.Object> { male ? presets.MDefaultFeet : presets.FDefaultFeet };
                    race.RaceMaterials[gender] = (male ? presets.MSkins : presets.FSkins)[skin];
                }
                ModdedCharacterVisualData.AddRace(race);
            }

            ResourceLoaded = true;
        }
    }
}
