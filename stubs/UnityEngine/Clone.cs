// Plain stand-in for the Unity engine (not Unity's code): Instantiate, cloning a whole hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static T Instantiate<T>(T _original, Transform _parent, bool _worldSpace, Vector3? _position, Quaternion? _rotation) where T : Object
        {
            if (!Object.IsAlive(_original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!Object.IsAlive(_parent)) _parent = null;

            if (_original is not GameObject && _original is not Component)
            {
                // An asset (ScriptableObject, Material...): a copy of its fields.
                var copy = (Object)Activator.CreateInstance(_original.GetType(), true);
                CopyFields(_original, copy, null);
                copy.name = _original.name + "(Clone)";
                return (T)copy;
            }

            GameObject srcRoot = _original as GameObject ?? ((Component)(Object)_original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject clone = CloneTree(srcRoot, map, pairs);
            foreach ((Component src, Component dst) in pairs) CopyFields(src, dst, map);
            clone.name = srcRoot.name + "(Clone)";

            Transform srcT = srcRoot.transform, t = clone.transform;
            if (_parent != null)
            {
                t.parentT = _parent;
                _parent.children.Add(t);
                clone.SetSceneRecursive(_parent.gameObject.sceneData);
                if (_position.HasValue) { t.position = _position.Value; t.rotation = _rotation.Value; }
                else if (_worldSpace) { t.position = srcT.position; t.rotation = srcT.rotation; }
            }
            else
            {
                clone.SetSceneRecursive(Engine.TargetScene);
                t.localPosition = _position ?? srcT.position;
                t.localRotation = _rotation ?? srcT.rotation;
                t.localScale = srcT.lossyScale;
            }

            Engine.WakeTree(clone);
            return _original is GameObject ? (T)(Object)clone : (T)map[_original];
        }

        // New objects with the same names, flags and locals; components created empty, filled later.
        static GameObject CloneTree(GameObject _src, Dictionary<Object, Object> _map, List<(Component, Component)> _pairs)
        {
            var go = new GameObject(_src.name) { active = _src.active, tag = _src.tag, layer = _src.layer };
            go.transform.localPosition = _src.transform.localPosition;
            go.transform.localRotation = _src.transform.localRotation;
            go.transform.localScale = _src.transform.localScale;
            _map[_src] = go;
            _map[_src.transform] = go.transform;
            foreach (Component c in _src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                _map[c] = copy;
                _pairs.Add((c, copy));
            }
            foreach (Transform child in _src.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, _map, _pairs);
                childCopy.transform.parentT = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        // Every instance field of the class and its bases, except the engine's own bookkeeping.
        static FieldInfo[] Fields(Type _type)
        {
            if (fieldCache.TryGetValue(_type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            // This takes every instance field, public or private, whatever its attributes. So
            // clones carry values Unity would leave at their initial defaults: Unity copies only
            // serialized fields, and never Dictionary, HashSet or Queue fields, which this stub
            // copies.
            for (Type k = _type; k != null && k != typeof(object) && k != typeof(Object) && k != typeof(Component)
                && k != typeof(MonoBehaviour) && k != typeof(Transform); k = k.BaseType)
                list.AddRange(k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fieldCache[_type] = list.ToArray();
        }

        static void CopyFields(object _src, object _dst, Dictionary<Object, Object> _map)
        {
            foreach (FieldInfo f in Fields(_src.GetType())) f.SetValue(_dst, Remap(f.GetValue(_src), _map));
        }

        // References into the cloned hierarchy point at the clone; arrays and collections are copied.
        static object Remap(object _value, Dictionary<Object, Object> _map)
        {
            switch (_value)
            {
                case null:
                    return null;
                case Object obj:
                    return _map != null && _map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    if (array.Rank == 1 && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                        for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(Remap(array.GetValue(i), _map), i);
                    return arrayCopy;
            }
            Type type = _value.GetType();
            // Any other reference value, such as a plain class instance, ends up shared by the
            // original and the clone here. Unity gives a field holding a Serializable plain class
            // its own copy.
            if (!type.IsGenericType) return _value;
            Type def = type.GetGenericTypeDefinition();
            if (def == typeof(List<>))
            {
                var listCopy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)_value) listCopy.Add(Remap(item, _map));
                return listCopy;
            }
            if (def == typeof(Dictionary<,>) || def == typeof(HashSet<>) || def == typeof(Queue<>))
            {
                // Same entries in a new collection (HashSet and Dictionary keep their comparer).
                object comparer = type.GetProperty("Comparer")?.GetValue(_value);
                var copy = comparer == null ? Activator.CreateInstance(type) : Activator.CreateInstance(type, comparer);
                MethodInfo add = type.GetMethod(def == typeof(Queue<>) ? "Enqueue" : "Add", type.GetGenericArguments());
                foreach (object item in (IEnumerable)_value)
                {
                    if (def == typeof(Dictionary<,>))
                    {
                        Type pairType = item.GetType();
                        add.Invoke(copy, new[] { pairType.GetProperty("Key").GetValue(item), pairType.GetProperty("Value").GetValue(item) });
                    }
                    else add.Invoke(copy, new[] { item });
                }
                return copy;
            }
            return _value;
        }
    }
}
