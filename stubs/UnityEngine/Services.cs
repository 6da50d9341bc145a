// Stand-in for the Unity engine's runtime services: Time, Debug, Application, PlayerPrefs, JsonUtility, Resources, SystemInfo, TextAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static double t, ut;
        internal static float dt, udt, scale = 1f;
        internal static int frames;
        public static float deltaTime => dt;
        public static float unscaledDeltaTime => udt;
        public static float time => (float)t;
        public static float unscaledTime => (float)ut;
        public static int frameCount => frames;
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }
        /// <summary>
        /// Each step adds a fixed 1/60 s, scaled by timeScale, to the clocks, unlike Unity, whose
        /// deltaTime comes from the measured length of the frame.
        /// </summary>
        internal static void Step() { udt = 1f / 60f; dt = udt * scale; ut += udt; t += dt; frames++; }
        internal static void Reset() { t = ut = 0; dt = udt = 0f; scale = 1f; frames = 0; }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : message.ToString();
        public static void Log(object message) => Application.Write(LogType.Log, Text(message), "");
        public static void LogWarning(object message) => Application.Write(LogType.Warning, Text(message), "");
        public static void LogError(object message) => Application.Write(LogType.Error, Text(message), "");
        public static void LogException(Exception exception)
        {
            if (exception is TargetInvocationException { InnerException: not null } ti) exception = ti.InnerException;
            var stack = (exception.StackTrace ?? "").Split('\n').Where(l => !l.Contains(" System.Reflection.") && !l.Contains("InvokeStub_") && !l.Contains(" UnityEngine.Host."));
            Application.Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, string.Join("\n", stack).TrimEnd());
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        static bool inHandler;

        public static string dataPath => Host.RunDir("data");
        public static string persistentDataPath => Host.RunDir("persistent");
        /// <summary>
        /// Always false here, while Unity reports true when the game runs inside the Editor.
        /// </summary>
        public static bool isEditor => false;
        public static bool isFocused { get; internal set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() { Host.Quit = true; }

        // Prints the message and raises logMessageReceived (main thread only, as the engine does).
        internal static void Write(LogType type, string condition, string stackTrace)
        {
            string pre = type == LogType.Warning ? "Warning: " : type == LogType.Error || type == LogType.Assert ? "Error: " : type == LogType.Exception ? "Exception: " : "";
            lock (Console.Out) Console.Out.WriteLine(pre + condition + (type == LogType.Exception && stackTrace.Length > 0 ? "\n" + stackTrace : ""));
            if (inHandler || !Host.OnMainThread) return;
            inHandler = true;
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            catch (Exception e) { lock (Console.Out) Console.Out.WriteLine("Exception: " + e); }
            finally { inHandler = false; }
        }
        internal static void Reset() { logMessageReceived = null; isFocused = true; targetFrameRate = -1; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, int> Ints
        {
            get
            {
                if (ints != null) return ints;
                try { if (System.IO.File.Exists(File)) ints = JsonSerializer.Deserialize<Dictionary<string, int>>(System.IO.File.ReadAllText(File)); }
                catch (Exception) { }
                return ints ??= new Dictionary<string, int>();
            }
        }
        public static int GetInt(string key, int defaultValue) => Ints.TryGetValue(key, out int v) ? v : defaultValue;
        /// <summary>
        /// Every SetInt writes the whole file at once through Save. Unity keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Ints[key] = value; Save(); }
        public static void Save() { System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Ints)); }
        internal static void Reload() { ints = null; }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset(string text) { content = text ?? ""; }
        public string text => content;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        internal static void Clear() { cache.Clear(); }

        public static T Load<T>(string path) where T : Object
        {
            var dir = Host.ResourcesDir;
            if (dir == null || string.IsNullOrEmpty(path)) return null;
            var full = Path.Combine(dir, path.Replace('\\', '/'));
            var folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder)) return null;
            var files = Directory.GetFiles(folder, Path.GetFileName(full) + ".*");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var f in files)
                if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full) && Asset(f) is T t) return t;
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var l = new List<T>();
            var dir = Host.ResourcesDir;
            var folder = dir == null ? null : Path.Combine(dir, (path ?? "").Replace('\\', '/'));
            if (folder != null && Directory.Exists(folder))
            {
                var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var f in files) if (Asset(f) is T t) l.Add(t);
            }
            return l.ToArray();
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Returns a new, empty instance named after the path, unlike Unity, which hands back
            // the engine's built-in asset at that path.
            var o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = Path.GetFileNameWithoutExtension(path);
            return o;
        }

        // The asset a file holds (loaded once per file), or null when the stand-in has no reader for it.
        static Object Asset(string file)
        {
            if (cache.TryGetValue(file, out var o) && o != null) return o;
            string name = Path.GetFileNameWithoutExtension(file);
            try
            {
                switch (Path.GetExtension(file).ToLowerInvariant())
                {
                    case ".png": case ".jpg": case ".jpeg": o = Texture2D.FromImageBytes(System.IO.File.ReadAllBytes(file)); break;
                    case ".wav": o = AudioClip.FromWav(name, System.IO.File.ReadAllBytes(file)); break;
                    case ".txt": case ".json": case ".bytes": case ".csv": case ".xml": o = new TextAsset(System.IO.File.ReadAllText(file)); break;
                    // A prefab file gives a new GameObject named after the file. Nothing is read
                    // from the file, so none of its saved hierarchy or components appear, unlike
                    // Unity, which loads the stored prefab.
                    case ".prefab": o = new GameObject(name, false); break;
                    // The material always gets the Standard shader and default properties. The
                    // .mat file is never read, unlike Unity, which loads the saved shader and
                    // values.
                    case ".mat": o = new Material(Shader.Find("Standard")); break;
                    case ".controller": o = (Object)Activator.CreateInstance(typeof(RuntimeAnimatorController), true); break;
                    default: o = null; break;
                }
            }
            catch (IOException) { o = null; }
            if (o == null) return null;
            if (!(o is GameObject)) o.name = name;
            return cache[file] = o;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var opt = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, SkipValidation = true };
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, opt)) WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            object o = Activator.CreateInstance(typeof(T), true);
            FromJsonOverwrite(json, o);
            return (T)o;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                ReadInto(doc.RootElement, objectToOverwrite);
            }
        }

        // Serialized fields: public instance fields (base class first), not [NonSerialized], not readonly.
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Supported(f.FieldType)) yield return f;
        }
        static bool Nested(Type t) => !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsAbstract && !t.IsInterface && !t.IsArray && !t.IsGenericType
            && !typeof(Object).IsAssignableFrom(t) && (t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Namespace == "UnityEngine");
        static Type Element(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        static bool Scalar(Type t) => t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr) || t.IsEnum || t == typeof(string);
        static bool Supported(Type t)
        {
            var e = Element(t);
            if (e != null) return Element(e) == null && (Scalar(e) || Nested(e));
            return Scalar(t) || Nested(t);
        }

        static void WriteObject(Utf8JsonWriter w, object o, int depth)
        {
            w.WriteStartObject();
            if (depth <= 10)
                foreach (var f in Fields(o.GetType())) { w.WritePropertyName(f.Name); WriteValue(w, f.FieldType, f.GetValue(o), depth); }
            w.WriteEndObject();
        }
        static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth)
        {
            var e = Element(t);
            if (e != null)
            {
                w.WriteStartArray();
                if (v is IEnumerable items) foreach (var x in items) WriteValue(w, e, x, depth);
                w.WriteEndArray();
            }
            else if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            else if (t == typeof(float)) WriteReal(w, (float)v, ((float)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(double)) WriteReal(w, (double)v, ((double)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(char)) w.WriteNumberValue((char)v);
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            else WriteObject(w, v ?? Activator.CreateInstance(t, true), depth + 1);
        }
        static void WriteReal(Utf8JsonWriter w, double d, string text)
        {
            if (double.IsFinite(d)) w.WriteRawValue(text.IndexOfAny(new[] { '.', 'E' }) < 0 ? text + ".0" : text, true); else w.WriteRawValue(d > 0 ? "Infinity" : d < 0 ? "-Infinity" : "NaN", true);
        }

        static void ReadInto(JsonElement el, object target)
        {
            foreach (var f in Fields(target.GetType()))
                if (el.TryGetProperty(f.Name, out var v) && Read(v, f.FieldType, f.GetValue(target), out var r)) f.SetValue(target, r);
        }
        // Converts a JSON value to type t; false keeps the field as it was (null, or a value of the wrong kind).
        static bool Read(JsonElement v, Type t, object existing, out object r)
        {
            r = null;
            var k = v.ValueKind;
            var e = Element(t);
            if (e != null)
            {
                if (k != JsonValueKind.Array) return false;
                var l = new List<object>();
                foreach (var x in v.EnumerateArray()) l.Add(Read(x, e, null, out var xr) ? xr : e.IsValueType ? Activator.CreateInstance(e) : Nested(e) ? Activator.CreateInstance(e, true) : null);
                if (t.IsArray) { var a = Array.CreateInstance(e, l.Count); for (int i = 0; i < l.Count; i++) a.SetValue(l[i], i); r = a; }
                else { var list = (IList)Activator.CreateInstance(t); foreach (var x in l) list.Add(x); r = list; }
                return true;
            }
            if (t == typeof(string)) { if (k != JsonValueKind.String) return false; r = v.GetString(); return true; }
            if (t == typeof(bool))
            {
                if (k == JsonValueKind.True || k == JsonValueKind.False) { r = k == JsonValueKind.True; return true; }
                if (k == JsonValueKind.Number) { r = v.GetDouble() != 0; return true; }
                return false;
            }
            if (t.IsEnum)
            {
                if (k == JsonValueKind.Number && v.TryGetInt64(out long n)) { r = Enum.ToObject(t, n); return true; }
                if (k == JsonValueKind.String && Enum.TryParse(t, v.GetString(), true, out var en)) { r = en; return true; }
                return false;
            }
            if (t.IsPrimitive)
            {
                double d;
                if (k == JsonValueKind.Number) d = v.GetDouble();
                else if (k == JsonValueKind.String && double.TryParse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) { }
                else return false;
                try
                {
                    if (t == typeof(float)) r = (float)d;
                    else if (t == typeof(double)) r = d;
                    else if (k == JsonValueKind.Number && v.TryGetInt64(out long n)) r = Convert.ChangeType(n, t, CultureInfo.InvariantCulture);
                    else r = Convert.ChangeType(Math.Round(d), t, CultureInfo.InvariantCulture);
                }
                catch (OverflowException) { return false; }
                return true;
            }
            if (k != JsonValueKind.Object) return false;
            r = existing ?? Activator.CreateInstance(t, true);
            ReadInto(v, r);
            return true;
        }
    }
}
