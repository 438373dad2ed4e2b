// Plain stand-in for the Unity engine (not Unity's code): vectors, quaternion, bounds, Mathf, Random.
// Left-handed, y up: a yaw of +90 degrees turns +x into -z and +z into +x.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float x, y;

        public Vector2(float _x, float _y) { x = _x; y = _y; }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 down => new Vector2(0, -1);
        public static Vector2 left => new Vector2(-1, 0);
        public static Vector2 right => new Vector2(1, 0);

        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

        public static Vector2 operator +(Vector2 _a, Vector2 _b) => new Vector2(_a.x + _b.x, _a.y + _b.y);
        public static Vector2 operator -(Vector2 _a, Vector2 _b) => new Vector2(_a.x - _b.x, _a.y - _b.y);
        public static Vector2 operator -(Vector2 _a) => new Vector2(-_a.x, -_a.y);
        public static Vector2 operator *(Vector2 _a, float _d) => new Vector2(_a.x * _d, _a.y * _d);
        public static Vector2 operator *(float _d, Vector2 _a) => _a * _d;
        public static Vector2 operator /(Vector2 _a, float _d) => new Vector2(_a.x / _d, _a.y / _d);
        public static bool operator ==(Vector2 _a, Vector2 _b) => (_a - _b).sqrMagnitude < 9.99999944E-11f;
        public static bool operator !=(Vector2 _a, Vector2 _b) => !(_a == _b);
        public static implicit operator Vector3(Vector2 _v) => new Vector3(_v.x, _v.y, 0);
        public static implicit operator Vector2(Vector3 _v) => new Vector2(_v.x, _v.y);

        public bool Equals(Vector2 _other) => x.Equals(_other.x) && y.Equals(_other.y);
        public override bool Equals(object _other) => _other is Vector2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    // Equals and GetHashCode are exact (dictionary keys); == allows a tiny error, like Unity.
    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;

        public Vector3(float _x, float _y, float _z) { x = _x; y = _y; z = _z; }
        public Vector3(float _x, float _y) { x = _x; y = _y; z = 0; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => Normalize(this);
        public void Normalize() => this = Normalize(this);

        public static Vector3 Normalize(Vector3 _v)
        {
            float m = _v.magnitude;
            return m > 1e-5f ? _v / m : zero;
        }

        public static float Dot(Vector3 _a, Vector3 _b) => _a.x * _b.x + _a.y * _b.y + _a.z * _b.z;
        public static Vector3 Cross(Vector3 _a, Vector3 _b)
            => new Vector3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x);
        public static float Distance(Vector3 _a, Vector3 _b) => (_a - _b).magnitude;
        public static Vector3 Lerp(Vector3 _a, Vector3 _b, float _t) => _a + (_b - _a) * Mathf.Clamp01(_t);
        public static Vector3 Scale(Vector3 _a, Vector3 _b) => new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z);
        public static Vector3 Min(Vector3 _a, Vector3 _b) => new Vector3(Math.Min(_a.x, _b.x), Math.Min(_a.y, _b.y), Math.Min(_a.z, _b.z));
        public static Vector3 Max(Vector3 _a, Vector3 _b) => new Vector3(Math.Max(_a.x, _b.x), Math.Max(_a.y, _b.y), Math.Max(_a.z, _b.z));

        public static Vector3 operator +(Vector3 _a, Vector3 _b) => new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z);
        public static Vector3 operator -(Vector3 _a, Vector3 _b) => new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z);
        public static Vector3 operator -(Vector3 _a) => new Vector3(-_a.x, -_a.y, -_a.z);
        public static Vector3 operator *(Vector3 _a, float _d) => new Vector3(_a.x * _d, _a.y * _d, _a.z * _d);
        public static Vector3 operator *(float _d, Vector3 _a) => _a * _d;
        public static Vector3 operator /(Vector3 _a, float _d) => new Vector3(_a.x / _d, _a.y / _d, _a.z / _d);
        public static bool operator ==(Vector3 _a, Vector3 _b) => (_a - _b).sqrMagnitude < 9.99999944E-11f;
        public static bool operator !=(Vector3 _a, Vector3 _b) => !(_a == _b);

        public bool Equals(Vector3 _other) => x.Equals(_other.x) && y.Equals(_other.y) && z.Equals(_other.z);
        public override bool Equals(object _other) => _other is Vector3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Vector3Int : IEquatable<Vector3Int>
    {
        public int x, y, z;

        public Vector3Int(int _x, int _y, int _z) { x = _x; y = _y; z = _z; }
        public Vector3Int(int _x, int _y) { x = _x; y = _y; z = 0; }

        public static Vector3Int zero => new Vector3Int(0, 0, 0);
        public static Vector3Int one => new Vector3Int(1, 1, 1);

        public static Vector3Int Min(Vector3Int _a, Vector3Int _b) => new Vector3Int(Math.Min(_a.x, _b.x), Math.Min(_a.y, _b.y), Math.Min(_a.z, _b.z));
        public static Vector3Int Max(Vector3Int _a, Vector3Int _b) => new Vector3Int(Math.Max(_a.x, _b.x), Math.Max(_a.y, _b.y), Math.Max(_a.z, _b.z));

        public static Vector3Int operator +(Vector3Int _a, Vector3Int _b) => new Vector3Int(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z);
        public static Vector3Int operator -(Vector3Int _a, Vector3Int _b) => new Vector3Int(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z);
        public static Vector3Int operator *(Vector3Int _a, int _d) => new Vector3Int(_a.x * _d, _a.y * _d, _a.z * _d);
        public static bool operator ==(Vector3Int _a, Vector3Int _b) => _a.x == _b.x && _a.y == _b.y && _a.z == _b.z;
        public static bool operator !=(Vector3Int _a, Vector3Int _b) => !(_a == _b);
        public static implicit operator Vector3(Vector3Int _v) => new Vector3(_v.x, _v.y, _v.z);

        public bool Equals(Vector3Int _other) => this == _other;
        public override bool Equals(object _other) => _other is Vector3Int v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x, y, z, w;

        public Quaternion(float _x, float _y, float _z, float _w) { x = _x; y = _y; z = _z; w = _w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion _a, Quaternion _b) => new Quaternion(
            _a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y,
            _a.w * _b.y - _a.x * _b.z + _a.y * _b.w + _a.z * _b.x,
            _a.w * _b.z + _a.x * _b.y - _a.y * _b.x + _a.z * _b.w,
            _a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z);

        // Rotates the point by the rotation matrix of the quaternion.
        public static Vector3 operator *(Quaternion _q, Vector3 _p)
        {
            float xx = _q.x * _q.x, yy = _q.y * _q.y, zz = _q.z * _q.z;
            float xy = _q.x * _q.y, xz = _q.x * _q.z, yz = _q.y * _q.z;
            float wx = _q.w * _q.x, wy = _q.w * _q.y, wz = _q.w * _q.z;
            return new Vector3(
                (1f - 2f * (yy + zz)) * _p.x + 2f * (xy - wz) * _p.y + 2f * (xz + wy) * _p.z,
                2f * (xy + wz) * _p.x + (1f - 2f * (xx + zz)) * _p.y + 2f * (yz - wx) * _p.z,
                2f * (xz - wy) * _p.x + 2f * (yz + wx) * _p.y + (1f - 2f * (xx + yy)) * _p.z);
        }

        public static bool operator ==(Quaternion _a, Quaternion _b) => Dot(_a, _b) > 0.999999f;
        public static bool operator !=(Quaternion _a, Quaternion _b) => !(_a == _b);

        public static float Dot(Quaternion _a, Quaternion _b) => _a.x * _b.x + _a.y * _b.y + _a.z * _b.z + _a.w * _b.w;

        public static Quaternion AngleAxis(float _angle, Vector3 _axis)
        {
            if (_axis.sqrMagnitude < 1e-12f) return identity;
            Vector3 n = _axis.normalized;
            double half = _angle * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
        }

        // Rotation by z, then x, then y degrees (Unity's order).
        public static Quaternion Euler(float _x, float _y, float _z)
            => AngleAxis(_y, Vector3.up) * AngleAxis(_x, Vector3.right) * AngleAxis(_z, Vector3.forward);
        public static Quaternion Euler(Vector3 _euler) => Euler(_euler.x, _euler.y, _euler.z);

        // Degrees in 0..360, the inverse of Euler.
        public Vector3 eulerAngles
        {
            get
            {
                double qx = x, qy = y, qz = z, qw = w;
                double m02 = 2 * (qx * qz + qw * qy), m22 = 1 - 2 * (qx * qx + qy * qy);
                double m10 = 2 * (qx * qy + qw * qz), m11 = 1 - 2 * (qx * qx + qz * qz);
                double m12 = 2 * (qy * qz - qw * qx), m20 = 2 * (qx * qz - qw * qy), m00 = 1 - 2 * (qy * qy + qz * qz);
                double sinX = Math.Clamp(-m12, -1, 1);
                double ex = Math.Asin(sinX), ey, ez;
                if (Math.Abs(sinX) < 0.9999999)
                {
                    ey = Math.Atan2(m02, m22);
                    ez = Math.Atan2(m10, m11);
                }
                else
                {
                    ey = Math.Atan2(-m20, m00);
                    ez = 0;
                }
                return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
            }
            set => this = Euler(value);
        }

        static float Degrees(double _radians)
        {
            double d = _radians * 180.0 / Math.PI % 360.0;
            if (d < 0) d += 360.0;
            float f = (float)d;
            return f >= 360f || f == 0f ? 0f : f; // no -0 either
        }

        public static Quaternion Inverse(Quaternion _q)
        {
            float n = Dot(_q, _q);
            if (n < 1e-12f) return identity;
            return new Quaternion(-_q.x / n, -_q.y / n, -_q.z / n, _q.w / n);
        }

        public Quaternion normalized
        {
            get
            {
                float m = (float)Math.Sqrt(Dot(this, this));
                return m < 1e-12f ? identity : new Quaternion(x / m, y / m, z / m, w / m);
            }
        }

        public void Normalize() => this = normalized;

        // Looks along _forward (local +z) with _up as near to local +y as it can be.
        public static Quaternion LookRotation(Vector3 _forward) => LookRotation(_forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 _forward, Vector3 _up)
        {
            // A zero forward gives identity here with nothing logged; Unity also logs that the
            // look rotation viewing vector is zero.
            if (_forward.sqrMagnitude < 1e-12f) return identity;
            Vector3 f = _forward.normalized;
            Vector3 r = Vector3.Cross(_up, f);
            if (r.sqrMagnitude < 1e-12f) r = Vector3.Cross(Math.Abs(f.y) < 0.99f ? Vector3.up : Vector3.forward, f);
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            return FromMatrix(r.x, u.x, f.x, r.y, u.y, f.y, r.z, u.z, f.z);
        }

        static Quaternion FromMatrix(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        {
            float trace = m00 + m11 + m22;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s).normalized;
            }
            if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s).normalized;
            }
            if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s).normalized;
            }
            float s2 = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
            return new Quaternion((m02 + m20) / s2, (m12 + m21) / s2, 0.25f * s2, (m10 - m01) / s2).normalized;
        }

        public static Quaternion Lerp(Quaternion _a, Quaternion _b, float _t)
        {
            _t = Mathf.Clamp01(_t);
            float sign = Dot(_a, _b) < 0 ? -1f : 1f;
            return new Quaternion(_a.x + (_b.x * sign - _a.x) * _t, _a.y + (_b.y * sign - _a.y) * _t,
                _a.z + (_b.z * sign - _a.z) * _t, _a.w + (_b.w * sign - _a.w) * _t).normalized;
        }

        public bool Equals(Quaternion _other) => x.Equals(_other.x) && y.Equals(_other.y) && z.Equals(_other.z) && w.Equals(_other.w);
        public override bool Equals(object _other) => _other is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float NegativeInfinity = float.NegativeInfinity;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public const float Epsilon = float.Epsilon;

        public static float Abs(float _f) => Math.Abs(_f);
        public static int Abs(int _i) => Math.Abs(_i);
        public static float Min(float _a, float _b) => _a < _b ? _a : _b;
        public static int Min(int _a, int _b) => _a < _b ? _a : _b;
        public static float Max(float _a, float _b) => _a > _b ? _a : _b;
        public static int Max(int _a, int _b) => _a > _b ? _a : _b;
        public static float Sign(float _f) => _f >= 0f ? 1f : -1f; // 0 gives 1, like Unity
        public static float Sqrt(float _f) => (float)Math.Sqrt(_f);
        public static float Sin(float _f) => (float)Math.Sin(_f);
        public static float Cos(float _f) => (float)Math.Cos(_f);

        // Halves round to even (2.5 gives 2), as Math.Round does.
        public static float Round(float _f) => (float)Math.Round(_f);
        public static int RoundToInt(float _f) => (int)Math.Round(_f);
        public static float Floor(float _f) => (float)Math.Floor(_f);
        public static int FloorToInt(float _f) => (int)Math.Floor(_f);

        public static float Clamp(float _value, float _min, float _max) => _value < _min ? _min : _value > _max ? _max : _value;
        public static int Clamp(int _value, int _min, int _max) => _value < _min ? _min : _value > _max ? _max : _value;
        public static float Clamp01(float _value) => Clamp(_value, 0f, 1f);
        public static float Lerp(float _a, float _b, float _t) => _a + (_b - _a) * Clamp01(_t);
    }

    // An axis-aligned box.
    public struct Bounds : IEquatable<Bounds>
    {
        Vector3 c, e;

        public Bounds(Vector3 _center, Vector3 _size) { c = _center; e = _size * 0.5f; }

        public Vector3 center { get => c; set => c = value; }
        public Vector3 extents { get => e; set => e = value; }
        public Vector3 size { get => e * 2f; set => e = value * 0.5f; }
        public Vector3 min { get => c - e; set => SetMinMax(value, max); }
        public Vector3 max { get => c + e; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 _min, Vector3 _max)
        {
            e = (_max - _min) * 0.5f;
            c = _min + e;
        }

        public void Encapsulate(Vector3 _point) => SetMinMax(Vector3.Min(min, _point), Vector3.Max(max, _point));

        public void Encapsulate(Bounds _bounds)
        {
            Encapsulate(_bounds.c - _bounds.e);
            Encapsulate(_bounds.c + _bounds.e);
        }

        public bool Contains(Vector3 _p)
        {
            Vector3 lo = min, hi = max;
            return _p.x >= lo.x && _p.x <= hi.x && _p.y >= lo.y && _p.y <= hi.y && _p.z >= lo.z && _p.z <= hi.z;
        }

        // The point itself when inside, else the nearest point on the box.
        public Vector3 ClosestPoint(Vector3 _p)
        {
            Vector3 lo = min, hi = max;
            return new Vector3(Mathf.Clamp(_p.x, lo.x, hi.x), Mathf.Clamp(_p.y, lo.y, hi.y), Mathf.Clamp(_p.z, lo.z, hi.z));
        }

        public static bool operator ==(Bounds _a, Bounds _b) => _a.c == _b.c && _a.e == _b.e;
        public static bool operator !=(Bounds _a, Bounds _b) => !(_a == _b);
        public bool Equals(Bounds _other) => c.Equals(_other.c) && e.Equals(_other.e);
        public override bool Equals(object _other) => _other is Bounds b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(c, e);
        public override string ToString() => "Center: " + c + ", Extents: " + e;
    }

    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;

        public Color(float _r, float _g, float _b, float _a = 1f) { r = _r; g = _g; b = _b; a = _a; }

        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color blue => new Color(0, 0, 1);

        /// <summary>
        /// The Color == here compares every channel exactly, as Equals does. Unity's Color ==
        /// converts both colors to Vector4 and allows the same tiny error as Vector3 ==, so two
        /// colors that differ by a rounding error are equal there but not here.
        /// </summary>
        public static bool operator ==(Color _x, Color _y) => _x.Equals(_y);
        public static bool operator !=(Color _x, Color _y) => !_x.Equals(_y);
        public bool Equals(Color _o) => r.Equals(_o.r) && g.Equals(_o.g) && b.Equals(_o.b) && a.Equals(_o.a);
        public override bool Equals(object _other) => _other is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    // Seeded, so runs repeat; Engine.Reset goes back to DefaultSeed.
    public static class Random
    {
        public const int DefaultSeed = 12345;
        static System.Random rng = new System.Random(DefaultSeed);

        public static void InitState(int _seed) => rng = new System.Random(_seed);

        // The int version never returns max; max <= min gives min.
        public static int Range(int _min, int _max) => _max <= _min ? _min : rng.Next(_min, _max);
        /// <summary>
        /// NextDouble is below 1, so this gives min up to but not including max, unless float
        /// rounding reaches max. Unity's float Range includes max. With min 0 and max 1, a draw of
        /// 0.25 gives 0.25.
        /// </summary>
        public static float Range(float _min, float _max) => _min + (float)rng.NextDouble() * (_max - _min);
    }
}
