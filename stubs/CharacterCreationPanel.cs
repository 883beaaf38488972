// Stand-in for the game's character-creation panel and its selectors. A selector's value is the
// chosen index plus one; the skin selector also holds the names it shows.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

public class ValueSelector
{
    public int MaxLimit;
    public int Value;

    public void SetValue(int _value) => Value = _value;
}

public class StringSelector
{
    public string[] m_content = [];
    public int Index;

    public string Value => Index >= 0 && Index < m_content.Length ? m_content[Index] : null;
}

public class SkinSelector : ValueSelector
{
    public StringSelector m_stringSelector = new StringSelector();
}

public class CharacterCreationPanel
{
    public SkinSelector m_skinSelector = new SkinSelector();
    public ValueSelector m_faceSelector = new ValueSelector();
    public ValueSelector m_hairStyleSelector = new ValueSelector();
    public ValueSelector m_hairColorSelector = new ValueSelector();

    public Character.Gender m_gender;
    public int m_skinColorIndex;
    public int m_headVariationIndex;
    public int m_hairStyleIndex;
    public int m_hairColorIndex;
    public string m_charName;
    public bool m_refreshPreviewWanted;
    public bool m_creationConfirmed;

    public CharacterVisuals m_characterVisuals;
    public Transform m_gearBodyMale;
    public Transform m_gearBodyFemale;
    public CharacterSave m_legacy;
    public UnityEvent<CharacterSave> onSaveSelected = new UnityEvent<CharacterSave>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartInit()
    {
        CharacterVisualsPresets presets = CharacterManager.CharacterVisualsPresets;
        m_skinSelector.MaxLimit = presets.MSkins.Length;
        m_faceSelector.MaxLimit = presets.MHeadsBlack.Length;
        m_hairStyleSelector.MaxLimit = presets.Hairs.Length;
        m_hairColorSelector.MaxLimit = presets.HairMaterials.Length;
        m_refreshPreviewWanted = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSkinChanged(int _index)
    {
        m_skinColorIndex = _index;
        m_skinSelector.m_stringSelector.Index = _index;
        m_skinSelector.SetValue(_index + 1);
        m_refreshPreviewWanted = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSexeChanged(int _index)
    {
        m_gender = (Character.Gender)_index;
        m_refreshPreviewWanted = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHairStyleChanged(int _index)
    {
        m_hairStyleIndex = _index;
        m_hairStyleSelector.SetValue(_index + 1);
        m_refreshPreviewWanted = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHairColorChanged(int _index)
    {
        m_hairColorIndex = _index;
        m_hairColorSelector.SetValue(_index + 1);
        m_refreshPreviewWanted = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshHeadIndex()
    {
        m_faceSelector.MaxLimit = CharacterManager.CharacterVisualsPresets.MHeadsBlack.Length;
        if (m_headVariationIndex >= m_faceSelector.MaxLimit)
        {
            m_headVariationIndex = m_faceSelector.MaxLimit - 1;
            m_faceSelector.SetValue(m_headVariationIndex + 1);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshCharPreview()
    {
        m_refreshPreviewWanted = false;
        m_characterVisuals.ResetDataCharacterCreation();
        m_characterVisuals.LoadCharacterCreationHead(m_skinColorIndex, (int)m_gender, m_headVariationIndex);
        m_characterVisuals.LoadCharacterCreationHair(m_hairStyleIndex, m_hairColorIndex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnConfirmSave()
    {
        m_creationConfirmed = true;
        CharacterSave save = SaveManager.Instance.CreateNewCharacterSave();
        save.PSave.Name = m_charName;
        save.PSave.VisualData = new CharacterVisualData
        {
            Gender = m_gender,
            SkinIndex = m_skinColorIndex,
            HeadVariationIndex = m_headVariationIndex,
            HairStyleIndex = m_hairStyleIndex,
            HairColorIndex = m_hairColorIndex,
        };
        onSaveSelected.Invoke(save);
    }
}
