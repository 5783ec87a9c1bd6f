// Stand-in for the Unity engine's plain services: Time (advanced by EngineHost), Input (fed by the
// host), Debug (writes to the console), Application, SystemInfo, Resources (read from the
// Resources folders under Application.dataPath), JsonUtility (Newtonsoft.Json over fields), maths
// and colour types, Texture2D (size read from PNG data) and the Android bridge as a device with no
// apps installed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime => deltaTime;
        /// <summary>
        /// Host frames advance this by their delta only, so it follows game time rather than the
        /// wall clock as Unity's does.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        public static string inputString { get; internal set; } = "";
        public static bool GetKeyDown(KeyCode key) => EngineHost.s_keysDown.Contains(key);
        /// <summary>
        /// Always false: the host has no mouse, while Unity reports real mouse presses.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => false;
        public static bool anyKeyDown => EngineHost.s_keysDown.Count > 0 || inputString.Length > 0;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);

        static void Write(LogType type, object message, string stackTrace = "")
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
            Application.Raise(text, stackTrace ?? "", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>The host sets it; the example uses the repo root, as Unity's Assets folder.</summary>
        public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
        /// <summary>The host sets it, as the player's writable save folder; the example uses the repo root.</summary>
        public static string persistentDataPath { get; set; } = Directory.GetCurrentDirectory();
        public static string absoluteURL { get; set; } = "";
        public static string productName { get; set; } = "Galradex";
        public static string version { get; set; } = "1.0";
        public static bool isPlaying => true;

        /// <summary>
        /// Only raises a flag for the host to read, and the frames go on; a Unity player closes.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;

        /// <summary>No browser here: the URL is logged.</summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "device-" + Environment.MachineName;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>Finds path (without extension) in any Resources folder under dataPath. A
        /// TextAsset gets the file's text; a ScriptableObject its serialized fields from JSON.</summary>
        public static T Load<T>(string path) where T : Object
        {
            // Each call finds and reads the file again and returns a new object, where Unity hands
            // back the same loaded asset on later calls.
            var root = Application.dataPath;
            var file = Directory.EnumerateDirectories(root, "Resources", SearchOption.AllDirectories)
                .Where(d => !d.Contains(Path.DirectorySeparatorChar + "bin") && !d.Contains(Path.DirectorySeparatorChar + "obj"))
                .SelectMany(d => Directory.Exists(Path.Combine(d, Path.GetDirectoryName(path))) ? Directory.EnumerateFiles(Path.Combine(d, Path.GetDirectoryName(path)), Path.GetFileName(path) + ".*") : Enumerable.Empty<string>())
                .FirstOrDefault(f => !f.EndsWith(".meta"));
            if (file == null)
                return null;
            var text = File.ReadAllText(file);
            if (typeof(T) == typeof(TextAsset) || typeof(T) == typeof(Object))
                return (T)(Object)new TextAsset(text) { name = Path.GetFileNameWithoutExtension(file) };
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            JsonUtility.FromJsonOverwrite(text, asset);
            asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }
    }

    public static class JsonUtility
    {
        /// <summary>Public fields and [SerializeField] fields, as Unity's serializer sees them.</summary>
        class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                // Forcing both ways lets readonly fields be read and written too, where Unity's
                // serializer leaves readonly fields out.
                property.Readable = property.Writable = true;
                return property;
            }
        }

        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings { ContractResolver = new FieldsResolver() };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, s_settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, s_settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        /// <summary>
        /// The comparison is exact; Unity's Vector2 == treats vectors within a tiny distance of
        /// each other as equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object o) => o is Vector2 v && v == this;
        public override int GetHashCode() => (x, y).GetHashCode();
        public override string ToString() => $"({x:F1}, {y:F1})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        /// <summary>
        /// The comparison is exact per channel; Unity compares colours as Vector4, with the same
        /// small tolerance as its vectors.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c) => $"{To255(c.r):X2}{To255(c.g):X2}{To255(c.b):X2}";
        static int To255(float v) => (int)Math.Round(Mathf.Clamp01(v) * 255f);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, BackQuote = 96, KeypadEnter = 271, UpArrow = 273, DownArrow = 274
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are dropped; Unity's RangeAttribute keeps them in its min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    /// <summary>The method runs once after the first scene's Awake, before Start (EngineHost.LoadScene).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads the size from PNG data (its IHDR chunk); nothing is decoded further.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG data passes, since bytes 1 to 3 must read PNG, so JPEG data, which Unity's
            // LoadImage also decodes, gives false here.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public bool pixelPerfect { get; set; }
        public int targetDisplay { get; set; }
        public int sortingOrder { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>The Android bridge as a device with no apps installed: the package manager finds no
    /// launch intent, and starting a null intent throws, as Java does.</summary>
    public class AndroidJavaObject
    {
        readonly string m_className;

        public AndroidJavaObject(string className, params object[] args) { m_className = className; }

        public T Call<T>(string methodName, params object[] args)
        {
            if (methodName == "getPackageManager")
                return (T)(object)new AndroidJavaObject("android.content.pm.PackageManager");
            if (methodName == "getLaunchIntentForPackage")
                return default(T);
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
        }

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "startActivity" && (args.Length == 0 || args[0] == null))
                throw new AndroidJavaException("java.lang.NullPointerException: intent is null");
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
        }

        public T GetStatic<T>(string fieldName)
        {
            if (fieldName == "currentActivity")
                return (T)(object)new AndroidJavaObject("android.app.Activity");
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
