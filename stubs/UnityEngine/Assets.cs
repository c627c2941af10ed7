// Stand-in for Unity's assets and their loading: ScriptableObject, TextAsset, the art types
// (blank placeholders: no rendering) and Resources, which reads the Resources folder copied
// beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Call(so, "Awake");
            Engine.Call(so, "OnEnable");
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] data) { this.data = data; }

        public string text { get { return Encoding.UTF8.GetString(data); } }
        public override string ToString() { return text; }
    }

    public class Sprite : Object { }
    public class Font : Object { }
    public class AudioClip : Object { }
    public class AnimationClip : Object { }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Texture2D() { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, Default = 7 }

    public class RenderTexture : Texture
    {
        RenderTexture() { }

        /// <summary>
        /// Depth and format are ignored and no image memory is kept; Unity's render texture is
        /// created with them.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Both do nothing; Unity's Release frees the texture's GPU memory.
        /// </summary>
        public void Release() { }
        public void DiscardContents() { }
    }

    public class Material : Object
    {
        Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Material source)
        {
            name = source.name;
            values = new Dictionary<string, object>(source.values);
        }

        internal Material() { }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return values.TryGetValue("_MainTex", out var v) ? v as Texture : null; } set { values["_MainTex"] = value; } }

        public void SetFloat(string name, float value) { values[name] = value; }
        public float GetFloat(string name) { return values.TryGetValue(name, out var v) && v is float f ? f : 0f; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public Color GetColor(string name) { return values.TryGetValue(name, out var v) && v is Color c ? c : Color.white; }

        internal override Object CloneObject()
        {
            var m = (Material)base.CloneObject();
            m.values = new Dictionary<string, object>(values);
            return m;
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> classes = new Dictionary<string, Type>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        /// <summary>A file under Resources gives a TextAsset, "path.json" a ScriptableObject through
        /// JsonUtility; a prefab ".../Name" an object holding the component of class Name (else an
        /// empty one), filled as a scene would; other art a blank placeholder.</summary>
        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            if (cache.TryGetValue(key, out var cached) && cached != null) return cached;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            Object asset = null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = Prefab(path, name, type);
                asset = type == typeof(GameObject) ? (Object)go : go.GetComponent(type);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var file = Path.Combine(Folder(), path + ".json");
                if (File.Exists(file) && !type.IsAbstract)
                {
                    var so = (ScriptableObject)Activator.CreateInstance(type, true);
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                    Engine.Call(so, "Awake");
                    Engine.Call(so, "OnEnable");
                    asset = so;
                }
            }
            else if (type == typeof(TextAsset) || type == typeof(Object))
            {
                var dir = Path.GetDirectoryName(Path.Combine(Folder(), path));
                var file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name) : null;
                // Any file of that name, with or without its extension, becomes a TextAsset of its
                // raw bytes; Unity makes TextAssets only from text and .bytes files.
                if (file != null) asset = new TextAsset(File.ReadAllBytes(file));
            }
            else if (!type.IsAbstract)
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            if (asset == null) return null;
            asset.name = name;
            return cache[key] = asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var one = Load<T>(path);
            // Gives at most the single asset at path; Unity's LoadAll returns every asset in the
            // folder or file at path.
            return one == null ? new T[0] : new[] { one };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Only forgets the cache entry, so the next Load builds a new object; Unity frees the
            // asset's memory.
            foreach (var kv in cache.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).ToList()) cache.Remove(kv.Key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Frees nothing and returns an operation that is already done; Unity's call unloads
            // every asset nothing references.
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }

        static string Folder() { return Path.Combine(AppContext.BaseDirectory, "Resources"); }

        static GameObject Prefab(string path, string name, Type wanted)
        {
            if (!classes.TryGetValue(name, out var type))
            {
                type = AssemblyLoadContext.GetLoadContext(typeof(Resources).Assembly).Assemblies.SelectMany(Types)
                    .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
                classes[name] = type;
            }
            if (wanted != typeof(GameObject) && (type == null || !wanted.IsAssignableFrom(type))) type = wanted;
            Engine.makingAsset = true;
            try
            {
                var go = new GameObject(name);
                if (type != null && type != typeof(Transform)) Serialization.Fill(go.AddComponent(type), go, 0);
                return go;
            }
            finally { Engine.makingAsset = false; }
        }

        static IEnumerable<Type> Types(System.Reflection.Assembly a)
        {
            try { return a.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
