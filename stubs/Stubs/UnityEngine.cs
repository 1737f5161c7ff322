// Stand-in for the Unity engine (UnityEngine): only the members the plug-in calls, plus EngineLoop,
// the player loop that the host program drives. Nothing is rasterised: GUI.Box and GUI.Label record
// what a Repaint draws, for the host's `screen` command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, ScrollWheel = 6, Repaint = 7, Used = 12 }
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End,
        LeftControl = 306
    }

    /// <summary>
    /// Unlike Unity, Object does not overload == and !=, so a destroyed object still compares
    /// unequal to null. Code here tests the destroyed flag instead.
    /// </summary>
    public class Object : Il2CppObjectBase
    {
        public string name = "";
        public HideFlags hideFlags;
        internal bool destroyed;

        /// <summary>
        /// Destroys at once, where Unity defers destruction to the end of the frame. A GameObject
        /// destroys its children first, then OnDestroy runs for each of its components.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null || obj.destroyed) return;
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (Component c in go.components.ToArray()) EngineLoop.Call(c, "OnDestroy");
                EngineLoop.Live.Remove(go);
            }
            else if (obj is Component comp && comp.gameObject != null)
            {
                EngineLoop.Call(comp, "OnDestroy");
                comp.gameObject.components.Remove(comp);
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in EngineLoop.Live.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is T t) return t;
            return null;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Unlike Unity, the Transform is not put in components, so FindObjectOfType and the loops
        /// over components never reach it.
        /// </summary>
        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
            EngineLoop.Live.Add(this);
        }

        /// <summary>
        /// Only sets the flag; Unity would also call OnEnable or OnDisable on the behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Unlike Unity, neither Awake nor OnEnable runs here, and Start is never called. A type
        /// with an IntPtr constructor is built with IntPtr.Zero.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            ConstructorInfo ptrCtor = typeof(T).GetConstructor(new[] { typeof(IntPtr) });
            T c = ptrCtor != null ? (T)ptrCtor.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance<T>();
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Component() { }
        public Component(IntPtr ptr) { }
        public Transform transform => gameObject?.transform;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public Behaviour() { }
        public Behaviour(IntPtr ptr) : base(ptr) { }
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr ptr) : base(ptr) { }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        public new Transform transform => this;

        /// <summary>
        /// Keeps localPosition, so the world position moves with the new parent; Unity's parent
        /// setter keeps the world position instead.
        /// </summary>
        public Transform parent
        {
            get => _parent;
            set { _parent?.children.Remove(this); _parent = value; value?.children.Add(this); }
        }

        /// <summary>
        /// Only the parents' positions add up; unlike Unity, their rotation and localScale are not
        /// applied.
        /// </summary>
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        /// <summary>
        /// Searches direct children by exact name only; Unity's Find also takes a path with '/'
        /// separators.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor = new Color(0.1f, 0.1f, 0.1f, 1f);
        /// <summary>
        /// The first active camera, where Unity picks the one tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
    }

    public class Texture2D : Object
    {
        private readonly Color[] _pixels;
        public int width { get; }
        public int height { get; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color; }
        /// <summary>
        /// Always clamps out-of-range coordinates, whatever wrapMode is; Unity repeats them when
        /// wrapMode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        public static void RGBToHSV(Color c, out float h, out float s, out float v)
        {
            float max = Math.Max(c.r, Math.Max(c.g, c.b)), min = Math.Min(c.r, Math.Min(c.g, c.b)), d = max - min;
            v = max;
            s = max > 0f ? d / max : 0f;
            if (d <= 0f) h = 0f;
            else if (max == c.r) h = ((c.g - c.b) / d + 6f) % 6f / 6f;
            else if (max == c.g) h = ((c.b - c.r) / d + 2f) / 6f;
            else h = ((c.r - c.g) / d + 4f) / 6f;
        }

        public static Color HSVToRGB(float h, float s, float v)
        {
            float h6 = (h - Mathf.Floor(h)) * 6f;
            float Channel(float n) { float k = (n + h6) % 6f; return v - v * s * Mathf.Clamp01(Math.Min(k, 4f - k)); }
            return new Color(Channel(5f), Channel(3f), Channel(1f), 1f);
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        private static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static Vector2 Max(Vector2 a, Vector2 b) => new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static Vector2 ClampMagnitude(Vector2 v, float max) => v.magnitude > max ? v * (max / v.magnitude) : v;
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 MoveTowards(Vector3 from, Vector3 to, float maxStep)
        {
            Vector3 d = to - from;
            float len = (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
            return len <= maxStep || len == 0f ? to : from + d * (maxStep / len);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
        public bool Overlaps(Rect o) => o.xMax > x && o.x < xMax && o.yMax > y && o.y < yMax;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Abs(float v) => Math.Abs(v);
        public static float Sin(float v) => (float)Math.Sin(v);
        public static float Cos(float v) => (float)Math.Cos(v);
        public static float Pow(float v, float p) => (float)Math.Pow(v, p);
        public static float Sqrt(float v) => (float)Math.Sqrt(v);
        public static float Floor(float v) => (float)Math.Floor(v);
        public static float Ceil(float v) => (float)Math.Ceiling(v);
        public static int RoundToInt(float v) => (int)Math.Round(v, MidpointRounding.ToEven);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public RectOffset border = new RectOffset(), padding = new RectOffset(), margin = new RectOffset();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool richText = true, wordWrap;
        public TextClipping clipping;
        public static GUIStyle none => new GUIStyle();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
            border = other.border; padding = other.padding; margin = other.margin;
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            richText = other.richText; wordWrap = other.wordWrap; clipping = other.clipping;
        }

        private static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor };

        /// <summary>A fixed 7 px per character of the text without rich-text tags, plus the padding.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string plain = Regex.Replace(content?.text ?? "", "<[^>]*>", "");
            return new Vector2(plain.Length * 7f + padding.left + padding.right, 16f + padding.top + padding.bottom);
        }
    }

    public class GUISkin
    {
        public GUIStyle box = new GUIStyle(), label = new GUIStyle();
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer = "";
    }

    public static class GUI
    {
        private static readonly Stack<(Rect view, Vector2 shift, Vector2 mouse)> _scrollViews = new();
        public static GUISkin skin { get; } = new GUISkin();
        public static Color color = Color.white;
        public static Color contentColor = Color.white;

        private static Vector2 Shift => _scrollViews.Count == 0 ? Vector2.zero : _scrollViews.Peek().shift;

        /// <summary>
        /// Records instead of drawing, and the style is ignored. On Repaint, Box(Rect(10, 20, 100,
        /// 30), "x") outside any scroll view adds "box 10 20 100 30 x".
        /// </summary>
        private static void Record(string kind, Rect r, string text)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint) return;
            Vector2 s = Shift;
            Rect screen = new Rect(r.x + s.x, r.y + s.y, r.width, r.height);
            if (_scrollViews.Count > 0 && !_scrollViews.Peek().view.Overlaps(screen)) return;
            EngineLoop.Drawn.Add($"{kind} {Math.Round(screen.x)} {Math.Round(screen.y)} {Math.Round(screen.width)} {Math.Round(screen.height)} {text}");
        }

        public static void Box(Rect position, string text, GUIStyle style) => Record("box", position, text);
        public static void Label(Rect position, string text, GUIStyle style) => Record("label", position, text);

        /// <summary>Until EndScrollView, rects and the mouse are in the view's content space; the
        /// mouse is out of reach while it is outside the view.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontal, GUIStyle vertical)
        {
            // No scroll bars are drawn, and the position passed in is returned unchanged; Unity
            // would move it in answer to the wheel or a drag on a bar.
            Vector2 shift = Shift + new Vector2(position.x, position.y) - scrollPosition;
            Rect view = new Rect(position.x + Shift.x, position.y + Shift.y, position.width, position.height);
            Vector2 mouse = Event.current?.mousePosition ?? Vector2.zero;
            _scrollViews.Push((view, shift, mouse));
            if (Event.current != null)
                Event.current.mousePosition = view.Contains(mouse) ? mouse - shift : new Vector2(-100000f, -100000f);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            var top = _scrollViews.Pop();
            if (Event.current != null) Event.current.mousePosition = top.mouse;
        }
    }

    public enum EventModifiers { None = 0, Control = 2, Command = 8 }

    public class Event
    {
        public static Event current;
        public EventType type;
        public EventType rawType;
        public int button;
        public Vector2 mousePosition;
        public Vector2 delta;
        public KeyCode keyCode;
        public char character;
        public EventModifiers modifiers;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool command => (modifiers & EventModifiers.Command) != 0;

        public Event(EventType type) { this.type = rawType = type; }
        public void Use() => type = EventType.Used;
    }

    public static class Input
    {
        public static Vector3 mousePosition => new Vector3(EngineLoop.Mouse.x, Screen.height - EngineLoop.Mouse.y, 0f);
        /// <summary>
        /// Only the left button (0) can read as held; any other button is always false.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && EngineLoop.MouseHeld;
        public static bool GetKeyDown(KeyCode key) => EngineLoop.KeysDown.Contains(key);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, where Unity reports the real window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// There is no timeScale, so the unscaled values equal the scaled ones.
        /// </summary>
        public static float unscaledTime => time;
        public static float unscaledDeltaTime => deltaTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    /// <summary>
    /// The player loop. Each frame advances Time by 1/60 s, calls FixedUpdate and Update on every
    /// live, active behaviour that has them, then OnGUI once for each queued event and once for Repaint.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>
        /// FixedUpdate runs exactly once per frame with this deltaTime, unlike Unity, which runs it
        /// zero or more times on its own fixed step.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        public static readonly List<GameObject> Live = new List<GameObject>();
        public static readonly List<string> Drawn = new List<string>();
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        private static readonly List<Event> _queue = new List<Event>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new();
        public static Vector2 Mouse;
        public static bool MouseHeld;

        public static void Queue(Event e)
        {
            if (e.type != EventType.MouseDown && e.type != EventType.MouseUp && e.type != EventType.MouseDrag && e.type != EventType.ScrollWheel)
                e.mousePosition = Mouse;
            _queue.Add(e);
        }

        internal static void Call(Component c, string method)
        {
            Type t = c.GetType();
            if (!_methods.TryGetValue((t, method), out MethodInfo m))
                _methods[(t, method)] = m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { m?.Invoke(c, null); }
            catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException); }
        }

        private static void CallAll(string method)
        {
            foreach (GameObject go in Live.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is Behaviour b && b.enabled && !c.destroyed) Call(c, method);
        }

        /// <summary>
        /// Unlike Unity, no Layout event comes before each OnGUI event. Awake, Start, LateUpdate
        /// and OnEnable are never called.
        /// </summary>
        public static void Frame()
        {
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            CallAll("FixedUpdate");
            CallAll("Update");
            foreach (Event e in _queue.ToArray())
            {
                Event.current = e;
                CallAll("OnGUI");
            }
            _queue.Clear();
            Drawn.Clear();
            Event.current = new Event(EventType.Repaint) { mousePosition = Mouse };
            CallAll("OnGUI");
            Event.current = null;
            KeysDown.Clear();
        }
    }
}
