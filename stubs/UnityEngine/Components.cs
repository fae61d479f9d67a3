// Stand-in for Unity's engine API: events, UI, TextMeshPro, camera, rendering, audio and tilemaps, as far as the
// game's scripts call them. Not Unity's code. Rendering is not rebuilt: renderers, lights, canvases, animators,
// particles and volumes only hold their values; a text set to a new value and a clip that starts or stops print a line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object _target;
        [SerializeField] internal string _methodName;
        [SerializeField] internal object[] _arguments;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

        // Stand-in only: a call stored with the scene, as Unity's inspector keeps it (target, method, fixed
        // arguments); Instantiate points a target inside the copied objects at its copy.
        public void AddPersistentListener(Delegate call, params object[] arguments)
        {
            _persistentCalls.Add(new PersistentCall { _target = (Object)call.Target, _methodName = call.Method.Name, _arguments = arguments });
        }

        protected void InvokePersistent(object[] eventArguments)
        {
            foreach (PersistentCall call in _persistentCalls.ToList())
            {
                if (call._target == null) continue;
                object[] arguments = call._arguments.Length > 0 ? call._arguments : eventArguments;
                MethodInfo method = call._target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == call._methodName && m.GetParameters().Length == arguments.Length)
                    ?? call._target.GetType().GetMethod(call._methodName, Type.EmptyTypes);
                method.Invoke(call._target, method.GetParameters().Length == 0 ? null : arguments);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (UnityAction call in _listeners.ToList()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in _listeners.ToList()) call(arg0);
        }
    }
}

namespace UnityEngine
{
    public class SpriteRenderer : Component
    {
        [SerializeField] private Color _color = Color.white;
        public Color color { get => _color; set => _color = value; }
    }

    public class Light : Behaviour
    {
        [SerializeField] private float _intensity = 1f;
        public float intensity { get => _intensity; set => _intensity = value; }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        [SerializeField] private float _alpha = 1f;
        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, int> _integers = new Dictionary<int, int>();
        [SerializeField] private float _speed = 1f;

        public float speed { get => _speed; set => _speed = value; }
        /// <summary>
        /// Unity's StringToHash gives the same id in every run; string.GetHashCode here can differ
        /// between processes, so ids hold only within one run.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();
        public void SetInteger(int id, int value) => _integers[id] = value;
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private bool _playing = true;
        [SerializeField] private float _rateOverTime = 10f;

        public bool isPlaying => _playing;
        public EmissionModule emission => new EmissionModule(this);
        public void Play() => _playing = true;
        public void Stop() => _playing = false;

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;
            internal EmissionModule(ParticleSystem system) { _system = system; }

            public MinMaxCurve rateOverTime
            {
                get => _system._rateOverTime;
                set => _system._rateOverTime = value.constant;
            }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public class Camera : Behaviour
    {
        [SerializeField] private float _orthographicSize = 5f;

        public float orthographicSize { get => _orthographicSize; set => _orthographicSize = value; }
        public float aspect => Screen.width / (float)Screen.height;

        public static Camera main => Engine._components.OfType<Camera>()
            .FirstOrDefault(c => !c._destroyed && c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        /// <summary>
        /// Assumes an orthographic camera with no rotation; Unity's also applies rotation and
        /// perspective. Example: size 5, aspect 2, camera at x 0: viewport x 1 gives 0 + 0.5 * 2 *
        /// 5 * 2 = 10.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 viewport)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (viewport.x - 0.5f) * 2f * _orthographicSize * aspect,
                p.y + (viewport.y - 0.5f) * 2f * _orthographicSize, p.z + viewport.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 p = transform.position;
            return new Vector3((world.x - p.x) / (2f * _orthographicSize * aspect) + 0.5f,
                (world.y - p.y) / (2f * _orthographicSize) + 0.5f, world.z - p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 screen) =>
            ViewportToWorldPoint(new Vector3(screen.x / Screen.width, screen.y / Screen.height, screen.z));

        public Ray ScreenPointToRay(Vector3 screen) => new Ray(ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f)), Vector3.forward);
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = lengthSamples / (float)frequency };
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip _clip;
        [SerializeField] private float _volume = 1f;
        [SerializeField] private float _pitch = 1f;
        [SerializeField] private bool _loop;
        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private float _spatialBlend;
        private bool _playing;
        private float _startTime;

        public AudioClip clip { get => _clip; set => _clip = value; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get => _pitch; set => _pitch = value; }
        public bool loop { get => _loop; set => _loop = value; }
        public bool playOnAwake { get => _playOnAwake; set => _playOnAwake = value; }
        public float spatialBlend { get => _spatialBlend; set => _spatialBlend = value; }
        public bool isPlaying => _playing && _clip != null && (_loop || Time.unscaledTime - _startTime < _clip.length / Mathf.Abs(_pitch));

