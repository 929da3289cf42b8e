// Stand-in for Unity's UnityEngine data side: Application, PlayerPrefs, Resources and assets, JsonUtility, SystemInfo, QualitySettings, SceneManager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        // Read on each access so tests can point it elsewhere.
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "StoryGame");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        /// <summary>
        /// A fixed value here, whereas Unity returns the version set in the project's Player
        /// Settings.
        /// </summary>
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only prints the address to the console, whereas Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void Quit()
        {
            PlayerPrefs.SaveIfLoaded();
            // Only raises a flag after saving the preferences, whereas Unity ends the application
            // (and ignores the call in the editor).
            StandIn.quit = true;
        }
    }

    // Kept in a file "PlayerPrefs.txt" (key, type, value separated by tabs) in persistentDataPath.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> Prefs
        {
            get
            {
                var path = FilePath;
                if (prefs != null && loadedFrom == path) return prefs;
                prefs = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                    foreach (var line in File.ReadAllLines(path))
                    {
                        var p = line.Split('\t');
                        if (p.Length != 3) continue;
                        var v = Unescape(p[2]);
                        prefs[Unescape(p[0])] = p[1] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                            : p[1] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
                    }
                return prefs;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        internal static void Forget() { prefs = null; loadedFrom = null; }
        internal static void SaveIfLoaded() { if (prefs != null) Save(); }

        public static string GetString(string key) => Prefs.TryGetValue(key, out var v) && v is string s ? s : "";
        public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue) => Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetFloat(string key, float value) => Prefs[key] = value;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteAll() => Prefs.Clear();

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Prefs)
            {
                var (type, text) = kv.Value switch
                {
                    int i => ("i", i.ToString(CultureInfo.InvariantCulture)),
                    float f => ("f", f.ToString("R", CultureInfo.InvariantCulture)),
                    _ => ("s", (string)kv.Value)
                };
                sb.Append(Escape(kv.Key)).Append('\t').Append(type).Append('\t').Append(Escape(text)).Append('\n');
            }
            File.WriteAllText(loadedFrom, sb.ToString());
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Reads the size from the PNG header; other data is refused.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = BigEndian(data, 16);
            height = BigEndian(data, 20);
            return true;
        }
        static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; } // in pixels, as Unity reports it

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture?.name ?? "" };
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Keeps only the name: the length, channel, frequency and stream arguments are ignored and
        /// the clip has no sample data, unlike Unity's clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
    }

    // Loads from UNITY_RESOURCES_PATH (default: Resources beside the binaries); the file extension is ignored.
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        internal static void Forget() => cache.Clear();

        static string Root
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                return string.IsNullOrEmpty(p) ? Path.Combine(AppContext.BaseDirectory, "Resources") : p;
            }
        }

        public static T Load<T>(string path) where T : Object
        {
            var full = Path.Combine(Root, path);
            var dir = Path.GetDirectoryName(full);
            var baseName = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            var files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var f in files)
                if (string.Equals(Path.GetFileNameWithoutExtension(f), baseName, StringComparison.OrdinalIgnoreCase) && LoadFile<T>(f) is T t)
                    return t;
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            var r = new List<T>();
            if (!Directory.Exists(dir)) return r.ToArray();
            var files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var f in files)
                if (LoadFile<T>(f) is T t) r.Add(t);
            return r.ToArray();
        }

        /// <summary>
        /// Frees nothing and is done at once, whereas Unity's call unloads unreferenced assets
        /// asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };

        static Object LoadFile<T>(string file) where T : Object
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".meta") return null;
            var key = typeof(T).Name + "|" + file;
            if (cache.TryGetValue(key, out var hit)) return hit;
            var name = Path.GetFileNameWithoutExtension(file);
            Object o = null;
            if (typeof(T) == typeof(TextAsset))
                o = new TextAsset { name = name, bytes = File.ReadAllBytes(file) };
            else if ((typeof(T) == typeof(Sprite) || typeof(T) == typeof(Texture2D)) && ext == ".png")
            {
                var tex = new Texture2D(2, 2) { name = name };
                if (tex.LoadImage(File.ReadAllBytes(file)))
                    o = typeof(T) == typeof(Texture2D) ? tex : Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            else if (typeof(T) == typeof(AudioClip) && (ext == ".wav" || ext == ".ogg" || ext == ".mp3"))
                o = AudioClip.Create(name, 44100, 1, 44100, false);
            if (o != null) cache[key] = o;
            return o;
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json with IncludeFields also writes and reads public properties, which
        /// Unity's JsonUtility skips.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            try { return JsonSerializer.Deserialize<T>(json, options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
    }

    public static class SystemInfo
    {
        // Made once and kept in the data folder.
        public static string deviceUniqueIdentifier
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "device_id.txt");
                if (File.Exists(file)) { var id = File.ReadAllText(file).Trim(); if (id.Length > 0) return id; }
                // The value is a random GUID, whereas Unity derives it from the device.
                var made = Guid.NewGuid().ToString("N");
                File.WriteAllText(file, made);
                return made;
            }
        }
    }

    public static class QualitySettings
    {
        internal static int level = 3;
        /// <summary>
        /// The names and the starting level of 3 are fixed, whereas Unity takes both from the
        /// project's Quality settings.
        /// </summary>
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() => level;
        /// <summary>
        /// applyExpensiveChanges is ignored and nothing but the stored level changes.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = Math.Clamp(index, 0, names.Length - 1);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scene's registered build runs at the start of the next frame; the operation is done after it.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!StandIn.scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return null;
            }
            var op = new AsyncOperation();
            StandIn.pendingScenes.Add((sceneName, op));
            return op;
        }
    }
}
