// Plain stand-in for the Unity engine (not Unity's code): the frame loop, waking, coroutines, destroying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // What the host drives: Reset, then SceneManager.Register and LoadScene, then Frame or Run.
    public static class Engine
    {
        public const float FrameTime = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>(); // by execution order
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        static readonly SceneData holderScene = new SceneData { name = "PrefabHolder", buildIndex = -1, isLoaded = true };
        internal static int frameCount;
        internal static int deferAwake;
        internal static SceneData buildingScene;
        static GameObject holder;
        static bool inFrame;

        // Inactive holder for prefabs: what is under it never wakes and is not found by Find*.
        public static GameObject PrefabHolder
        {
            get
            {
                if (!Object.IsAlive(holder))
                {
                    holder = new GameObject("PrefabHolder") { active = false };
                    holder.sceneData = holderScene;
                }
                return holder;
            }
        }

        // Objects go to the scene being built, else to the active scene.
        internal static SceneData TargetScene => buildingScene ?? SceneManager.active;

        public static void Frame()
        {
            if (inFrame) throw new InvalidOperationException("Engine.Frame is not reentrant");
            inFrame = true;
            try
            {
                frameCount++;
                SceneManager.ActivatePending();
                RunStarts();
                RunMessage(m => m.fixedUpdate);
                // No LateUpdate is sent in this stub. Unity calls LateUpdate after Update and
                // after coroutines that yielded null have resumed.
                RunMessage(m => m.update);
                RunCoroutines();
                FlushDestroys();
            }
            finally { inFrame = false; }
        }

        // Runs frames for that much simulated time; returns how many.
        public static int Run(float _seconds)
        {
            int frames = (int)Math.Round(_seconds / FrameTime);
            RunFrames(frames);
            return frames;
        }

        public static void RunFrames(int _frames)
        {
            for (int i = 0; i < _frames; i++) Frame();
        }

        // Destroys everything at once and starts over: no scenes, prefabs, resources, time or input.
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parentT == null) DestroyGameObject(go);
            objects.Clear();
            components.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            deferAwake = 0;
            buildingScene = null;
            holder = null;
            frameCount = 0;
            SceneManager.ResetState();
            Resources.ResetState();
            Input.ResetState();
            Screen.width = 1920;
            Screen.height = 1080;
            Cursor.lockState = CursorLockMode.None;
            Application.isQuitting = false;
            // The same fixed seed is restored on every Reset, so runs repeat. Unity seeds its
            // random generator differently at each start unless InitState is called.
            Random.InitState(Random.DefaultSeed);
            Debug.History.Clear();
            _ = PrefabHolder;
            RunInitializers();
        }

        // Static methods marked [RuntimeInitializeOnLoadMethod] in the assemblies that use the engine.
        static void RunInitializers()
        {
            Assembly engine = typeof(Engine).Assembly;
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            var methods = new List<MethodInfo>();
            while (queue.Count > 0)
            {
                Assembly asm = queue.Dequeue();
                if (asm.IsDynamic || !seen.Add(asm.FullName)) continue;
                AssemblyName[] refs = asm.GetReferencedAssemblies();
                if (asm == engine || !refs.Any(r => r.Name == "UnityEngine")) continue;
                foreach (AssemblyName r in refs)
                {
                    if (r.Name.StartsWith("System") || r.Name.StartsWith("Microsoft") || r.Name == "netstandard" || seen.Contains(r.FullName)) continue;
                    try { queue.Enqueue(Assembly.Load(r)); } catch (Exception) { }
                }
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types)
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)) && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
                            methods.Add(m);
            }
            // Each marked method runs here on every Reset, before any scene is loaded, whatever
            // load type its attribute names. Unity runs them once per start, at the point the load
            // type picks, which by default is after the first scene loads.
            foreach (MethodInfo m in methods) Invoke(null, m);
        }

        internal static void Register(GameObject _go) => objects.Add(_go);

        internal static void Register(Component _component)
        {
            _component.messages = MessagesOf(_component.GetType());
            components.Add(_component);
            if (_component is MonoBehaviour mb)
            {
                int i = behaviours.Count;
                while (i > 0 && behaviours[i - 1].messages.order > mb.messages.order) i--;
                behaviours.Insert(i, mb);
            }
        }

        // ---- messages

        internal static Messages MessagesOf(Type _type)
        {
            if (messageCache.TryGetValue(_type, out Messages m)) return m;
            var order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(_type, typeof(DefaultExecutionOrder), true);
            return messageCache[_type] = new Messages
            {
                order = order?.order ?? 0,
                awake = FindMethod(_type, "Awake"),
                start = FindMethod(_type, "Start"),
                update = FindMethod(_type, "Update"),
                fixedUpdate = FindMethod(_type, "FixedUpdate"),
                onDestroy = FindMethod(_type, "OnDestroy"),
            };
        }

        // A parameterless instance method by name, any visibility, in the class or its bases (not the engine's).
        internal static MethodInfo FindMethod(Type _type, string _name)
        {
            for (Type k = _type; k != null && k.Assembly != typeof(Engine).Assembly; k = k.BaseType)
            {
                MethodInfo m = k.GetMethod(_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        // Exceptions in game code are logged and the frame goes on, like in Unity.
        internal static void Invoke(object _target, MethodInfo _method, object[] _args = null)
        {
            if (_method == null) return;
            try
            {
                object result = _method.Invoke(_target, BindingFlags.DoNotWrapExceptions, null, _args, null);
                if (result is IEnumerator routine && _target is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- waking

        internal static void Wake(Component _component)
        {
            if (deferAwake > 0 || _component.awoken || _component.destroyed || !_component.go.activeInHierarchy) return;
            _component.awoken = true;
            Invoke(_component, _component.messages.awake);
        }

        // Awake for everything in the hierarchy that is active and not yet awake.
        internal static void WakeTree(GameObject _go)
        {
            if (deferAwake > 0 || !_go.activeInHierarchy) return;
            var list = new List<Component>();
            CollectActive(_go, list);
            foreach (Component c in list) Wake(c);
        }

        static void CollectActive(GameObject _go, List<Component> _list)
        {
            _list.AddRange(_go.components);
            foreach (Transform child in _go.transform.children)
                if (child.gameObject.active) CollectActive(child.gameObject, _list);
        }

        // After a scene builder: every pending Awake, in creation order with [DefaultExecutionOrder] first.
        internal static void WakeDeferred()
        {
            var list = components.Where(c => !c.awoken && !c.destroyed && c.go.activeInHierarchy)
                .OrderBy(c => c.messages.order).ThenBy(c => c.GetInstanceID()).ToList();
            foreach (Component c in list) Wake(c);
        }

        internal static void BuildScene(SceneData _scene, Action _build)
        {
            buildingScene = _scene;
            deferAwake++;
            try { _build?.Invoke(); }
            finally
            {
                deferAwake--;
                buildingScene = null;
            }
            _scene.isLoaded = true;
            WakeDeferred();
        }

        // Called after SetActive or SetParent: wake what became active, stop coroutines of what went inactive.
        internal static void HierarchyChanged(GameObject _go, bool _wasActive)
        {
            bool now = _go.activeInHierarchy;
            if (!_wasActive && now) WakeTree(_go);
            else if (_wasActive && !now && coroutines.Count > 0)
                foreach (MonoBehaviour mb in _go.GetComponentsInChildren<MonoBehaviour>(true)) StopCoroutines(mb);
        }

        // Destroy asked for on the component or on its game object or a parent of it.
        internal static bool Doomed(Component _component)
        {
            if (_component.pendingDestroy) return true;
            for (Transform t = _component.transform; t != null; t = t.parentT)
                if (t.go.pendingDestroy) return true;
            return false;
        }

        // ---- frame phases

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.started || !mb.awoken || mb.destroyed || !mb.enabled || !mb.go.activeInHierarchy || Doomed(mb)) continue;
                    mb.started = true;
                    any = true;
                    Invoke(mb, mb.messages.start);
                }
                if (!any) break;
            }
        }

        static void RunMessage(Func<Messages, MethodInfo> _pick)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                MethodInfo m = _pick(mb.messages);
                if (m == null || !mb.started || mb.destroyed || !mb.enabled || !mb.go.activeInHierarchy || Doomed(mb)) continue;
                Invoke(mb, m);
            }
        }

        // ---- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            if (_routine == null) throw new ArgumentNullException("routine");
            if (_owner.destroyed || !_owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + _owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = _owner };
            co.stack.Push(_routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour _owner)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner == (object)_owner) co.done = true;
        }

        // Runs to the next yield; a yielded IEnumerator runs nested at once.
        static void Step(Coroutine _co)
        {
            while (!_co.done)
            {
                IEnumerator top = _co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    _co.done = true;
                    return;
                }
                if (!moved)
                {
                    _co.stack.Pop();
                    if (_co.stack.Count == 0) _co.done = true;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    _co.stack.Push(nested);
                    continue;
                }
                _co.wait = yielded;
                _co.waitFrame = frameCount;
                if (yielded is WaitForSeconds w) _co.waitUntil = Time.timeAsDouble + w.seconds;
                return;
            }
        }

        // A yield waits at least until the next frame.
        static bool Ready(Coroutine _co)
        {
            if (frameCount <= _co.waitFrame) return false;
            switch (_co.wait)
            {
                case WaitForSeconds _: return Time.timeAsDouble >= _co.waitUntil - 1e-6;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done;
                // Every other yielded value, null included, resumes at this step of the next
                // frame. Unity resumes WaitForEndOfFrame at the end of the same frame and
                // WaitForFixedUpdate after the physics step.
                default: return true;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || Doomed(co.owner) || !co.owner.go.activeInHierarchy) co.done = true;
                else if (Ready(co)) Step(co);
            }
            coroutines.RemoveAll(co => co.done);
        }

        // ---- destroying

        internal static void QueueDestroy(Object _obj)
        {
            if (_obj is null || _obj.destroyed || _obj.pendingDestroy) return;
            _obj.pendingDestroy = true;
            destroyQueue.Add(_obj);
        }

        // Carries out the pending Destroy calls; Frame does this at its end.
        public static void FlushDestroys()
        {
            for (int guard = 0; destroyQueue.Count > 0 && guard < 100; guard++)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object obj in batch) DestroyNow(obj);
            }
            Compact();
        }

        internal static void DestroyNow(Object _obj)
        {
            if (_obj is null || _obj.destroyed) return;
            switch (_obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    _obj.pendingDestroy = false;
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. Destroy the game object instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb);
                        if (mb.awoken) Invoke(mb, mb.messages.onDestroy);
                    }
                    c.go.components.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    _obj.destroyed = true;
                    break;
            }
        }

        // OnDestroy for the awake behaviours of the whole hierarchy, then everything is marked destroyed.
        internal static void DestroyGameObject(GameObject _go)
        {
            if (_go.destroyed) return;
            var all = new List<GameObject>();
            CollectTree(_go, all);
            foreach (GameObject go in all)
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed)
                    {
                        StopCoroutines(mb);
                        // Only OnDestroy is sent here. Unity calls OnDisable first for each
                        // enabled behaviour on an active object.
                        if (mb.awoken) Invoke(mb, mb.messages.onDestroy);
                    }
            _go.transform.parentT?.children.Remove(_go.transform);
            _go.transform.parentT = null;
            foreach (GameObject go in all)
            {
                foreach (Component c in go.components) c.destroyed = true;
                go.destroyed = true;
            }
        }

        static void CollectTree(GameObject _go, List<GameObject> _list)
        {
            _list.Add(_go);
            foreach (Transform child in _go.transform.children) CollectTree(child.gameObject, _list);
        }

        internal static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
            behaviours.RemoveAll(c => c.destroyed);
        }
    }

    // Message methods of one component type, looked up once.
    internal sealed class Messages
    {
        public int order;
        public MethodInfo awake, start, update, fixedUpdate, onDestroy;
    }

    // Simulated clock: every frame is FrameTime (0.02 s) long.
    public static class Time
    {
        /// <summary>
        /// Time here comes only from the frame count and has no timeScale. Unity's Time.time
        /// follows real, scaled frame durations.
        /// </summary>
        public static double timeAsDouble => Engine.frameCount * (double)Engine.FrameTime;
        public static float time => (float)timeAsDouble;
        /// <summary>
        /// deltaTime is always 0.02 s here and FixedUpdate runs exactly once per frame. In Unity,
        /// deltaTime varies with each frame and FixedUpdate may run zero or more times in one
        /// frame.
        /// </summary>
        public static float deltaTime => Engine.FrameTime;
        public static float fixedDeltaTime => Engine.FrameTime;
        /// <summary>
        /// realtimeSinceStartup is the simulated time here, unlike Unity, where it is real clock
        /// time since the application started.
        /// </summary>
        public static float realtimeSinceStartup => time;
        public static int frameCount => Engine.frameCount;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float _seconds) { seconds = _seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal double waitUntil;
        internal bool done;
        internal Coroutine() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            isDone = true;
            progress = 1f;
        }
    }
}
