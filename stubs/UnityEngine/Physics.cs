// Plain stand-in for the Unity engine (not Unity's code): camera, raycasts against boxes, grid, renderers.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    // Set by the host; origin of screen points is the bottom-left corner.
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public struct Ray
    {
        Vector3 o, d;

        public Ray(Vector3 _origin, Vector3 _direction) { o = _origin; d = _direction.normalized; }

        public Vector3 origin { get => o; set => o = value; }
        public Vector3 direction { get => d; set => d = value.normalized; }
        public override string ToString() => "Origin: " + o + ", Dir: " + d;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public struct LayerMask
    {
        int mask;

        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask _mask) => _mask.mask;
        public static implicit operator LayerMask(int _value) => new LayerMask { mask = _value };

    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    // A box in the local space of its transform.
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        // Slab test in local space; the ray parameter is the same in world space.
        internal bool Raycast(Ray _ray, float _maxDistance, out RaycastHit _hit)
        {
            _hit = default;
            Vector3 o = transform.InverseTransformPoint(_ray.origin) - center;
            Vector3 d = transform.InverseTransformVector(_ray.direction);
            Vector3 half = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z, hi = i == 0 ? half.x : i == 1 ? half.y : half.z;
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < -hi || oi > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > tEnter) { tEnter = near; axis = i; }
                tExit = Math.Min(tExit, far);
            }
            // A ray starting inside the box does not hit it, like in Unity.
            if (axis < 0 || tEnter < 0f || tEnter > tExit || tEnter > _maxDistance) return false;
            // The point is put exactly on the face it enters, so a floor's top stays at its height.
            Vector3 local = o + d * tEnter;
            if (axis == 0) local.x = o.x < 0 ? -half.x : half.x;
            else if (axis == 1) local.y = o.y < 0 ? -half.y : half.y;
            else local.z = o.z < 0 ? -half.z : half.z;
            _hit.point = transform.TransformPoint(local + center);
            _hit.distance = tEnter;
            _hit.collider = this;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public bool freezeRotation { get; set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool Raycast(Ray _ray, float _maxDistance = float.PositiveInfinity, int _layerMask = DefaultRaycastLayers)
            => Raycast(_ray, out _, _maxDistance, _layerMask);

        public static bool Raycast(Vector3 _origin, Vector3 _direction, out RaycastHit _hitInfo, float _maxDistance = float.PositiveInfinity, int _layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(_origin, _direction), out _hitInfo, _maxDistance, _layerMask);

        // Nearest enabled BoxCollider on an active object whose layer is in the mask.
        public static bool Raycast(Ray _ray, out RaycastHit _hitInfo, float _maxDistance = float.PositiveInfinity, int _layerMask = DefaultRaycastLayers)
        {
            _hitInfo = default;
            bool found = false;
            foreach (Component c in Engine.components)
            {
                if (c is not BoxCollider box || box.destroyed || !box.enabled || !box.gameObject.activeInHierarchy) continue;
                if ((_layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (box.Raycast(_ray, _maxDistance, out RaycastHit hit) && (!found || hit.distance < _hitInfo.distance))
                {
                    _hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
    }

    // A perspective camera looking along its transform.forward.
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float aspect => (float)Screen.width / Screen.height;

        // First enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.components)
                    if (c is Camera cam && !cam.destroyed && cam.enabled && cam.gameObject.activeInHierarchy && cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }

        // Camera-space direction (z = 1) through a screen point.
        Vector3 ViewDirection(Vector3 _screen)
        {
            float tanHalf = (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
            float nx = 2f * _screen.x / Screen.width - 1f, ny = 2f * _screen.y / Screen.height - 1f;
            return new Vector3(nx * tanHalf * aspect, ny * tanHalf, 1f);
        }

        // Starts on the near plane, like Unity.
        public Ray ScreenPointToRay(Vector3 _position)
        {
            Vector3 dir = ViewDirection(_position);
            Quaternion rot = transform.rotation;
            return new Ray(transform.position + rot * (dir * nearClipPlane), rot * dir);
        }

        // z of the result is the depth along forward.
        public Vector3 WorldToScreenPoint(Vector3 _position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (_position - transform.position);
            float tanHalf = (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
            float nx = local.x / (local.z * tanHalf * aspect), ny = local.y / (local.z * tanHalf);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
        }

    }

    // Cells of cellSize in the grid's local space: WorldToCell floors, CellToWorld multiplies.
    public class Grid : Behaviour
    {
        public Vector3 cellSize { get; set; } = Vector3.one;

        public Vector3Int WorldToCell(Vector3 _worldPosition)
        {
            Vector3 local = transform.InverseTransformPoint(_worldPosition);
            return new Vector3Int(Mathf.FloorToInt(local.x / cellSize.x), Mathf.FloorToInt(local.y / cellSize.y), Mathf.FloorToInt(local.z / cellSize.z));
        }

        public Vector3 CellToWorld(Vector3Int _cell) => transform.TransformPoint(Vector3.Scale(_cell, cellSize));
    }

    // Nothing is drawn; bounds are those of a unit cube (-0.5..0.5) under the transform.
    public class Renderer : Component
    {
        public Material material { get; set; }
        public int sortingOrder { get; set; }

        public Bounds bounds => WorldBox(transform, Vector3.zero, Vector3.one);

        // World axis-aligned box around the 8 corners of a local box.
        internal static Bounds WorldBox(Transform _t, Vector3 _center, Vector3 _size)
        {
            var b = new Bounds(_t.TransformPoint(_center + Vector3.Scale(_size, new Vector3(-0.5f, -0.5f, -0.5f))), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                b.Encapsulate(_t.TransformPoint(_center + Vector3.Scale(_size, corner)));
            }
            return b;
        }
    }

    public class MeshRenderer : Renderer { }

    // 3D text; adding it adds a MeshRenderer too.
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
