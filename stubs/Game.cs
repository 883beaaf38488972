// Stand-in for the game's own classes (its Assembly-CSharp): only the types and members the plug-in
// calls or reads. The methods the plug-in hooks keep the game's names and parameter names, are
// never inlined, and do their plain work so that a patch that lets them run is seen to do so.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Imitates the game's character data. A live Character and a save record copy visual data field by
/// field into a new base CharacterVisualData. PrepareSave refreshes a save from the character that
/// CharacterManager finds by the save's UID. SaveManager numbers the UIDs of new saves from a
/// counter. ToNetworkData joins gender, hair style, hair colour, skin and head with semicolons
/// before base64 encoding.
/// </summary>
public class Character
{
    public enum Gender { Male, Female }

    public string UID;
    public CharacterVisualData VisualData = new CharacterVisualData();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadCharSave(CharacterSaveData _save)
    {
        VisualData = new CharacterVisualData(_save.VisualData);
    }
}

public class CharacterVisualData
{
    public Character.Gender Gender;
    public int SkinIndex;
    public int HeadVariationIndex;
    public int HairStyleIndex;
    public int HairColorIndex;

    public CharacterVisualData()
    {
    }

    public CharacterVisualData(CharacterVisualData _data)
    {
        Gender = _data.Gender;
        SkinIndex = _data.SkinIndex;
        HeadVariationIndex = _data.HeadVariationIndex;
        HairStyleIndex = _data.HairStyleIndex;
        HairColorIndex = _data.HairColorIndex;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string ToNetworkData()
    {
        return Encryptor.EncodeString((int)Gender + ";" + HairStyleIndex + ";" + HairColorIndex + ";" + SkinIndex + ";" + HeadVariationIndex + ";");
    }
}

public static class Encryptor
{
    public static string EncodeString(string _text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(_text));
}

public class LegacyChestData
{
    public int StoredItemID;

    public static LegacyChestData InheritLegacy(LegacyChestData _legacy) => new LegacyChestData { StoredItemID = _legacy.StoredItemID };
}

public class LegacyChestSaveData
{
    public List<LegacyChestData> LegacyChestList = new List<LegacyChestData>();
}

public class CharacterSaveData
{
    public string UID;
    public string Name;
    public CharacterVisualData VisualData = new CharacterVisualData();
    public float Food;
    public float Drink;
    public bool HardcoreMode;
    public List<LegacyChestData> PendingLegacyData;

    public CharacterSaveData()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CharacterSaveData(Character _char)
    {
        UID = _char.UID;
        VisualData = new CharacterVisualData(_char.VisualData);
    }
}

public class CharacterSave
{
    public CharacterSaveData PSave = new CharacterSaveData();
    public LegacyChestSaveData LegacyChestSave = new LegacyChestSaveData();

    // Refreshes the save record from the live character it belongs to.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PrepareSave()
    {
        PSave.VisualData = new CharacterVisualData(CharacterManager.Instance.GetCharacter(PSave.UID).VisualData);
    }
}

public class SaveManager
{
    public static SaveManager Instance = new SaveManager();

    private int m_createdSaves;

    public CharacterSave CreateNewCharacterSave()
    {
        m_createdSaves++;
        CharacterSave save = new CharacterSave();
        save.PSave.UID = "character" + m_createdSaves;
        return save;
    }
}

public class CharacterManager
{
    public static CharacterManager Instance = new CharacterManager();

    // Filled once the game's resources are loaded.
    public static CharacterVisualsPresets m_characterVisualsPresets;

    public static CharacterVisualsPresets CharacterVisualsPresets
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => m_characterVisualsPresets;
    }

    public bool HardcoreMode;
    public Dictionary<string, Character> m_characters = new Dictionary<string, Character>();

    public Character GetCharacter(string _uid) => m_characters.TryGetValue(_uid, out Character character) ? character : null;
}

public class CharacterVisualsPresets
{
    public GameObject[] MHeadsWhite, MHeadsBlack, MHeadsAsian;
    public GameObject[] FHeadsWhite, FHeadsBlack, FHeadsAsian;
    public GameObject[] Hairs;
    public Material[] HairMaterials;
    public Material[] MSkins, FSkins;
    public GameObject MDefaultBody, FDefaultBody, MDefaultFeet, FDefaultFeet;

    public GameObject[] GetHeads(int _skinIndex, Character.Gender _gender)
    {
        GameObject[][] heads = _gender == Character.Gender.Male ? [MHeadsWhite, MHeadsBlack, MHeadsAsian] : [FHeadsWhite, FHeadsBlack, FHeadsAsian];
        return heads[_skinIndex];
    }
}

public class EquipmentSlot
{
    // The game's slot ids; Head, Body and Feet are the older names of the same slots.
    public enum EquipmentSlotIDs
    {
        Helmet, Chest, Foot,
        Head = Helmet, Body = Chest, Feet = Foot
    }
}

public class ArmorVisuals : Component
{
    public SkinnedMeshRenderer Renderer => GetComponent<SkinnedMeshRenderer>();

    public CharacterVisuals Owner { get; private set; }

    public void ApplyToCharacterVisuals(CharacterVisuals _visuals) => Owner = _visuals;
}
