// Stand-in for Unity's engine API (UnityEngine): the object model, messages, coroutines, the player loop, time,
// transforms, input, scenes, PlayerPrefs and logging. Not Unity's code: a plain replacement that lets the game's
// scripts run. Engine is the host's side of it (the example registers scenes, sets the mouse and steps frames).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    /// <summary>
    /// The constructor arguments of these inspector attributes are dropped and kept in no field,
    /// while Unity's versions keep them (the header text, tooltip text, range limits) in public
    /// fields for the editor.
    /// </summary>
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class SpaceAttribute : Attribute { public SpaceAttribute() { } }
    public class ColorUsageAttribute : Attribute { public ColorUsageAttribute(bool showAlpha) { } }

    public enum Space { World, Self }

    public class Object
    {
        internal bool _destroyed;
        private string _name = "";

        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && _destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!(obj is null)) Engine.QueueDestroy(obj, t);
        }

        /// <summary>
        /// Here a child object or one of its components marks its root as kept, so the whole tree
        /// survives scene loads. Unity applies DontDestroyOnLoad only to root objects and logs a
        /// warning for others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject._keep = true;
        }

        /// <summary>
        /// Only the registered components are searched, so a GameObject or ScriptableObject type is
        /// never found here and gives null. Unity's version can also find other Object types, such
        /// as GameObject.
        /// </summary>
        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (Component c in Engine._components)
            {
                if (!c._destroyed && c is T found && c.gameObject.activeInHierarchy) return found;
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Engine.Clone(original, parent, true, position, rotation);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _keep;
        internal bool _prefab;

        /// <summary>
        /// Any string is accepted as a tag in this stub. Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            Engine._objects.Add(this);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform._parent is null || transform._parent._gameObject.activeInHierarchy);
        internal bool inScene => !transform.root._gameObject._prefab && !_destroyed;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this);
        }

        public bool CompareTag(string other) => tag == other;

        /// <summary>
        /// The name is compared whole, so a path such as "Parent/Child" matches nothing here.
        /// Unity's Find treats '/' as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine._objects.FirstOrDefault(go => go.name == name && go.inScene && go.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Engine.FillSerializedDefaults(component);
            Attach(component);
            if (inScene) Engine.Activate(this, component);
            return component;
        }

        private void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
            if (inScene) Engine.Register(component);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (!c._destroyed && c is T found) return found;
            }
            return default;
        }

        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>
        /// Inactive objects on the way up are searched as well. Unity's default overload skips
        /// components on inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; !(t is null); t = t._parent)
            {
                T found = t._gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform._children)
            {
                found = child._gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        private static int _nextId;
        internal readonly int _id = ++_nextId;
        internal GameObject _gameObject;
        internal bool _awoken;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public override string name { get => _gameObject.name; set => _gameObject.name = value; }

        public bool CompareTag(string other) => _gameObject.CompareTag(other);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool _enabled = true;
        internal bool _enableSent;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_awoken && _gameObject.inScene && _gameObject.activeInHierarchy) Engine.SendEnable(this, value);
            }
        }

        public bool isActiveAndEnabled => _enabled && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Engine.Advance(coroutine);
            if (!coroutine._done) Engine._coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine._done = true;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            Engine.FillSerializedDefaults(instance);
            return instance;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal int _readyFrame;
        internal double _resumeTime;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }
    }

    public class Transform : Component, IEnumerable
    {
        [SerializeField] internal Vector3 _localPosition;
        [SerializeField] internal Quaternion _localRotation = Quaternion.identity;
        [SerializeField] internal Vector3 _localScale = Vector3.one;
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent is null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 lossyScale => _parent is null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 position
        {
            get => _parent is null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent is null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return _parent is null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = _parent is null ? point : _parent.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(_localRotation) * (local - _localPosition), _localScale);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (newParent is null ? _parent is null : ReferenceEquals(newParent, _parent)) return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = _gameObject.activeInHierarchy;

            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                _localScale = newParent is null ? worldScale : Divide(worldScale, newParent.lossyScale);
            }
            if (wasActive != _gameObject.activeInHierarchy) Engine.ActivationChanged(_gameObject);
        }

        public void Rotate(Vector3 eulers) => _localRotation = _localRotation * Quaternion.Euler(eulers);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.World ? translation : rotation * translation;
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 _anchoredPosition;
        [SerializeField] private Vector2 _sizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// The anchored position and size are stored apart from the transform and never move
        /// localPosition or position. In Unity, anchoredPosition drives the local position through
        /// the anchors.
        /// </summary>
        public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }
        /// <summary>
        /// Anchors are not modelled, so the rect always takes its size from sizeDelta. In Unity
        /// that holds only when the anchors meet at one point.
        /// </summary>
        public Rect rect => new Rect(-_pivot.x * _sizeDelta.x, -_pivot.y * _sizeDelta.y, _sizeDelta.x, _sizeDelta.y);
    }

    public static class Time
    {
        internal static double _time, _unscaledTime, _fixedTime;
        internal static float _deltaTime, _unscaledDeltaTime;
        internal static bool _inFixedStep;

        public static float time => (float)(_inFixedStep ? _fixedTime : _time);
        public static float deltaTime => _inFixedStep ? fixedDeltaTime : _deltaTime;
        public static float unscaledTime => (float)_unscaledTime;
        public static float unscaledDeltaTime => _unscaledDeltaTime;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080 in this stub, while Unity reports the real window or
        /// screen size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Input
    {
        internal static bool _mouseDown;

        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Only button 0 can ever report a press, and only from Engine.Click for one frame. The
        /// other buttons always give false here, unlike Unity, which reports every mouse button.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && _mouseDown;
    }

    public static class Application
    {
        /// <summary>
        /// Here quitting only sets Engine.Quitting for the host to read, whereas Unity closes the
        /// player.
        /// </summary>
        public static void Quit() => Engine.Quitting = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Warnings and errors go to the console the same way as plain messages, with no level
        /// attached. Unity marks them as warnings and errors in its log.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
        /// <summary>
        /// DrawRay and Gizmos.DrawLine do nothing here, since nothing is rendered. In Unity they
        /// draw lines in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class PlayerPrefs
    {
        private static string _filePath = "PlayerPrefs.txt";
        private static Dictionary<string, string> _values;

        // Stand-in only: the key=value file that keeps the values (the example and tests may point it elsewhere).
        public static string FilePath { get => _filePath; set { _filePath = value; _values = null; } }

        private static Dictionary<string, string> Values => _values ??= File.Exists(_filePath)
            ? File.ReadAllLines(_filePath).Select(line => line.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// Every Set rewrites the whole file at once. Unity keeps changes in memory and writes them
        /// to disk on PlayerPrefs.Save or when the application quits.
        /// </summary>
        private static void Set(string key, string value)
        {
            Values[key] = value;
            File.WriteAllLines(_filePath, Values.Select(p => p.Key + "=" + p.Value));
        }
    }

    // Stand-in only: the host's side of the engine. Scenes are registered as builders; a frame is 1/60 s.
    public static class Engine
    {
        internal static readonly List<GameObject> _objects = new List<GameObject>();
        internal static readonly List<Component> _components = new List<Component>();
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal static int _version;
        private static readonly List<(Object target, double time)> _toDestroy = new List<(Object, double)>();
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static int _deferAwake;
        private static bool _inEndOfFrame;
        private static string _sceneToLoad;

        public const float FrameTime = 1f / 60f;
        public static bool Quitting { get; internal set; }

        public static void RegisterScene(string name, Action build) => _scenes[name] = build;

        public static void LoadScene(string name)
        {
            _sceneToLoad = name;
            LoadRequestedScene();
        }

        internal static void RequestScene(string name) => _sceneToLoad = name;

        internal static void Register(Component component)
        {
            _components.Add(component);
            _version++;
        }

        // A prefab: kept out of the scene, it gets no messages and no physics; Instantiate makes scene copies of it.
        public static void MakePrefab(GameObject prefab)
        {
            prefab._prefab = true;
            _objects.RemoveAll(go => !go.inScene);
            _components.RemoveAll(c => !c._gameObject.inScene);
            _version++;
        }

        public static void MoveMouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0f);

        public static void Click(float x, float y)
        {
            MoveMouse(x, y);
            Input._mouseDown = true;
        }

        // Drops every object without messages and starts time, input and randomness afresh (for tests).
        public static void Reset()
        {
            foreach (GameObject go in _objects) go._destroyed = true;
            foreach (Component c in _components) c._destroyed = true;
            _objects.Clear();
            _components.Clear();
            _version++;
            _coroutines.Clear();
            _toDestroy.Clear();
            _sceneToLoad = null;
            SceneManager.Reset();
            Physics2D.Reset();
            Time._time = Time._unscaledTime = Time._fixedTime = 0;
            Time._deltaTime = Time._unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Time.frameCount = 0;
            Input.mousePosition = Vector3.zero;
            Input._mouseDown = false;
            Quitting = false;
            Random.InitState(0);
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time._unscaledDeltaTime = FrameTime;
            Time._deltaTime = FrameTime * Time.timeScale;
            Time._unscaledTime += FrameTime;
            Time._time += Time._deltaTime;

            while (Time._fixedTime + Time.fixedDeltaTime <= Time._time + 1e-6)
            {
                Time._fixedTime += Time.fixedDeltaTime;
                RunStarts();
                Time._inFixedStep = true;
                Broadcast("FixedUpdate");
                Physics2D.Step();
                Time._inFixedStep = false;
            }

            RunStarts();
            Broadcast("Update");
            RunCoroutines(false);
            Broadcast("LateUpdate");
            RunCoroutines(true);
            Input._mouseDown = false;
            RunDestroys();
            if (_sceneToLoad != null) LoadRequestedScene();
        }

        private static void LoadRequestedScene()
        {
            string name = _sceneToLoad;
            _sceneToLoad = null;
            foreach (GameObject go in _objects.ToList())
            {
                if (go.transform._parent is null && !go._keep && !go._destroyed) DestroyNow(go);
            }
            Compact();

            Console.WriteLine($"[Scene] {name}");
            SceneManager._activeScene = new Scene(name);
            _deferAwake++;
            _scenes[name]();
            _deferAwake--;
            foreach (GameObject go in _objects.ToList())
            {
                if (go.transform._parent is null && go.inScene) Activate(go, null);
            }
            SceneManager.RaiseLoaded();
            RunDestroys();
        }

        internal static void QueueDestroy(Object target, float delay) => _toDestroy.Add((target, Time._time + delay));

        private static void RunDestroys()
        {
            var due = _toDestroy.Where(d => d.time <= Time._time + 1e-6).ToList();
            _toDestroy.RemoveAll(d => d.time <= Time._time + 1e-6);
            foreach (var (target, _) in due)
            {
                if (target is GameObject go) DestroyNow(go);
                else if (target is Component c && !c._destroyed && !(c is Transform)) DestroyComponent(c);
            }
            Compact();
        }

        private static void DestroyNow(GameObject go)
        {
            if (go._destroyed) return;
            go.transform._parent?._children.Remove(go.transform);
            go.transform._parent = null;
            DestroyTree(go);
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go._components.ToList()) DestroyComponent(c);
            foreach (Transform child in go.transform._children.ToList()) DestroyTree(child._gameObject);
            go._destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb._enableSent) SendEnable(mb, false);
                if (mb._awoken) Send(mb, "OnDestroy");
                StopCoroutines(mb);
            }
            if (!(c is Transform)) c._gameObject._components.Remove(c);
            c._destroyed = true;
        }

        private static void Compact()
        {
            _objects.RemoveAll(go => go._destroyed);
            if (_components.RemoveAll(c => c._destroyed) > 0) _version++;
            _coroutines.RemoveAll(co => co._done);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in _coroutines)
            {
                if (ReferenceEquals(co._owner, owner)) co._done = true;
            }
        }

        // Awake and OnEnable for what becomes active: one component, or the object's whole active subtree.
        internal static void Activate(GameObject go, Component only)
        {
            if (_deferAwake > 0 || !go.activeInHierarchy) return;
            foreach (Component c in only != null ? new List<Component> { only } : go._components.ToList())
            {
                if (!go.activeInHierarchy || c._destroyed) break;
                if (!c._awoken)
                {
                    c._awoken = true;
                    if (c is MonoBehaviour) Send((MonoBehaviour)c, "Awake");
                }
                if (c is Behaviour b && b.enabled && !b._enableSent && go.activeInHierarchy) SendEnable(b, true);
            }
            if (only != null) return;
            foreach (Transform child in go.transform._children.ToList())
            {
                if (go.activeInHierarchy) Activate(child._gameObject, null);
            }
        }

        internal static void ActivationChanged(GameObject go)
        {
            if (!go.inScene) return;
            if (go.activeInHierarchy)
            {
                Activate(go, null);
                return;
            }
            Deactivate(go);
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go._components.ToList())
            {
                if (c is Behaviour b && b._enableSent) SendEnable(b, false);
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
            foreach (Transform child in go.transform._children.ToList())
            {
                if (child._gameObject._activeSelf) Deactivate(child._gameObject);
            }
        }

        internal static void SendEnable(Behaviour b, bool enable)
        {
            b._enableSent = enable;
            if (b is MonoBehaviour mb) Send(mb, enable ? "OnEnable" : "OnDisable");
        }

        private static void RunStarts()
        {
            for (int i = 0; i < _components.Count; i++)
            {
                if (_components[i] is MonoBehaviour mb && !mb._started && mb._awoken && !mb._destroyed && mb.isActiveAndEnabled)
                {
                    mb._started = true;
                    if (Send(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
                }
            }
        }

        internal static void Broadcast(string message)
        {
            int count = _components.Count;
            for (int i = 0; i < count; i++)
            {
                if (_components[i] is MonoBehaviour mb && mb._started && !mb._destroyed && mb.isActiveAndEnabled) Send(mb, message);
            }
        }

        internal static object Send(MonoBehaviour target, string message, object argument = null)
        {
            Type type = target.GetType();
            if (!_methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
                }
                _methods[(type, message)] = method;
            }
            if (method == null) return null;
            try
            {
                return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine($"{e.InnerException.GetType().Name}: {e.InnerException.Message}\n{e.InnerException.StackTrace}");
                return null;
            }
        }

        // One step of a coroutine: runs it to its next yield and records what it waits for.
        internal static void Advance(Coroutine co)
        {
            while (co._stack.Count > 0)
            {
                IEnumerator top = co._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Console.WriteLine($"{e.GetType().Name}: {e.Message}\n{e.StackTrace}");
                    co._done = true;
                    return;
                }
                if (!moved)
                {
                    co._stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co._stack.Push(nested);
                    continue;
                }
                co._wait = current;
                co._readyFrame = current is WaitForEndOfFrame && !_inEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                if (current is WaitForSeconds wait) co._resumeTime = Time._time + wait._seconds;
                return;
            }
            co._done = true;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            _inEndOfFrame = endOfFrame;
            foreach (Coroutine co in _coroutines.ToList())
            {
                if (co._done) continue;
                if (co._owner._destroyed || !co._owner.gameObject.activeInHierarchy)
                {
                    co._done = true;
                    continue;
                }
                bool ready = co._readyFrame <= Time.frameCount && endOfFrame == (co._wait is WaitForEndOfFrame)
                    && (!(co._wait is WaitForSeconds) || co._resumeTime <= Time._time + 1e-6)
                    && (!(co._wait is Coroutine other) || other._done);
                if (ready) Advance(co);
            }
            _inEndOfFrame = false;
            _coroutines.RemoveAll(co => co._done);
        }

        internal static T Clone<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            _deferAwake++;
            GameObject copy = CopyTree(source, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component c) CopyFields(c, pair.Value, c.GetType(), map);
            }
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            if (placed)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            _deferAwake--;
            if (copy.inScene) Activate(copy, null);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy._activeSelf = source._activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source._components)
            {
                if (!(c is Transform) && !c._destroyed) map[c] = copy.AddComponent(c.GetType());
            }
            foreach (Transform child in source.transform._children)
            {
                CopyTree(child._gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f)) yield return f;
                }
            }
        }

        private static void CopyFields(object source, object target, Type type, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(type)) f.SetValue(target, CopyValue(f.GetValue(source), map));
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _:
                case ValueType _:
                    return value;
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list) newList.Add(CopyValue(item, map));
                    return newList;
                default:
                    object instance = Activator.CreateInstance(value.GetType(), true);
                    CopyFields(value, instance, value.GetType(), map);
                    return instance;
            }
        }

        // As Unity's serializer does, a new component's serialized strings, arrays, lists and plain
        // [Serializable] classes (UnityEvent, Gradient) are never null.
        internal static void FillSerializedDefaults(object target)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type type = f.FieldType;
                if (f.GetValue(target) != null || type.IsValueType || typeof(Object).IsAssignableFrom(type)) continue;
                if (type == typeof(string)) f.SetValue(target, "");
                else if (type.IsArray) f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                else if (!type.IsAbstract && type.IsDefined(typeof(SerializableAttribute)) || typeof(IList).IsAssignableFrom(type))
                    f.SetValue(target, Activator.CreateInstance(type, true));
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal static Scene _activeScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => _activeScene;
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
        internal static void RaiseLoaded() => sceneLoaded?.Invoke(_activeScene, LoadSceneMode.Single);

        internal static void Reset()
        {
            sceneLoaded = null;
            _activeScene = default;
        }
    }
}
