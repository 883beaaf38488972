/*
 * Runs the plug-in through xunit facts that build a character creation panel, confirm it into a
 * save, load that save in game and check selectors, saved visual data, network strings and the
 * loaded body parts. The facts share static state: ModdedCharacterVisualData keeps its race table
 * across Program.Start calls, which is why two facts add a race only when GetRace does not already
 * find it and why the assembly attribute turns off parallel runs. Panel builds a filled panel,
 * InGame goes on to confirm and load it, and IsCopyOf tells a material copy from its source.
 */
using Outerward;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the plug-in as the example does and goes through the game's own methods.
public class PluginTests
{
    /// <summary>
    /// The order matters: Start comes before NewPanel, and StartInit fills the selectors before
    /// Create picks the race and indices. Per the save and preview facts, gender 1 gives Female and
    /// 0 gives Male.
    /// </summary>
    private static CharacterCreationPanel Panel(string race, int gender, int head, int hairStyle, int hairColor)
    {
        Program.Start("Lizard");
        CharacterCreationPanel panel = Program.NewPanel();
        panel.StartInit();
        Program.Create(panel, race, gender, head, hairStyle, hairColor);
        return panel;
    }

    /// <summary>
    /// Defaults to a female character with head 1, hair style 2 and hair colour 1, then saves it
    /// and loads that save in game.
    /// </summary>
    private static CharacterVisuals InGame(string race, int gender = 1) => Program.LoadInGame(Program.Confirm(Panel(race, gender, 1, 2, 1)));

    /// <summary>
    /// Compares only the red and green channels, so a copy whose alpha was changed (as with the
    /// equipped robe below) still counts as a copy, while the same reference does not.
    /// </summary>
    private static bool IsCopyOf(Material material, Material source) => material != source && material.color.r == source.color.r && material.color.g == source.color.g;

    [Fact]
    public void StartInit_ListsTheDefaultRacesThenTheAddedOne()
    {
        CharacterCreationPanel panel = Panel("White", 0, 0, 0, 0);

        // The skin selector lists the race table's keys in order, so selector index 1 is Black and
        // index 3 is Lizard.
        Assert.Equal(ModdedCharacterVisualData.modRaces.Keys, panel.m_skinSelector.m_stringSelector.m_content);
        Assert.Equal(new[] { "White", "Black", "Asian", "Lizard" }, panel.m_skinSelector.m_stringSelector.m_content.Take(4));
        Assert.Equal(CharacterManager.CharacterVisualsPresets.GetTotalRaces(), panel.m_skinSelector.MaxLimit);
        Assert.Same(ModdedCharacterVisualData.GetRace("Black"), ModdedCharacterVisualData.RacesByIndex[1]);
    }

    [Fact]
    public void RaceChange_ClampsHairStyleAndColourToTheRaceLists()
    {
        // White allows hair style 4 and colour 3, so nothing is clamped yet.
        CharacterCreationPanel panel = Panel("White", 1, 0, 4, 3);
        Assert.Equal((4, 3), (panel.m_hairStyleIndex, panel.m_hairColorIndex));

        panel.OnSkinChanged(3);

        // Switching to index 3 (Lizard) clamps to its shorter lists: 3 hair styles turn index 4
        // into 2 and 2 colours turn 3 into 1; each selector's Value is the index plus one.
        Assert.Equal((2, 3, 3), (panel.m_hairStyleIndex, panel.m_hairStyleSelector.MaxLimit, panel.m_hairStyleSelector.Value));
        Assert.Equal((1, 2, 2), (panel.m_hairColorIndex, panel.m_hairColorSelector.MaxLimit, panel.m_hairColorSelector.Value));
    }

    [Fact]
    public void RefreshHeadIndex_ClampsTheHeadToTheRaceHeads()
    {
        CharacterCreationPanel panel = Panel("Lizard", 0, 5, 0, 0);

        // Lizard has 2 heads, so head 5 is clamped to the last index, 1.
        Assert.Equal((1, 2, 2), (panel.m_headVariationIndex, panel.m_faceSelector.MaxLimit, panel.m_faceSelector.Value));
    }