        public void Play()
        {
            if (_clip == null) return;
            _playing = true;
            _startTime = Time.unscaledTime;
            Console.WriteLine($"[Audio] {name}: play {_clip.name}");
        }

        public void Stop()
        {
            if (isPlaying) Console.WriteLine($"[Audio] {name}: stop {_clip.name}");
            _playing = false;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        [SerializeField] private bool _interactable = true;
        public bool interactable { get => _interactable; set => _interactable = value; }
    }

    public class Button : Selectable
    {
        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => _onClick; set => _onClick = value; }

        [Serializable] public class ButtonClickedEvent : UnityEvent { }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float _value;
        [SerializeField] private SliderEvent _onValueChanged = new SliderEvent();

        /// <summary>
        /// Fixed at 0..1 here; Unity's Slider lets minValue and maxValue be set and rounds when
        /// wholeNumbers is on.
        /// </summary>
        public float minValue => 0f;
        public float maxValue => 1f;
        public SliderEvent onValueChanged { get => _onValueChanged; set => _onValueChanged = value; }

        public float value
        {
            get => _value;
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == _value) return;
                _value = clamped;
                _onValueChanged.Invoke(clamped);
            }
        }

        [Serializable] public class SliderEvent : UnityEvent<float> { }
    }
}

namespace TMPro
{
    using UnityEngine;

    public abstract class TMP_Text : Behaviour
    {
        [SerializeField] private string _text = "";
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private float _fontSize = 36f;

        public Color color { get => _color; set => _color = value; }
        public float fontSize { get => _fontSize; set => _fontSize = value; }

        public string text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                _text = value;
                if (_awoken && !_destroyed) Console.WriteLine($"[Text] {name}: {value}");
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject { }
    public class Tile : TileBase { }

    public class Tilemap : Component
    {
        private readonly Dictionary<Vector3Int, TileBase> _tiles = new Dictionary<Vector3Int, TileBase>();
        private Vector3Int _min, _max;

        /// <summary>
        /// Fixed at 1 x 1; in Unity the cell size comes from the parent Grid.
        /// </summary>
        public Vector3 cellSize => new Vector3(1f, 1f, 0f);
        public BoundsInt cellBounds => new BoundsInt(_min, _max - _min);
        public bool HasTile(Vector3Int position) => _tiles.ContainsKey(position);

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                _tiles.Remove(position);
                return;
            }
            if (_tiles.Count == 0 && _min == _max)
            {
                _min = position;
                _max = position + new Vector3Int(1, 1, 1);
            }
            _min = new Vector3Int(Math.Min(_min.x, position.x), Math.Min(_min.y, position.y), Math.Min(_min.z, position.z));
            _max = new Vector3Int(Math.Max(_max.x, position.x + 1), Math.Max(_max.y, position.y + 1), Math.Max(_max.z, position.z + 1));
            _tiles[position] = tile;
        }

        /// <summary>
        /// Ignores the Grid's cell size, rotation and scale and always returns z 0; Unity's
        /// converts through the Grid.
        /// </summary>
        public Vector3Int WorldToCell(Vector3 world)
        {
            Vector3 local = world - transform.position;
            return new Vector3Int(Mathf.FloorToInt(local.x), Mathf.FloorToInt(local.y), 0);
        }

        public Vector3 GetCellCenterWorld(Vector3Int cell) => transform.position + new Vector3(cell.x + 0.5f, cell.y + 0.5f, 0f);
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject { }

    public class VolumeParameter<T>
    {
        public VolumeParameter(T value) { this.value = value; }
        public T value { get; set; }
        public bool overrideState { get; set; }
    }

    public sealed class ClampedFloatParameter : VolumeParameter<float>
    {
        /// <summary>
        /// min and max are ignored; Unity's ClampedFloatParameter clamps its value to them.
        /// </summary>
        public ClampedFloatParameter(float value, float min, float max) : base(value) { }
    }

    public sealed class Vector2Parameter : VolumeParameter<Vector2>
    {
        public Vector2Parameter(Vector2 value) : base(value) { }
    }

    public sealed class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value) : base(value) { }
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        private readonly List<VolumeComponent> _components = new List<VolumeComponent>();

        /// <summary>
        /// The overrides argument is ignored; Unity's Add sets every parameter's overrideState to
        /// it.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            T component = CreateInstance<T>();
            _components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = _components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : Behaviour
    {
        [SerializeField] private VolumeProfile _profile;
        public VolumeProfile profile { get => _profile; set => _profile = value; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Vignette : VolumeComponent
    {
        public ColorParameter color = new ColorParameter(Color.black);
        public Vector2Parameter center = new Vector2Parameter(new Vector2(0.5f, 0.5f));
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }
}
