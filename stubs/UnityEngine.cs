// Stand-in for the Unity engine (UnityEngine): only the types and members the plug-in touches.
// Nothing is rendered; objects keep names, materials, components, active state and parents so
// that results can be read back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Holds in memory only what the plug-in's tests read back, and differs from Unity where noted
    /// below.
    /// </summary>
    public class Object
    {
        public string name;

        /// <summary>
        /// Only a null check here; Unity's operator also gives false for an object that has been
        /// destroyed.
        /// </summary>
        public static implicit operator bool(Object _object) => _object is not null;

        /// <summary>
        /// For a component this copies just that component, still bound to the same GameObject;
        /// Unity would clone the whole GameObject and return the copy's component.
        /// </summary>
        public static T Instantiate<T>(T _original) where T : Object => (T)_original.Clone();

        protected virtual Object Clone() => (Object)MemberwiseClone();
    }

    public class GameObject : Object
    {
        private readonly List<Component> m_components = new();

        public GameObject(string _name)
        {
            name = _name;
            AddComponent<Transform>();
        }

        public bool activeSelf { get; private set; } = true;

        public Transform transform => GetComponent<Transform>();

        public void SetActive(bool _value) => activeSelf = _value;

        public T GetComponent<T>() where T : Component => m_components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            m_components.Add(component);
            return component;
        }

        protected override Object Clone()
        {
            GameObject copy = new GameObject(name + "(Clone)") { activeSelf = activeSelf };
            copy.m_components.Clear();
            foreach (Component component in m_components)
            {
                Component part = (Component)component.CloneComponent();
                part.gameObject = copy;
                part.name = copy.name;
                copy.m_components.Add(part);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal virtual Object CloneComponent() => Clone();
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }

        /// <summary>
        /// The second argument is ignored; Unity uses it to decide whether world position is kept.
        /// </summary>
        public void SetParent(Transform _parent, bool _worldPositionStays) => parent = _parent;

        // The game's extension that zeroes the local position, rotation and scale; no positions are kept here.
        public void ResetLocal() { }

        internal override Object CloneComponent()
        {
            Transform copy = (Transform)Clone();
            copy.parent = null;
            return copy;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float _r, float _g, float _b, float _a)
        {
            r = _r; g = _g; b = _b; a = _a;
        }
    }

    public struct Bounds
    {
        public float size;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, int> m_ints = new();
        private readonly HashSet<string> m_disabledKeywords = new();

        public int renderQueue = 2000;
        public Color color = new Color(1f, 1f, 1f, 1f);

        public Material(string _name)
        {
            name = _name;
        }

        public Material(Material _source)
        {
            name = _source.name;
            renderQueue = _source.renderQueue;
            color = _source.color;
            m_ints = new Dictionary<string, int>(_source.m_ints);
            m_disabledKeywords = new HashSet<string>(_source.m_disabledKeywords);
        }

        public void SetInt(string _name, int _value) => m_ints[_name] = _value;

        public void DisableKeyword(string _keyword) => m_disabledKeywords.Add(_keyword);
    }

    public class SkinnedMeshRenderer : Component
    {
        private Material[] m_materials = Array.Empty<Material>();

        public Bounds localBounds;

        // Like the engine, the getter hands back a copy of the array.
        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = (Material[])value.Clone();
        }

        public Material material
        {
            // Returns the shared first material; Unity's getter makes and returns an instance of
            // it instead.
            get => m_materials.FirstOrDefault();
            set
            {
                if (m_materials.Length == 0)
                    m_materials = new Material[1];
                m_materials[0] = value;
            }
        }

        internal override Object CloneComponent()
        {
            SkinnedMeshRenderer copy = (SkinnedMeshRenderer)Clone();
            copy.m_materials = (Material[])m_materials.Clone();
            return copy;
        }
    }

    public static class Mathf
    {
        public static int Clamp(int _value, int _min, int _max) => Math.Min(Math.Max(_value, _min), _max);
    }

    public static class Application
    {
        // The stand-in always runs as the game, never inside the editor.
        public static bool isPlaying => true;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        private readonly List<Action<T0>> m_listeners = new();

        public void AddListener(Action<T0> _call) => m_listeners.Add(_call);

        public void Invoke(T0 _arg)
        {
            foreach (Action<T0> listener in m_listeners)
                listener(_arg);
        }
    }
}
