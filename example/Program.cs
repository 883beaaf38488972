// Does the plug-in loader's part: creates the plug-in and calls its Awake, then plays the game's
// part through the stand-ins, in the game's order, and prints what each step produced.
// Usage: dotnet run --project example -- RACE GENDER HEAD HAIRSTYLE HAIRCOLOR [EXTRA_RACE]
using BepInEx;
using Outerward;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Runs one pass through creation, preview, confirmation, in-game loading, equipping and a vanilla
/// load, and prints the data after each step. s_started and s_skins are the only state its methods
/// share.
/// </summary>
public static class Program
{
    /// <summary>
    /// Keeps Start to one run per process. A second run would call AddRace with a race id already
    /// in modRaces, and Dictionary.Add throws ArgumentException on a duplicate key.
    /// </summary>
    private static bool s_started;
    /// <summary>
    /// Holds every material made by Skin, in creation order. A material's position here sets its
    /// red channel, which Describe(Material) later uses to recognise copies.
    /// </summary>
    private static readonly System.Collections.Generic.List<Material> s_skins = new();

    public static int Main(string[] args)
    {
        // The first five arguments are required and the sixth is optional. With fewer than five,
        // Main returns exit code 2 and nothing else runs.
        if (args.Length < 5)
        {
            Console.WriteLine("usage: RACE GENDER(0 male, 1 female) HEAD HAIRSTYLE HAIRCOLOR [EXTRA_RACE]");
            return 2;
        }
        // Start must come before NewPanel and StartInit, because StartInit reads the presets that
        // Start assigns. Without a sixth argument the extra race is named "Lizard".
        Start(args.Length > 5 ? args[5] : "Lizard");

        CharacterCreationPanel panel = NewPanel();
        // Sets each selector's MaxLimit from the presets and flags a preview refresh; the next
        // line prints what the skin selector holds afterwards.
        panel.StartInit();
        Console.WriteLine($"selector: [{string.Join(", ", panel.m_skinSelector.m_stringSelector.m_content)}], MaxLimit {panel.m_skinSelector.MaxLimit}");
        // int.Parse throws FormatException on a non-numeric argument. Gender 0 and 1 become
        // Character.Gender.Male and Female by cast.
        Create(panel, args[0], int.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]));
        // Printing the indices after Create shows any clamping: head 5 with a face MaxLimit of 3
        // comes back as 2.
        Console.WriteLine($"race '{panel.m_skinSelector.m_stringSelector.Value}': head {panel.m_headVariationIndex} (MaxLimit {panel.m_faceSelector.MaxLimit}), hair style {panel.m_hairStyleIndex} (MaxLimit {panel.m_hairStyleSelector.MaxLimit}), hair colour {panel.m_hairColorIndex} (MaxLimit {panel.m_hairColorSelector.MaxLimit})");

        panel.RefreshCharPreview();
        // Parts from earlier previews stay in m_armorVisualPreview but are hidden by
        // ResetDataCharacterCreation, so only active entries are listed.
        Console.WriteLine("preview: " + string.Join(", ", panel.m_characterVisuals.m_armorVisualPreview.Where(p => p.Value.gameObject.activeSelf).Select(p => $"{p.Key} = {Describe(p.Value)}")));

        // Returns the save the panel hands to onSaveSelected, or null if it never raised the
        // event.
        CharacterSave save = Confirm(panel);
        // Describe prints the runtime type, which tells a plain CharacterVisualData from a
        // ModdedCharacterVisualData.
        Console.WriteLine("new save: " + Describe(save.PSave.VisualData));

        // Registers the character under the save's UID. PrepareSave looks it up there, and
        // GetCharacter gives null for an unknown UID, which would make PrepareSave throw a
        // NullReferenceException.
        CharacterVisuals visuals = LoadInGame(save);
        Character character = visuals.m_character;
        Console.WriteLine("loaded: " + Describe(character.VisualData));
        save.PrepareSave();
        Console.WriteLine("PrepareSave: " + Describe(save.PSave.VisualData));
        Console.WriteLine("CharacterSaveData(Character): " + Describe(new CharacterSaveData(character).VisualData));
        // ToNetworkData joins gender, hair style, hair colour, skin and head with semicolons, in
        // that order, and Base64-encodes the UTF-8 text. For example, a female with hair 3, colour
        // 1, skin 0 and head 2 gives "1;3;1;0;2;" before encoding.
        Console.WriteLine("network: " + character.VisualData.ToNetworkData());
        Console.WriteLine($"in game: head {Describe(visuals.DefaultHeadVisuals)}; body {Describe(visuals.DefaultBodyVisuals)}; feet {Describe(visuals.DefaultFootVisuals)}; skin {Describe(visuals.m_skinMat)}");

        // The chest's "chest_skin" material contains "_skin", the marker that ApplySkinMaterial
        // replaces. Equipping the Chest slot hides the default body through
        // ActivateDefaultVisuals.
        visuals.EquipVisuals(EquipmentSlot.EquipmentSlotIDs.Chest, Part("LeatherChest", "chest_skin", "leather").GetComponent<ArmorVisuals>());
        // The boots carry no "_skin" material. Equipping the Foot slot hides the default feet.
        visuals.EquipVisuals(EquipmentSlot.EquipmentSlotIDs.Foot, Part("IronBoots", "iron").GetComponent<ArmorVisuals>());
        Console.WriteLine($"equipped: chest {Describe(visuals.EquippedBodyVisuals)}; default body shown {visuals.DefaultBodyVisuals.gameObject.activeSelf}, default feet shown {visuals.DefaultFootVisuals.gameObject.activeSelf}");
        // Shows the default feet again, as when boots come off. EquippedFootVisuals still points
        // at the boots afterwards.
        visuals.ActivateDefaultVisuals(EquipmentSlot.EquipmentSlotIDs.Foot, true);
        Console.WriteLine($"boots taken off: default feet shown {visuals.DefaultFootVisuals.gameObject.activeSelf}");

        // A plain, unmodded save. Through FromVanillaData, SkinIndex 1 would name RacesByIndex[1],
        // which is "Black" when the default races were registered first. Hair style 20 lies past
        // the five preset hairs, but nothing here indexes the presets with it, because this
        // character gets no visuals.
        CharacterSaveData vanilla = new CharacterSaveData { UID = "vanilla", VisualData = new CharacterVisualData { SkinIndex = 1, HairStyleIndex = 20 } };
        // Not added to CharacterManager.Instance, so only LoadCharSave runs on it.
        Character old = new Character { UID = "vanilla" };
        old.LoadCharSave(vanilla);
        Console.WriteLine($"vanilla save: {Describe(old.VisualData)}, network: {old.VisualData.ToNetworkData()}");
        return 0;
    }

    // Creates the plug-in the way the loader does, then loads the game's resources and adds one race.
    public static void Start(string extraRace)
    {
        if (s_started)
            return;
        s_started = true;
        // Finds the plug-in class by its BepInPlugin attribute, as the loader would. Single throws
        // InvalidOperationException if the assembly holds no such type or several.
        Type pluginType = typeof(OuterwardPlugin).Assembly.GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null);
        object plugin = Activator.CreateInstance(pluginType);
        // Awake is internal, so the lookup needs BindingFlags.NonPublic. With Public alone,
        // GetMethod would return null and the Invoke call would throw.
        pluginType.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(plugin, null);

        // Writes the presets field directly, as the game fills it once its resources are loaded.
        // Each skin and gender gets three heads; there are five hairs, four hair colours and three
        // skins per gender. The six Skin calls take s_skins positions 0 to 5.
        CharacterManager.m_characterVisualsPresets = new CharacterVisualsPresets
        {
            MHeadsWhite = Parts("MHeadWhite", 3, "head_skin"),
            MHeadsBlack = Parts("MHeadBlack", 3, "head_skin"),
            MHeadsAsian = Parts("MHeadAsian", 3, "head_skin"),
            FHeadsWhite = Parts("FHeadWhite", 3, "head_skin"),
            FHeadsBlack = Parts("FHeadBlack", 3, "head_skin"),
            FHeadsAsian = Parts("FHeadAsian", 3, "head_skin"),
            Hairs = Parts("Hair", 5, "hair"),
            HairMaterials = Enumerable.Range(0, 4).Select(i => new Material("HairColor" + i)).ToArray(),
            MSkins = new[] { "MSkinWhite", "MSkinBlack", "MSkinAsian" }.Select(Skin).ToArray(),
            FSkins = new[] { "FSkinWhite", "FSkinBlack", "FSkinAsian" }.Select(Skin).ToArray(),
            MDefaultBody = Part("MBody", "body_skin", "underwear"),
            FDefaultBody = Part("FBody", "body_skin", "underwear"),
            MDefaultFeet = Part("MFeet", "feet_skin"),
            FDefaultFeet = Part("FFeet", "feet_skin"),
        };

        // The first read of the presets registers the default races; the extra race comes after them.
        Console.WriteLine($"races before the presets are read: {ModdedCharacterVisualData.RacesByIndex.Count}, after: {CharacterManager.CharacterVisualsPresets.GetTotalRaces()}");
        // The race id comes from the command line. A name that is already registered, such as
        // "White", makes AddRace throw on the duplicate key.
        RaceData extra = new RaceData { RaceGUID = extraRace, ForceDefaultBody = true, ForceDefaultFeet = true, UseRaceMaterial = true };
        // Enum.GetValues gives Male and then Female, so each gender gets its own part lists and
        // its own material.
        foreach (Character.Gender gender in Enum.GetValues<Character.Gender>())
        {
            // Each gender gets two heads, three hairs and two hair colours, fewer than the
            // presets' three heads, five hairs and four colours.
            extra.Parts[(RaceData.BodyPart.Head, gender)] = Parts(extraRace + "Head" + gender, 2, "head_skin").ToList<UnityEngine.Object>();
            extra.Parts[(RaceData.BodyPart.Hair, gender)] = Parts(extraRace + "Hair" + gender, 3, "hair").ToList<UnityEngine.Object>();
            extra.Parts[(RaceData.BodyPart.HairColor, gender)] = new() { new Material(extraRace + "HairGreen"), new Material(extraRace + "HairRed") };
            extra.Parts[(RaceData.BodyPart.Body, gender)] = new() { Part(extraRace + "Body" + gender, "body_skin", "tail") };
            extra.Parts[(RaceData.BodyPart.Feet, gender)] = new() { Part(extraRace + "Feet" + gender, "feet_skin", "claws") };
            // These two Skin calls take s_skins positions 6 (male) and 7 (female), so their red
            // channels are 0.06 and 0.07.
            extra.RaceMaterials[gender] = Skin(extraRace + "Scales" + gender);
        }
        // The race is appended to RacesByIndex, so its index equals the number of races registered
        // before it: 3 when the three default races came first.
        ModdedCharacterVisualData.AddRace(extra);
        Console.WriteLine("races: " + string.Join(", ", ModdedCharacterVisualData.modRaces.Keys));
    }

    /// <summary>
    /// The preview object keeps UseDefaultVisuals false. The gear transforms are empty objects.
    /// </summary>
    public static CharacterCreationPanel NewPanel() => new CharacterCreationPanel
    {
        m_characterVisuals = new GameObject("Preview").AddComponent<CharacterVisuals>(),
        m_gearBodyMale = new GameObject("GearBodyMale").transform,
        m_gearBodyFemale = new GameObject("GearBodyFemale").transform,
    };

    // Picks the race by its place in the selector, as the player would; an unknown id selects nothing.
    public static void Create(CharacterCreationPanel panel, string race, int gender, int head, int hairStyle, int hairColor)
    {
        // IndexOf matches the exact string, case included, and gives -1 when no entry matches.
        int index = Array.IndexOf(panel.m_skinSelector.m_stringSelector.m_content, race);
        if (index >= 0)
            panel.OnSkinChanged(index);
        else
            panel.m_skinSelector.m_stringSelector.Index = -1;
        panel.OnSexeChanged(gender);
        // The head index is written directly and then clamped by RefreshHeadIndex to MaxLimit - 1;
        // for example, 7 with three heads becomes 2.
        panel.m_headVariationIndex = head;
        panel.RefreshHeadIndex();
        // Hair style and colour go through the panel's handlers, which store them without a range
        // check.
        panel.OnHairStyleChanged(hairStyle);
        panel.OnHairColorChanged(hairColor);
    }

    public static CharacterSave Confirm(CharacterCreationPanel panel)
    {
        CharacterSave chosen = null;
        // The listener captures chosen. OnConfirmSave raises the event before it returns, so
        // chosen is set by the time it is read.
        panel.onSaveSelected.AddListener(save => chosen = save);
        panel.OnConfirmSave();
        return chosen;
    }

    // Loads the save into a new character with default visuals, as the game does when it spawns one.
    public static CharacterVisuals LoadInGame(CharacterSave save)
    {
        // The UID comes from SaveManager, such as "character1" for the first new save.
        Character character = new Character { UID = save.PSave.UID };
        CharacterManager.Instance.m_characters[character.UID] = character;
        character.LoadCharSave(save.PSave);
        CharacterVisuals visuals = new GameObject(character.UID).AddComponent<CharacterVisuals>();
        visuals.m_character = character;
        // Without this flag, InitDefaultVisuals returns at once and VisualPresets stays null, so
        // no head, hair, body or feet would load.
        visuals.UseDefaultVisuals = true;
        visuals.InitDefaultVisuals();
        _ = visuals.VisualPresets;
        return visuals;
    }

    public static GameObject Part(string name, params string[] materials)
    {
        // Material names matter here: any name containing "_skin" marks a slot that
        // ApplySkinMaterial replaces with the character's skin. Each call makes new Material
        // objects.
        GameObject part = new GameObject(name);
        part.AddComponent<SkinnedMeshRenderer>().sharedMaterials = materials.Select(m => new Material(m)).ToArray();
        part.AddComponent<ArmorVisuals>();
        return part;
    }

    /// <summary>
    /// Names run from the prefix plus 0 upward, such as "Hair0" to "Hair4" for five hairs.
    /// </summary>
    public static GameObject[] Parts(string prefix, int count, string material) => Enumerable.Range(0, count).Select(i => Part(prefix + i, material)).ToArray();

    /// <summary>
    /// Lists the part's name with its renderer's materials, as Describe(Material) reports them, or
    /// "none" when there is no part.
    /// </summary>
    private static string Describe(ArmorVisuals visuals) => visuals == null ? "none" : $"{visuals.name} [{string.Join(", ", visuals.Renderer.sharedMaterials.Select(Describe))}]";

    // Each skin gets its own colour, so a "_skin" slot that took a copy of it can be told apart.
    private static Material Skin(string name)
    {
        // Red is the skin's position divided by 100, so the first skin gets 0 and the second 0.01.
        // Green and blue at 0.5 and alpha at 1 are the same for every skin.
        s_skins.Add(new Material(name) { color = new Color(s_skins.Count / 100f, 0.5f, 0.5f, 1f) });
        return s_skins[^1];
    }

    private static string Describe(Material material)
    {
        if (material == null)
            return "none";
        // Zero alpha is reported before any skin matching is tried.
        if (material.color.a == 0f)
            return material.name + " (transparent)";
        // Matches on red and green only and takes the first skin where both are equal. A material
        // with a skin's colour but a different name is reported as a copy of that skin.
        Material skin = s_skins.FirstOrDefault(s => s.color.r == material.color.r && s.color.g == material.color.g);
        return skin == null || skin.name == material.name ? material.name : $"{material.name} = copy of {skin.name}";
    }

    /// <summary>
    /// RaceGUID prints as empty when the data is not a ModdedCharacterVisualData, because the
    /// as-cast gives null.
    /// </summary>
    private static string Describe(CharacterVisualData data) => $"{data.GetType().Name} race '{(data as ModdedCharacterVisualData)?.RaceGUID}', {data.Gender}, skin {data.SkinIndex}, head {data.HeadVariationIndex}, hair {data.HairStyleIndex}, colour {data.HairColorIndex}";
}