    [Fact]
    public void RefreshCharPreview_LoadsRaceHeadAndHairAndReusesThemOnTheNextCall()
    {
        CharacterCreationPanel panel = Panel("Lizard", 1, 1, 2, 1);
        panel.RefreshCharPreview();
        // Preview keys are built as part, gender number, race and index, here head 1 and hair
        // style 2 for a female Lizard.
        ArmorVisuals head = panel.m_characterVisuals.m_armorVisualPreview["previewVisualHead_1_Lizard_1"];
        ArmorVisuals hair = panel.m_characterVisuals.m_armorVisualPreview["previewVisualHair_1_Lizard_2"];

        panel.RefreshCharPreview();

        Assert.StartsWith("LizardHeadFemale1", head.name);
        Assert.Equal("LizardHairRed", hair.Renderer.material.name);
        // Still two entries after the second refresh, so the cached head and hair are reused
        // instead of being added again.
        Assert.Equal(2, panel.m_characterVisuals.m_armorVisualPreview.Count);
        Assert.True(head.gameObject.activeSelf && hair.gameObject.activeSelf);
        Assert.Same(head, panel.m_characterVisuals.DefaultHeadVisuals);
        Assert.False(panel.m_refreshPreviewWanted);
        Assert.True(panel.m_gearBodyFemale.gameObject.activeSelf && !panel.m_gearBodyMale.gameObject.activeSelf);
    }

    [Fact]
    public void OnConfirmSave_StoresTheRaceAndTheLegacySkinRule()
    {
        CharacterCreationPanel panel = Panel("Lizard", 1, 1, 2, 1);
        panel.m_legacy = new CharacterSave();
        // The chest list's items are expected back in the same order in PendingLegacyData.
        panel.m_legacy.LegacyChestSave.LegacyChestList.AddRange(new[] { new LegacyChestData { StoredItemID = 4000220 }, new LegacyChestData { StoredItemID = 7 } });

        CharacterSave save = Program.Confirm(panel);

        ModdedCharacterVisualData data = Assert.IsType<ModdedCharacterVisualData>(save.PSave.VisualData);
        Assert.Equal(("Lizard", Character.Gender.Female, 1, 2, 1), (data.RaceGUID, data.Gender, data.HeadVariationIndex, data.HairStyleIndex, data.HairColorIndex));
        // The race travels in RaceGUID, and the test expects SkinIndex to hold -999 instead of a
        // vanilla skin index.
        Assert.Equal(-999, data.SkinIndex);
        Assert.Equal(new[] { 4000220, 7 }, save.PSave.PendingLegacyData.Select(c => c.StoredItemID));

        panel.m_legacy = new CharacterSave();
        // A legacy save with an empty chest list gives null instead of an empty list.
        Assert.Null(Program.Confirm(panel).PSave.PendingLegacyData);
    }

    [Fact]
    public void SaveAndLoad_KeepTheRace()
    {
        CharacterSave save = Program.Confirm(Panel("Lizard", 1, 1, 2, 1));
        Character character = Program.LoadInGame(save).m_character;

        // The race must survive three paths: the loaded character, the save after PrepareSave and
        // a new CharacterSaveData built from the character.
        save.PrepareSave();

        Assert.Equal("Lizard", Assert.IsType<ModdedCharacterVisualData>(character.VisualData).RaceGUID);
        Assert.Equal("Lizard", Assert.IsType<ModdedCharacterVisualData>(save.PSave.VisualData).RaceGUID);
        Assert.Equal("Lizard", Assert.IsType<ModdedCharacterVisualData>(new CharacterSaveData(character).VisualData).RaceGUID);
    }

