// Plain stand-in for the Unity engine (not Unity's code): legacy Input, cursor, and the Input System's PlayerInput.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    // The host sets the mouse position and the keys held.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static bool GetKey(KeyCode _key) => held.Contains(_key);

        /// <summary>
        /// Unity's Input has no SetKey, and its GetKey reads the real keyboard and mouse. Here
        /// GetKey only reports keys the host has set down and not yet released.
        /// </summary>
        public static void SetKey(KeyCode _key, bool _down)
        {
            if (_down) held.Add(_key);
            else held.Remove(_key);
        }

        internal static void ResetState()
        {
            held.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        /// <summary>
        /// Setting lockState here only stores the value, while in Unity it locks or confines the
        /// system cursor.
        /// </summary>
        public static CursorLockMode lockState { get; set; }
    }
}

namespace UnityEngine.InputSystem
{
    // Like the Send Messages mode: Send("Zoom", 1f) calls OnZoom on the object's behaviours.
    public class PlayerInput : MonoBehaviour
    {
        // Calls On<_action> (any visibility) on every MonoBehaviour of this object, with an InputValue
        // when the method takes one; returns whether any method was found.
        public bool Send(string _action, object _value = null)
        {
            if (!enabled || !gameObject.activeInHierarchy) return false;
            bool any = false;
            foreach (Component c in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo m = FindAction(c.GetType(), "On" + _action);
                if (m == null) continue;
                any = true;
                Engine.Invoke(c, m, m.GetParameters().Length == 0 ? null : new object[] { new InputValue(_value) });
            }
            return any;
        }

        static MethodInfo FindAction(Type _type, string _name)
        {
            for (Type k = _type; k != null && k.Assembly != typeof(Engine).Assembly; k = k.BaseType)
                foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != _name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || (ps.Length == 1 && ps[0].ParameterType == typeof(InputValue))) return m;
                }
            return null;
        }
    }

    // The value of an action: true, a non-zero float or a non-zero Vector2 counts as pressed.
    public class InputValue
    {
        readonly object value;

        public InputValue(object _value) { value = _value; }

        public bool isPressed => value switch
        {
            bool b => b,
            Vector2 v => v != Vector2.zero,
            Vector3 v3 => v3 != Vector3.zero,
            null => false,
            _ => Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0,
        };

        public object Get() => value;

        public T Get<T>() where T : struct
        {
            switch (value)
            {
                case T same: return same;
                case null: return default;
                case Vector3 v3 when typeof(T) == typeof(Vector2): return (T)(object)(Vector2)v3;
                case Vector2 v2 when typeof(T) == typeof(Vector3): return (T)(object)(Vector3)v2;
                case bool b when typeof(T) == typeof(float): return (T)(object)(b ? 1f : 0f);
            }
            if (typeof(T) == typeof(bool)) return (T)(object)isPressed;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            throw new InvalidOperationException("Cannot read value of type " + value.GetType().Name + " as " + typeof(T).Name);
        }
    }
}
