// Stand-in for the Unity engine: assets (Resources, textures, sprites), renderers, the animator,
// PlayerPrefs and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.PlayerLoop;

namespace UnityEngine
{
    /// <summary>Assets are JSON files under Resources/ beside the program; a field naming another asset holds its path.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new();
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new AssetReference() } });

        public static T[] LoadAll<T>(string path) where T : Object =>
            Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", path), "*.json")
                .OrderBy(file => file, StringComparer.Ordinal)
                .Select(file => (T)Load(path + "/" + Path.GetFileNameWithoutExtension(file), typeof(T)))
                .ToArray();

        // One path, one instance.
        static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue(path, out var asset)) return asset;
            if (type == typeof(Sprite))
            {
                // Missing art: a blank placeholder sprite.
                asset = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
                asset.name = path;
                return loaded[path] = asset;
            }
            asset = (Object)Activator.CreateInstance(type);
            asset.name = Path.GetFileName(path);
            loaded[path] = asset;
            using var reader = new JsonTextReader(File.OpenText(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json")));
            serializer.Populate(reader, asset);
            return asset;
        }

        sealed class AssetReference : JsonConverter
        {
            public override bool CanWrite => false;
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                reader.Value is string path ? Load(path, objectType) : null;
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also fills public properties and dictionaries, which Unity's JsonUtility
        /// leaves out.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    /// <summary>Kept in PlayerPrefs.json under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs;
        static string file;

        static Dictionary<string, string> Prefs
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (path == file) return prefs;
                file = path;
                return prefs = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new();
            }
        }

        public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var value) ? value : defaultValue;
        public static void SetString(string key, string value) => Prefs[key] = value;

        /// <summary>
        /// Values reach disk only through Save in this stub, while Unity also writes PlayerPrefs
        /// when the application quits.
        /// </summary>
        public static void Save()
        {
            var values = Prefs;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(file, JsonConvert.SerializeObject(values));
        }
    }

    public enum FilterMode
    {
        Point
    }

    public class Texture2D : Object
    {
        Color[] pixels;

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // Row by row from the bottom, as in Unity.
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public Color[] GetPixels() => (Color[])pixels.Clone();

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new()
        {
            texture = texture,
            pivot = new Vector2(rect.width * pivot.x, rect.height * pivot.y),
            pixelsPerUnit = pixelsPerUnit,
            bounds = new Bounds { size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit) },
        };
    }

    // Renderers draw nothing here; they keep what the scripts set.
    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = new(1, 1, 1);
        public bool flipX;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true once played, whereas in Unity it turns false when a non-looping
        /// system finishes.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public class Camera : Component
    {
    }

    public class Animator : Component
    {
        // What the clips' animation events would call: a trigger's clip sends its function to the GameObject.
        [SerializeField] List<(int trigger, string function)> events = new();

        /// <summary>
        /// string.GetHashCode is seeded per process in .NET, so these ids change between runs,
        /// unlike Unity's stable hash.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        public void AddEvent(string trigger, string function) => events.Add((StringToHash(trigger), function));

        // Parameters only change how the clips play, and nothing is drawn here.
        public void SetFloat(int id, float value)
        {
        }

        public void SetTrigger(int id)
        {
            foreach (var (trigger, function) in events.Where(e => e.trigger == id))
                Engine.QueueAnimationEvent(gameObject, function);
        }
    }

    public static class RectTransformUtility
    {
        // No canvas scaling: the local point is the screen point less the rectangle's position.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }
}