    [Fact]
    public void VanillaSave_LoadsAsItsDefaultRaceAndSendsTheClampedRaceString()
    {
        Program.Start("Lizard");
        Character character = new Character { UID = "old" };
        // The hair and head values lie past the ranges the previous facts use, so the encoded
        // string is expected to carry clamped values.
        character.LoadCharSave(new CharacterSaveData { VisualData = new CharacterVisualData { Gender = Character.Gender.Female, SkinIndex = 2, HairStyleIndex = 20, HairColorIndex = 12, HeadVariationIndex = 3 } });

        // SkinIndex 2 maps to the third default race, Asian, and the loaded data becomes a
        // ModdedCharacterVisualData.
        Assert.Equal("Asian", Assert.IsType<ModdedCharacterVisualData>(character.VisualData).RaceGUID);
        // The loaded data encodes six values while a plain CharacterVisualData with similar
        // fields, on the next line, encodes five; both go through Encryptor.EncodeString before
        // comparison.
        Assert.Equal(Encryptor.EncodeString("1;14;10;-1;1;0;"), character.VisualData.ToNetworkData());
        Assert.Equal(Encryptor.EncodeString("1;3;2;1;0;"), new CharacterVisualData { Gender = Character.Gender.Female, SkinIndex = 1, HairStyleIndex = 3, HairColorIndex = 2 }.ToNetworkData());
    }

    [Fact]
    public void InGameLoaders_BuildTheRacePartsWithTheRaceSkin()
    {
        CharacterVisuals visuals = InGame("Lizard");
        Material scales = ModdedCharacterVisualData.GetRace("Lizard").GetRaceMaterial(Character.Gender.Female);

        Assert.StartsWith("LizardHeadFemale1", visuals.DefaultHeadVisuals.name);
        Assert.Same(visuals.DefaultHeadVisuals.transform, visuals.Head);
        Assert.StartsWith("LizardBodyFemale", visuals.DefaultBodyVisuals.name);
        Assert.StartsWith("LizardFeetFemale", visuals.DefaultFootVisuals.name);
        // The race's female material itself becomes the character's skin material, while body and
        // feet get copies of it that keep the slot name body_skin.
        Assert.Same(scales, visuals.m_skinMat);
        Assert.Equal("body_skin", visuals.DefaultBodyVisuals.Renderer.sharedMaterials[0].name);
        Assert.True(IsCopyOf(visuals.DefaultBodyVisuals.Renderer.sharedMaterials[0], scales));
        Assert.True(IsCopyOf(visuals.DefaultFootVisuals.Renderer.sharedMaterials[0], scales));
    }

    [Fact]
    public void EquippedGear_KeepsForcedDefaultPartsOnlyUnderSkinGear()
    {
        CharacterVisuals lizard = InGame("Lizard");
        // Part builds a test object with the named materials; the robe has a chest_skin slot, the
        // boots have none.
        lizard.EquipVisuals(EquipmentSlot.EquipmentSlotIDs.Chest, Program.Part("Robe", "chest_skin", "cloth").GetComponent<ArmorVisuals>());
        lizard.EquipVisuals(EquipmentSlot.EquipmentSlotIDs.Foot, Program.Part("Boots", "iron").GetComponent<ArmorVisuals>());

        Assert.True(lizard.DefaultBodyVisuals.gameObject.activeSelf);
        // Under skin-showing gear a Lizard keeps its default body active and the robe's skin slot
        // is made fully transparent; the boots, with no skin slot, hide the default feet.
        Assert.Equal(0f, lizard.EquippedBodyVisuals.Renderer.sharedMaterials[0].color.a);
        Assert.False(lizard.DefaultFootVisuals.gameObject.activeSelf);

        lizard.ActivateDefaultVisuals(EquipmentSlot.EquipmentSlotIDs.Foot, true);
        Assert.True(lizard.DefaultFootVisuals.gameObject.activeSelf);

        // A default race takes the other path: the robe hides the default body and its skin slot
        // gets a copy of the race's skin material.
        CharacterVisuals white = InGame("White");
        white.EquipVisuals(EquipmentSlot.EquipmentSlotIDs.Chest, Program.Part("Robe", "chest_skin", "cloth").GetComponent<ArmorVisuals>());
        Assert.False(white.DefaultBodyVisuals.gameObject.activeSelf);
        Assert.True(IsCopyOf(white.EquippedBodyVisuals.Renderer.sharedMaterials[0], white.m_skinMat));
    }

