// Stand-in for Unity's platform side: Application, Screen, SystemInfo, Input, Debug, attributes, assets (Texture, Sprite, TextAsset, AudioClip), AudioSource, GUI bits.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static string s_PersistentDataPath;
        static string s_TemporaryCachePath;

        /// <summary>
        /// These values are fixed: always an Android player, not the editor, on a local network,
        /// where Unity reports the real platform and connection.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate { get; set; }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        /// <summary>
        /// This path is read-only in Unity; here it can be set, and by default it is a folder under
        /// the temp path, created again on each read.
        /// </summary>
        public static string persistentDataPath
        {
            get { return Folder(ref s_PersistentDataPath, "files"); }
            set { s_PersistentDataPath = value; }
        }

        public static string temporaryCachePath
        {
            get { return Folder(ref s_TemporaryCachePath, "cache"); }
            set { s_TemporaryCachePath = value; }
        }

        static string Folder(ref string path, string name)
        {
            if (path == null) path = Path.Combine(Path.GetTempPath(), "wordgame-standin", name);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// This is a fixed 1080 by 1920 portrait screen; Unity reports the real screen or window
        /// size.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "StandIn Phone"; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Write("Log", message); }
        public static void Log(object message, Object context) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogWarning(object message, Object context) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, Object context) { Write("Error", message); }
        public static void LogFormat(string format, params object[] args) { Write("Log", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception", exception); }

        static void Write(string kind, object message)
        {
            Console.Error.WriteLine(kind + ": " + (message == null ? "Null" : message.ToString()));
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Menu = 319, Mouse0 = 323, Mouse1 = 324
    }

    public static class Input
    {
        static bool s_Held, s_Down, s_Up;
        static HashSet<KeyCode> s_Pending = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool multiTouchEnabled { get; set; }
        public static bool anyKey { get { return s_Held || s_Keys.Count > 0; } }

        /// <summary>
        /// Only button 0 is simulated, so other mouse buttons always read as not pressed, unlike
        /// Unity.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && s_Held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_Down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_Up; }
        public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key); }

        // stand-in: the key reads as pressed (GetKeyDown) during the next frame only
        public static void SimulateKeyDown(KeyCode key) { s_Pending.Add(key); }

        internal static void Press(Vector3 at)
        {
            mousePosition = at;
            s_Held = s_Down = true;
        }

        internal static void Release(Vector3 at)
        {
            mousePosition = at;
            s_Held = false;
            s_Up = true;
        }

        internal static void BeginFrame()
        {
            s_Keys = s_Pending;
            s_Pending = new HashSet<KeyCode>();
        }

        internal static void EndFrame()
        {
            s_Keys.Clear();
            s_Down = s_Up = false;
        }

        internal static void Reset()
        {
            EndFrame();
            s_Pending.Clear();
            s_Held = false;
            mousePosition = Vector3.zero;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Unity's RangeAttribute keeps min and max for the Inspector; this one discards both.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type m_Type0;
        internal Type m_Type1;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    public sealed class Camera : Behaviour
    {
    }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] float m_Duration = 1f;

        public float duration { get { return m_Duration; } }
        public float time { get; set; }

        // nothing is drawn: playing restarts the clock, stopping has nothing to stop
        public void Play() { time = 0; }

        public void Stop() { }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Texture : Object
    {
        [SerializeField] protected int m_Width;
        [SerializeField] protected int m_Height;

        public virtual int width { get { return m_Width; } }
        public virtual int height { get { return m_Height; } }
    }

    // a blank texture of the given size: nothing is drawn in the stand-in
    public sealed class Texture2D : Texture
    {
        static Texture2D s_White;

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
        {
        }

        public static Texture2D whiteTexture { get { return s_White ?? (s_White = new Texture2D(4, 4) { name = "UnityWhite" }); } }

        /// <summary>
        /// ReadPixels, SetPixels and Apply do nothing, and GetPixelBilinear always returns white,
        /// so a texture holds no pixels; Unity copies, uploads and samples them.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public Color GetPixelBilinear(float u, float v) { return Color.white; }

        public void SetPixels(Color[] colors) { }

        public void Apply() { }

        /// <summary>
        /// No pixels are kept, so this always writes an opaque white 8-bit RGB PNG of the texture's
        /// size, at least 1 by 1; Unity encodes the actual pixels.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            int w = Math.Max(1, m_Width), h = Math.Max(1, m_Height);
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[1 + w * 3];
                for (int i = 1; i < row.Length; i++) row[i] = 255;
                for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            BigEndian(ihdr, 0, w);
            BigEndian(ihdr, 4, h);
            ihdr[8] = 8;
            ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            byte[] tail = new byte[4];
            BigEndian(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
        }

        /// <summary>
        /// pixelsPerUnit is ignored; Unity uses it to size the sprite in world units.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
    }

    // a blank sound: it knows the Resources path it was loaded from, and nothing more
    public sealed class AudioClip : Object
    {
        internal string m_Path;
    }

    // plays a clip on the machine's speaker, which here only notes it
    public class AudioSource : Behaviour
    {
        // stand-in: what the speaker played, the engine's clips and the device's native audio, by Resources path, oldest first
        public static readonly List<string> Played = new List<string>();

        public AudioClip clip { get; set; }

        public void Play()
        {
            if (clip != null) Played.Add(clip.m_Path);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) Played.Add(clip.m_Path);
        }
    }

    public class TextAsset : Object
    {
        byte[] m_Bytes;

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public static class RectTransformUtility
    {
        // screen space overlay: a screen point is a world point
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Rotation is ignored here, though Unity accounts for it; a zero scale gives 0 on that
            // axis. For example, position (540, 960) with scale 2 turns screen point (600, 1000)
            // into (30, 20).
            Vector3 p = rect.position, s = rect.lossyScale;
            localPoint = new Vector2(s.x == 0 ? 0 : (screenPoint.x - p.x) / s.x, s.y == 0 ? 0 : (screenPoint.y - p.y) / s.y);
            return true;
        }
    }

    // IMGUI: only called from OnGUI, which the stand-in never calls
    public class GUIStyle
    {
        public int fontSize { get; set; }
    }

    public sealed class GUISkin : Object
    {
        GUIStyle m_Label = new GUIStyle();

        public GUIStyle label { get { return m_Label; } }
    }

    public sealed class GUILayoutOption
    {
    }

    public class GUI
    {
        static GUISkin s_Skin = new GUISkin();

        public static GUISkin skin { get { return s_Skin; } set { s_Skin = value; } }
        public static bool Button(Rect position, string text) { return false; }
        public static void Box(Rect position, string text) { }
    }

    public class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
    }
}
