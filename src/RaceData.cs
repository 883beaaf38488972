/*
 * One race offered by the race selector: its parts for each body part and gender, its skin
 * material per gender, and the flags that decide which default parts stay shown under gear. A part
 * list the race does not have comes back as null, and callers then use the vanilla presets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Outerward
{
    public class RaceData
    {
        public enum BodyPart { Head, Hair, HairColor, Body, Feet }

        public string RaceGUID;
        public bool ForceDefaultHead, ForceDefaultBody, ForceDefaultFeet, UseRaceMaterial;
        public Dictionary<(BodyPart, Character.Gender), List<UnityEngine.Object>> Parts = new();
        public Dictionary<Character.Gender, Material> RaceMaterials = new();

        public List<GameObject> GetParts(BodyPart part, Character.Gender gender) => GetParts<GameObject>(part, gender);

        public List<T> GetParts<T>(BodyPart part, Character.Gender gender) where T : UnityEngine.Object
        {
            return Parts.TryGetValue((part, gender), out List<UnityEngine.Object> parts) ? parts.OfType<T>().ToList() : null;
        }

        public GameObject GetPart(BodyPart part, Character.Gender gender, int index = 0) => GetPart<GameObject>(part, gender, index);

        public GameObject GetPart(BodyPart part, int gender, int index = 0) => GetPart<GameObject>(part, (Character.Gender)gender, index);

        public T GetPart<T>(BodyPart part, int gender, int index = 0) where T : UnityEngine.Object => GetPart<T>(part, (Character.Gender)gender, index);

        public T GetPart<T>(BodyPart part, Character.Gender gender, int index = 0) where T : UnityEngine.Object
        {
            List<T> parts = GetParts<T>(part, gender);
            return parts != null && index >= 0 && index < parts.Count ? parts[index] : null;
        }

        public Material GetRaceMaterial(Character.Gender gender) => RaceMaterials.TryGetValue(gender, out Material material) ? material : null;
    }
}