    [Fact]
    public void RaceWithoutSkinOrDefaultArmor_KeepsTheSlotsAndLoadsNothing()
    {
        Program.Start("Lizard");
        // The guard avoids adding Plain again when an earlier run in the same process already
        // added it.
        if (ModdedCharacterVisualData.GetRace("Plain") == null)
        {
            // Plain uses the race material but sets none and gives no default armor, and has parts
            // only for a female, which InGame's default gender picks.
            RaceData plain = new RaceData { RaceGUID = "Plain", UseRaceMaterial = true };
            plain.Parts[(RaceData.BodyPart.Head, Character.Gender.Female)] = new() { Program.Part("PlainHead", "head_skin") };
            plain.Parts[(RaceData.BodyPart.Body, Character.Gender.Female)] = new() { Program.Part("PlainBody", "body_skin") };
            plain.Parts[(RaceData.BodyPart.Feet, Character.Gender.Female)] = new() { Program.Part("PlainFeet", "feet_skin") };
            ModdedCharacterVisualData.AddRace(plain);
        }

        CharacterVisuals visuals = InGame("Plain");
        Assert.Equal("body_skin", visuals.DefaultBodyVisuals.Renderer.sharedMaterials[0].name);

        // With default visuals switched off and cleared, activating the chest and foot slots must
        // not rebuild them.
        visuals.UseDefaultVisuals = false;
        visuals.DefaultBodyVisuals = null;
        visuals.DefaultFootVisuals = null;
        visuals.ActivateDefaultVisuals(EquipmentSlot.EquipmentSlotIDs.Chest, true);
        visuals.ActivateDefaultVisuals(EquipmentSlot.EquipmentSlotIDs.Foot, true);
        Assert.Null(visuals.DefaultBodyVisuals);
        Assert.Null(visuals.DefaultFootVisuals);
    }

    [Fact]
    public void UnknownRace_TakesTheVanillaPaths()
    {
        // An unknown race falls back to vanilla ranges: head 5 becomes 2, hair style 9 becomes 4
        // and colour 9 becomes 3.
        CharacterCreationPanel panel = Panel("Bogus", 0, 5, 9, 9);
        Assert.Equal((2, 4, 3), (panel.m_headVariationIndex, panel.m_hairStyleIndex, panel.m_hairColorIndex));

        panel.RefreshCharPreview();
        Assert.StartsWith("MHeadWhite2", panel.m_characterVisuals.DefaultHeadVisuals.name);

        CharacterVisuals visuals = Program.LoadInGame(Program.Confirm(panel));
        // The saved race stays null, yet the in-game loaders still build the vanilla male White
        // head and body.
        Assert.Null(((ModdedCharacterVisualData)visuals.VisualData).RaceGUID);
        Assert.StartsWith("MHeadWhite2", visuals.DefaultHeadVisuals.name);
        Assert.StartsWith("MBody", visuals.DefaultBodyVisuals.name);
        Assert.Equal("body_skin", visuals.DefaultBodyVisuals.Renderer.sharedMaterials[0].name);
    }

    [Fact]
    public void EmptyRaceList_GivesIndexMinusOneAndSelectorZero()
    {
        Program.Start("Lizard");
        if (ModdedCharacterVisualData.GetRace("Bald") == null)
        {
            RaceData bald = new RaceData { RaceGUID = "Bald" };
            // An empty male hair list, with no hair colour list, lets the Bald fact test clamping
            // against nothing.
            bald.Parts[(RaceData.BodyPart.Hair, Character.Gender.Male)] = new List<Object>();
            ModdedCharacterVisualData.AddRace(bald);
        }

        CharacterCreationPanel panel = Panel("Bald", 0, 0, 2, 0);

        // Clamping against an empty list gives index -1, so the selector shows 0 of 0; hair
        // colour, given no race list, keeps 4 choices.
        Assert.Equal((-1, 0, 0), (panel.m_hairStyleIndex, panel.m_hairStyleSelector.MaxLimit, panel.m_hairStyleSelector.Value));
        Assert.Equal(4, panel.m_hairColorSelector.MaxLimit);
    }
}
