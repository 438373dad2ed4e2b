// Plain stand-in for the Unity engine (not Unity's code): Debug, Application, Resources and attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    // Lines go to Console.Out and into History (cleared by Engine.Reset) so tests can read them.
    public static class Debug
    {
        public static readonly List<string> History = new List<string>();
        public static bool echoToConsole = true;

        static void Write(string _line, string _consoleText = null)
        {
            History.Add(_line);
            if (echoToConsole) Console.Out.WriteLine(_consoleText ?? _line);
        }

        static string Text(object _message) => _message?.ToString() ?? "Null";

        public static void Log(object _message) => Write(Text(_message));
        public static void LogWarning(object _message) => Write("[Warning] " + Text(_message));
        public static void LogError(object _message) => Write("[Error] " + Text(_message));
        public static void LogException(Exception _exception) => Write("[Exception] " + _exception.GetType().Name + ": " + _exception.Message, "[Exception] " + _exception);

        public static void DrawLine(Vector3 _start, Vector3 _end, Color _color = default, float _duration = 0f, bool _depthTest = true) { }
    }

    public static class Application
    {
        static string dataPath;

        // Set by the host; created when first asked for (default: a folder in the temp directory).
        public static string persistentDataPath
        {
            get
            {
                dataPath ??= Path.Combine(Path.GetTempPath(), "UnityStandIn");
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set => dataPath = value;
        }

        // Quit only raises this flag for the host to read; the process goes on.
        public static bool isQuitting { get; set; }
        public static void Quit() => isQuitting = true;
    }

    // Assets registered by the host under the paths the game loads.
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string _path, Object _obj) => assets[_path] = _obj;

        public static Object Load(string _path) => assets.TryGetValue(_path, out Object obj) && obj ? obj : null;

        public static T Load<T>(string _path) where T : Object
        {
            Object obj = Load(_path);
            if (obj is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent(typeof(T)) as T;
            return obj as T;
        }

        internal static void ResetState() => assets.Clear();
    }

    // ---- attributes (markers only, except where the engine reads them)

    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class SelectionBaseAttribute : Attribute { }
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string _header) { header = _header; }
    }

    // AddComponent adds the required components first when they are missing.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type _type) { m_Type0 = _type; }
        public RequireComponent(Type _type, Type _type2) { m_Type0 = _type; m_Type1 = _type2; }
        public RequireComponent(Type _type, Type _type2, Type _type3) { m_Type0 = _type; m_Type1 = _type2; m_Type2 = _type3; }
    }

    // Lower runs first: deferred Awakes after a scene build, and Start/FixedUpdate/Update each frame.
    public sealed class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int _order) { order = _order; }
    }

    // Engine.Reset calls these static methods.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
