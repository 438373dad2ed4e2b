// Plain stand-in for the Unity engine (not Unity's code): scenes built by host code, loaded and unloaded.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string name;
        public int buildIndex;
        public int handle;
        public bool isLoaded;
        public bool unloaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData data;

        internal Scene(SceneData _data) { data = _data; }

        public int handle => data?.handle ?? 0;
        public string name => data?.name;
        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.isLoaded && !data.unloaded;

        public static bool operator ==(Scene _a, Scene _b) => _a.data == _b.data;
        public static bool operator !=(Scene _a, Scene _b) => _a.data != _b.data;
        public bool Equals(Scene _other) => data == _other.data;
        public override bool Equals(object _other) => _other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    // Scenes are registered by the host with a builder; build index = registration order.
    public static class SceneManager
    {
        sealed class PendingLoad
        {
            public int index;
            public LoadSceneMode mode;
            public AsyncOperation op;
        }

        static readonly List<(string name, Action build)> registry = new List<(string, Action)>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<PendingLoad> pending = new List<PendingLoad>();
        static SceneData dontDestroy;
        static int nextHandle;
        internal static SceneData active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // Where DontDestroyOnLoad objects live; not counted in sceneCount.
        internal static SceneData DontDestroyScene
            => dontDestroy ??= new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, handle = ++nextHandle, isLoaded = true };

        public static void Register(string _name, Action _build)
        {
            int index = registry.FindIndex(r => r.name == _name);
            if (index >= 0) registry[index] = (_name, _build);
            else registry.Add((_name, _build));
        }

        public static int sceneCount => loaded.Count;

        public static Scene GetSceneAt(int _index) => new Scene(loaded[_index]);

        public static Scene GetSceneByName(string _name)
        {
            foreach (SceneData d in loaded)
                if (d.name == _name) return new Scene(d);
            return default;
        }

        // False for a scene that is not loaded.
        public static bool SetActiveScene(Scene _scene)
        {
            if (_scene.data == null || !loaded.Contains(_scene.data) || !_scene.data.isLoaded) return false;
            active = _scene.data;
            return true;
        }

        // Carried out at the start of the next frame.
        public static void LoadScene(int _buildIndex, LoadSceneMode _mode = LoadSceneMode.Single) => Queue(_buildIndex, _mode, false);
        public static void LoadScene(string _name, LoadSceneMode _mode = LoadSceneMode.Single) => Queue(IndexOf(_name), _mode, false);

        // Progress is 0.9 while allowSceneActivation is false; done once built at the start of a frame.
        public static AsyncOperation LoadSceneAsync(int _buildIndex, LoadSceneMode _mode = LoadSceneMode.Single) => Queue(_buildIndex, _mode, true);
        public static AsyncOperation LoadSceneAsync(string _name, LoadSceneMode _mode = LoadSceneMode.Single) => Queue(IndexOf(_name), _mode, true);

        static int IndexOf(string _name)
        {
            int index = registry.FindIndex(r => r.name == _name);
            if (index < 0) Debug.LogError("Scene '" + _name + "' couldn't be loaded because it has not been registered.");
            return index;
        }

        static AsyncOperation Queue(int _index, LoadSceneMode _mode, bool _async)
        {
            if (_index < 0 || _index >= registry.Count)
            {
                if (_index >= registry.Count) Debug.LogError("Scene with build index " + _index + " couldn't be loaded because it has not been registered.");
                return null;
            }
            // Progress starts at 0.9 here even for a load that will activate at once; in Unity it
            // climbs from 0 while the scene loads.
            var op = new AsyncOperation { progress = 0.9f };
            pending.Add(new PendingLoad { index = _index, mode = _mode, op = _async ? op : null });
            return op;
        }

        // Destroys the scene's objects at once (not those moved by DontDestroyOnLoad); the operation is done.
        public static AsyncOperation UnloadSceneAsync(string _name) => UnloadSceneAsync(GetSceneByName(_name));

        public static AsyncOperation UnloadSceneAsync(Scene _scene)
        {
            if (_scene.data == null || !loaded.Contains(_scene.data))
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            // Unlike Unity, which refuses with a warning to unload the last loaded scene, this
            // stub unloads it too, leaving no active scene.
            Unload(_scene.data);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        static void Unload(SceneData _scene)
        {
            foreach (GameObject go in Engine.objects.ToArray())
                if (!go.destroyed && go.sceneData == _scene && go.transform.parent is null) Engine.DestroyGameObject(go);
            Engine.Compact();
            loaded.Remove(_scene);
            _scene.isLoaded = false;
            _scene.unloaded = true;
            if (active == _scene) active = loaded.Count > 0 ? loaded[0] : null;
        }

        // Frame step 1: builds the queued scenes whose activation is allowed, including those queued
        // meanwhile by Awake or sceneLoaded, so all are in before any Start (like scenes opened together).
        internal static void ActivatePending()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                PendingLoad load = pending.Find(p => p.op == null || p.op.allowSceneActivation);
                if (load == null) return;
                pending.Remove(load);
                Activate(load);
            }
        }

        static void Activate(PendingLoad _load)
        {
            if (_load.mode == LoadSceneMode.Single)
            {
                foreach (SceneData d in loaded.ToArray()) Unload(d);
                foreach (GameObject go in Engine.objects.ToArray())
                    if (!go.destroyed && go.sceneData == null && go.transform.parent is null) Engine.DestroyGameObject(go);
                Engine.Compact();
            }
            (string name, Action build) = registry[_load.index];
            var scene = new SceneData { name = name, buildIndex = _load.index, handle = ++nextHandle };
            loaded.Add(scene);
            if (active == null || _load.mode == LoadSceneMode.Single) active = scene;
            Engine.BuildScene(scene, build);
            _load.op?.Complete();
            Raise(sceneLoaded, new Scene(scene), _load.mode);
        }

        // Each handler on its own: an exception is logged and the next handler still runs.
        static void Raise(Delegate _event, params object[] _args)
        {
            if (_event == null) return;
            foreach (Delegate handler in _event.GetInvocationList())
            {
                try { handler.DynamicInvoke(_args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        internal static void ResetState()
        {
            registry.Clear();
            loaded.Clear();
            pending.Clear();
            dontDestroy = null;
            active = null;
            sceneLoaded = null;
        }
    }
}
