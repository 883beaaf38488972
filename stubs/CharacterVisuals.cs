// Stand-in for the game's CharacterVisuals: the default head, hair, body and feet of a character,
// the gear it wears, and the creation-preview loaders. Parts are instantiated from the presets.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class CharacterVisuals : Component
{
    public Character m_character;
    public CharacterVisualsPresets m_visualsPresets;
    public Material m_skinMat;
    public bool UseDefaultVisuals;
    public bool m_largeBounds;
    public Dictionary<string, ArmorVisuals> m_armorVisualPreview = new Dictionary<string, ArmorVisuals>();
    public Bounds[] m_visualsSkinnedMeshCenterSize = new Bounds[4];
    public ArmorVisuals[] EditorDefaultVisuals = new ArmorVisuals[3];
    public ArmorVisuals m_defaultHeadVisuals;
    public ArmorVisuals m_defaultBodyVisuals;

    public CharacterVisualData VisualData => m_character.VisualData;

    public Transform Head { get; set; }
    public ArmorVisuals DefaultHeadVisuals { get => m_defaultHeadVisuals; set => m_defaultHeadVisuals = value; }
    public ArmorVisuals DefaultBodyVisuals { get => m_defaultBodyVisuals; set => m_defaultBodyVisuals = value; }
    public ArmorVisuals DefaultFootVisuals { get; set; }
    public ArmorVisuals DefaultHairVisuals { get; set; }
    public ArmorVisuals DefaultHelmVisuals { get; set; }
    public ArmorVisuals EquippedBodyVisuals { get; set; }
    public ArmorVisuals EquippedFootVisuals { get; set; }

    public CharacterVisualsPresets VisualPresets
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            if (m_visualsPresets == null && UseDefaultVisuals)
            {
                m_visualsPresets = CharacterManager.CharacterVisualsPresets;
                m_skinMat = (VisualData.Gender == Character.Gender.Male ? m_visualsPresets.MSkins : m_visualsPresets.FSkins)[VisualData.SkinIndex];
            }
            return m_visualsPresets;
        }
    }

    public Transform InstantiateVisuals(Transform _prefab, Transform _parent)
    {
        Transform instance = Object.Instantiate(_prefab.gameObject).transform;
        instance.SetParent(_parent, false);
        return instance;
    }

    // The game binds the renderer to the character's skeleton here; there is no skeleton to bind.
    public void FinalizeSkinnedRenderer(SkinnedMeshRenderer _renderer)
    {
    }

    public bool ShouldLoadDefaultHead() => UseDefaultVisuals;
    public bool ShouldLoadDefaultArmor() => UseDefaultVisuals;
    public bool ShouldLoadDefaultBoots() => UseDefaultVisuals;

    public void SetSkinnedMeshRendersLarge(bool _large) => m_largeBounds = _large;

    public void ResetDataCharacterCreation()
    {
        foreach (ArmorVisuals preview in m_armorVisualPreview.Values)
            preview.gameObject.SetActive(false);
    }

    public void LoadCharacterCreationHead(int _skinIndex, int _gender, int _headVariationIndex)
    {
        string key = string.Format("previewVisualHead_{0}_{1}_{2}", _gender, _skinIndex, _headVariationIndex);
        if (!m_armorVisualPreview.ContainsKey(key))
        {
            DefaultHeadVisuals = LoadPart(CharacterManager.CharacterVisualsPresets.GetHeads(_skinIndex, (Character.Gender)_gender)[_headVariationIndex]);
            m_armorVisualPreview.Add(key, DefaultHeadVisuals);
        }
        m_armorVisualPreview[key].gameObject.SetActive(true);
    }

    public void LoadCharacterCreationHair(int _hairStyleIndex, int _hairColorIndex)
    {
        string key = string.Format("previewVisualHair_{0}", _hairStyleIndex);
        if (!m_armorVisualPreview.ContainsKey(key))
        {
            DefaultHairVisuals = LoadPart(CharacterManager.CharacterVisualsPresets.Hairs[_hairStyleIndex]);
            m_armorVisualPreview.Add(key, DefaultHairVisuals);
        }
        m_armorVisualPreview[key].gameObject.SetActive(true);
        if (_hairStyleIndex != 0)
            m_armorVisualPreview[key].Renderer.material = CharacterManager.CharacterVisualsPresets.HairMaterials[_hairColorIndex];
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitDefaultVisuals()
    {
        if (!UseDefaultVisuals)
            return;
        LoadDefaultHead();
        LoadDefaultHelm();
        LoadDefaultBody();
        LoadDefaultBoots();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadDefaultHead()
    {
        if (!ShouldLoadDefaultHead())
            return;
        DefaultHeadVisuals = LoadPart(VisualPresets.GetHeads(VisualData.SkinIndex, VisualData.Gender)[VisualData.HeadVariationIndex]);
        Head = DefaultHeadVisuals.transform;
    }

    // The default helm slot holds the character's hair.
    public void LoadDefaultHelm()
    {
        DefaultHelmVisuals = LoadPart(VisualPresets.Hairs[VisualData.HairStyleIndex]);
        if (VisualData.HairStyleIndex != 0)
            DefaultHelmVisuals.Renderer.material = VisualPresets.HairMaterials[VisualData.HairColorIndex];
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadDefaultBody()
    {
        if (!ShouldLoadDefaultArmor())
            return;
        DefaultBodyVisuals = LoadPart(VisualData.Gender == Character.Gender.Male ? VisualPresets.MDefaultBody : VisualPresets.FDefaultBody);
        ApplySkinMaterial(DefaultBodyVisuals.Renderer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadDefaultBoots()
    {
        if (!ShouldLoadDefaultBoots())
            return;
        DefaultFootVisuals = LoadPart(VisualData.Gender == Character.Gender.Male ? VisualPresets.MDefaultFeet : VisualPresets.FDefaultFeet);
        ApplySkinMaterial(DefaultFootVisuals.Renderer);
    }

    // Puts the character's skin material in place of every "_skin" material of the renderer.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplySkinMaterial(SkinnedMeshRenderer _renderer)
    {
        Material skin = VisualPresets == null ? null : m_skinMat;
        _renderer.sharedMaterials = _renderer.sharedMaterials.Select(m => m.name.Contains("_skin") && skin != null ? skin : m).ToArray();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EquipVisuals(EquipmentSlot.EquipmentSlotIDs _slotID, ArmorVisuals _visuals)
    {
        _visuals.ApplyToCharacterVisuals(this);
        _visuals.transform.SetParent(transform, false);
        if (_slotID == EquipmentSlot.EquipmentSlotIDs.Chest)
            EquippedBodyVisuals = _visuals;
        else if (_slotID == EquipmentSlot.EquipmentSlotIDs.Foot)
            EquippedFootVisuals = _visuals;
        ActivateDefaultVisuals(_slotID, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ActivateDefaultVisuals(EquipmentSlot.EquipmentSlotIDs _slotID, bool _activate)
    {
        ArmorVisuals visuals = _slotID switch
        {
            EquipmentSlot.EquipmentSlotIDs.Helmet => DefaultHelmVisuals,
            EquipmentSlot.EquipmentSlotIDs.Chest => DefaultBodyVisuals,
            _ => DefaultFootVisuals,
        };
        if (visuals)
            visuals.gameObject.SetActive(_activate);
        SetSkinnedMeshRendersLarge(m_largeBounds);
    }

    private ArmorVisuals LoadPart(GameObject _prefab)
    {
        Transform part = InstantiateVisuals(_prefab.transform, transform);
        ArmorVisuals visuals = part.GetComponent<ArmorVisuals>();
        visuals.ApplyToCharacterVisuals(this);
        visuals.gameObject.SetActive(true);
        FinalizeSkinnedRenderer(visuals.Renderer);
        return visuals;
    }
}
