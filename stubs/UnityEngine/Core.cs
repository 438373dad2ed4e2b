// Plain stand-in for the Unity engine (not Unity's code): objects, game objects and components.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Base of every engine object. A destroyed object compares equal to null, like in Unity.
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string objectName = "";
        internal bool destroyed;      // Destroy has been carried out
        internal bool pendingDestroy; // Destroy was asked for, carried out at the end of the frame

        public virtual string name { get => objectName; set => objectName = value; }

        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object _other)
        {
            if (_other is Object other) return Compare(this, other);
            return _other == null && destroyed;
        }

        internal static bool IsAlive(Object _obj) => _obj is not null && !_obj.destroyed;

        static bool Compare(Object _a, Object _b)
        {
            bool aNull = _a is null, bNull = _b is null;
            if (aNull && bNull) return true;
            if (bNull) return _a.destroyed;
            if (aNull) return _b.destroyed;
            return ReferenceEquals(_a, _b);
        }

        public static bool operator ==(Object _a, Object _b) => Compare(_a, _b);
        public static bool operator !=(Object _a, Object _b) => !Compare(_a, _b);
        public static implicit operator bool(Object _obj) => IsAlive(_obj);

        // Carried out at the end of the current frame (or of the next one when called between frames).
        public static void Destroy(Object _obj) => Engine.QueueDestroy(_obj);

        public static void DontDestroyOnLoad(Object _target)
        {
            GameObject go = _target as GameObject ?? (_target as Component)?.gameObject;
            if (!IsAlive(go)) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.SetSceneRecursive(SceneManager.DontDestroyScene);
        }

        public static T Instantiate<T>(T _original) where T : Object
            => Cloner.Instantiate(_original, null, false, null, null);
        public static T Instantiate<T>(T _original, Transform _parent) where T : Object
            => Cloner.Instantiate(_original, _parent, false, null, null);
        public static T Instantiate<T>(T _original, Transform _parent, bool _instantiateInWorldSpace) where T : Object
            => Cloner.Instantiate(_original, _parent, _instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T _original, Vector3 _position, Quaternion _rotation) where T : Object
            => Cloner.Instantiate(_original, null, true, _position, _rotation);
        public static T Instantiate<T>(T _original, Vector3 _position, Quaternion _rotation, Transform _parent) where T : Object
            => Cloner.Instantiate(_original, _parent, true, _position, _rotation);

        // Only live objects on active game objects; prefabs sit under an inactive holder, so they never show.
        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (T found in FindAll<T>()) return found;
            return null;
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();

        static IEnumerable<T> FindAll<T>() where T : Object
        {
            if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object))
            {
                foreach (GameObject go in Engine.objects.ToArray())
                    if (!go.destroyed && !go.pendingDestroy && go.activeInHierarchy && go is T found) yield return found;
                if (typeof(T) == typeof(GameObject)) yield break;
            }
            foreach (Component c in Engine.components.ToArray())
                if (c is T found && !c.destroyed && !Engine.Doomed(c) && c.gameObject.activeInHierarchy) yield return found;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        internal bool active = true;

        public Transform transform { get; }
        /// <summary>
        /// Any string can be set as a tag in this stub, and CompareTag only compares strings,
        /// unlike Unity, which raises an error for a tag not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept as the layer here, unlike Unity, which only accepts layers 0 to 31 and
        /// reports an error for others.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string _name)
        {
            name = _name;
            transform = new Transform();
            transform.go = this;
            components.Add(transform);
            sceneData = Engine.TargetScene;
            Engine.Register(this);
            Engine.Register(transform);
        }

        public GameObject(string _name, params Type[] _components) : this(_name)
        {
            foreach (Type type in _components) AddComponent(type);
        }

        public GameObject gameObject => this;
        public Scene scene => new Scene(sceneData);
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string _tag) => tag == _tag;

        // Waking (Awake) happens when the object becomes active in the hierarchy.
        public void SetActive(bool _value)
        {
            if (active == _value) return;
            bool wasActive = activeInHierarchy;
            active = _value;
            Engine.HierarchyChanged(this, wasActive);
        }

        internal void SetSceneRecursive(SceneData _scene)
        {
            sceneData = _scene;
            foreach (Transform child in transform.children) child.gameObject.SetSceneRecursive(_scene);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type _type)
        {
            if (_type == typeof(Transform)) return transform;
            if (!typeof(Component).IsAssignableFrom(_type) || _type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + _type);
                return null;
            }
            foreach (RequireComponent req in _type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && !needed.IsAbstract && GetComponent(needed) == null) AddComponent(needed);
            var component = (Component)Activator.CreateInstance(_type, true);
            Attach(component);
            // Only Awake runs when a component is added in this stub, and no OnEnable or OnDisable
            // is ever called. Unity follows Awake with OnEnable for an enabled behaviour.
            Engine.Wake(component);
            return component;
        }

        internal void Attach(Component _component)
        {
            _component.go = this;
            components.Add(_component);
            Engine.Register(_component);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found && !c.destroyed) return found;
            return default;
        }

        public Component GetComponent(Type _type)
        {
            foreach (Component c in components)
                if (_type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (c is T found && !c.destroyed) list.Add(found);
            return list.ToArray();
        }

        // Self first, then the children depth-first; only active objects unless _includeInactive.
        public T GetComponentInChildren<T>(bool _includeInactive = false)
        {
            if (!_includeInactive && !activeInHierarchy) return default;
            return FindInChildren<T>(this, _includeInactive, out T found) ? found : default;
        }

        static bool FindInChildren<T>(GameObject _go, bool _includeInactive, out T _found)
        {
            foreach (Component c in _go.components)
                if (c is T match && !c.destroyed) { _found = match; return true; }
            foreach (Transform child in _go.transform.children)
                if ((_includeInactive || child.gameObject.active) && FindInChildren(child.gameObject, _includeInactive, out _found))
                    return true;
            _found = default;
            return false;
        }

        public T[] GetComponentsInChildren<T>(bool _includeInactive = false)
        {
            var list = new List<T>();
            if (_includeInactive || activeInHierarchy) CollectInChildren(this, _includeInactive, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(GameObject _go, bool _includeInactive, List<T> _list)
        {
            foreach (Component c in _go.components)
                if (c is T match && !c.destroyed) _list.Add(match);
            foreach (Transform child in _go.transform.children)
                if (_includeInactive || child.gameObject.active) CollectInChildren(child.gameObject, _includeInactive, _list);
        }
    }

    public class Component : Object
    {
        // Engine bookkeeping, never copied by Instantiate.
        internal GameObject go;
        internal bool awoken, started;
        internal Messages messages;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string _tag) => go.CompareTag(_tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type _type) => go.GetComponent(_type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool _includeInactive = false) => go.GetComponentInChildren<T>(_includeInactive);
        public T[] GetComponentsInChildren<T>(bool _includeInactive = false) => go.GetComponentsInChildren<T>(_includeInactive);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        /// <summary>
        /// Setting enabled only changes the flag here. Unity also calls OnEnable or OnDisable when
        /// the value changes.
        /// </summary>
        public bool enabled { get => isEnabled; set => isEnabled = value; }
    }

    // Messages (Awake, Start, FixedUpdate, Update, OnDestroy) are found by name, private ones too.
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator _routine) => Engine.StartCoroutine(this, _routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type _type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(_type, true);
            so.name = "";
            // Only Awake is called on a new ScriptableObject here, while Unity also calls OnEnable
            // right after it.
            Engine.Invoke(so, Engine.FindMethod(_type, "Awake"));
            return so;
        }
    }

    /// <summary>
    /// This Sprite has no members, unlike Unity's, which carries texture, rect, pivot and other
    /// data.
    /// </summary>
    public class Sprite : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        /// <summary>
        /// Unity's Material has no parameterless constructor and is made from a shader or another
        /// material. This one needs neither and is named Material.
        /// </summary>
        public Material() { name = "Material"; }
    }
}
