// Plain stand-in for the Unity engine (not Unity's code): the transform hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{

    // Local position, rotation and scale under a parent; world values follow the parent chain.
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lPos;
        Quaternion lRot = Quaternion.identity;
        Vector3 lScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => lPos; set => lPos = value; }
        public Quaternion localRotation { get => lRot; set => lRot = value; }
        public Vector3 localScale { get => lScale; set => lScale = value; }
        public Vector3 localEulerAngles { get => lRot.eulerAngles; set => lRot = Quaternion.Euler(value); }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int _index) => children[_index];

        public Vector3 position
        {
            get => parentT == null ? lPos : parentT.TransformPoint(lPos);
            set => lPos = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? lRot : parentT.rotation * lRot;
            set => lRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Scales are multiplied axis by axis up the chain, ignoring parent rotation; in Unity a
        /// rotated parent with uneven scale gives a different lossyScale.
        /// </summary>
        public Vector3 lossyScale => parentT == null ? lScale : Vector3.Scale(parentT.lossyScale, lScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        // Local point to world: scale, rotate, move, then the same for each parent.
        public Vector3 TransformPoint(Vector3 _point)
        {
            Vector3 p = lPos + lRot * Vector3.Scale(lScale, _point);
            return parentT == null ? p : parentT.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 _point)
        {
            Vector3 p = parentT == null ? _point : parentT.InverseTransformPoint(_point);
            return Unscale(Quaternion.Inverse(lRot) * (p - lPos), lScale);
        }

        public Vector3 InverseTransformVector(Vector3 _vector)
        {
            Vector3 v = parentT == null ? _vector : parentT.InverseTransformVector(_vector);
            return Unscale(Quaternion.Inverse(lRot) * v, lScale);
        }


        static Vector3 Unscale(Vector3 _v, Vector3 _scale) => new Vector3(
            _scale.x == 0 ? 0 : _v.x / _scale.x, _scale.y == 0 ? 0 : _v.y / _scale.y, _scale.z == 0 ? 0 : _v.z / _scale.z);

        public void SetParent(Transform _parent) => SetParent(_parent, true);

        public void SetParent(Transform _parent, bool _worldPositionStays)
        {
            if (!IsAlive(_parent)) _parent = null;
            if (_parent == parentT) return;
            if (_parent != null && _parent.IsChildOf(this))
            {
                Debug.LogError("Can't set the parent of " + name + " to one of its own children.");
                return;
            }
            Vector3 worldPos = position, worldScale = lossyScale;
            Quaternion worldRot = rotation;
            bool wasActive = go.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = _parent;
            if (parentT != null)
            {
                parentT.children.Add(this);
                go.SetSceneRecursive(parentT.go.sceneData);
            }
            if (_worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                lScale = parentT == null ? worldScale : Unscale(worldScale, parentT.lossyScale);
            }
            Engine.HierarchyChanged(go, wasActive);
        }

        public bool IsChildOf(Transform _parent)
        {
            for (Transform t = this; t != null; t = t.parentT)
                if (t == _parent) return true;
            return false;
        }

        // Direct children by name; a path like "a/b" walks down.
        public Transform Find(string _name)
        {
            Transform current = this;
            foreach (string part in _name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                    if (child.name == part) { next = child; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        // In local space, like Unity's default.
        public void Rotate(Vector3 _eulers) => lRot = lRot * Quaternion.Euler(_eulers);

        // Children in sibling order; a copy, so the loop body may reparent them.
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }
}
