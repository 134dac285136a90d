// Part of the stand-in for the Unity engine: Resources, TextAsset and AssetBundle.
// Resources load from <dataPath>/Resources; asset bundles are never loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(byte[] data) { this.data = data; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public override string ToString() { return text; }
    }

    // Bundle files are not read: CreateFromFile gives null, so the game sees no bundle.
    public sealed class AssetBundle : Object
    {
        private AssetBundle() { }

        public static AssetBundle CreateFromFile(string path)
        {
            if (File.Exists(path)) Debug.LogWarning("AssetBundle.CreateFromFile: bundles are not supported here: " + path);
            return null;
        }

        /// <summary>
        /// This always returns null, whatever the name and type. Unity's AssetBundle.Load returns
        /// the named asset from the bundle.
        /// </summary>
        public Object Load(string name, Type type) { return null; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static readonly Dictionary<(string, string, Type), string> resolved = new Dictionary<(string, string, Type), string>();
        private static readonly HashSet<string> importing = new HashSet<string>();

        // Finds `path` as a file, or `path.*`; a missing resource gives null.
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!resolved.TryGetValue((Application.dataPath, path, systemTypeInstance), out string file))
            {
                file = FindFile(path, systemTypeInstance);
                if (file == null) return null;
                resolved[(Application.dataPath, path, systemTypeInstance)] = file;
            }
            Object asset = LoadFile(file);
            if (asset == null) return null;
            if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            return null;
        }

        private static string FindFile(string path, Type type)
        {
            string root = Path.Combine(Application.dataPath, "Resources");
            string full = FindCaseInsensitive(root, path.Replace('\\', '/'));
            if (full != null && File.Exists(full)) return full;
            string dir = FindCaseInsensitive(root, Path.GetDirectoryName(path.Replace('\\', '/')) ?? "");
            if (dir == null || !Directory.Exists(dir)) return null;
            string name = Path.GetFileName(path);
            string best = null;
            foreach (string f in Directory.GetFiles(dir))
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) continue;
                if (best == null || (Fits(f, type) && !Fits(best, type))) best = f;
            }
            return best;
        }

        // The file's kind matches the asked-for type (used to choose among name.*).
        private static bool Fits(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (typeof(AudioClip).IsAssignableFrom(type)) return ext == ".ogg";
            if (typeof(MovieTexture).IsAssignableFrom(type)) return ext == ".ogv";
            if (typeof(Texture).IsAssignableFrom(type)) return ext == ".png" || ext == ".jpg" || ext == ".jpeg";
            if (typeof(TextAsset).IsAssignableFrom(type)) return ext != ".png" && ext != ".jpg" && ext != ".ogg" && ext != ".ogv";
            return true;
        }

        // Unity's original platform was case-insensitive: match each part of the path so.
        private static string FindCaseInsensitive(string root, string relative)
        {
            string current = root;
            foreach (string part in relative.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(current, part);
                if (!File.Exists(next) && !Directory.Exists(next))
                {
                    if (!Directory.Exists(current)) return null;
                    next = null;
                    foreach (string entry in Directory.GetFileSystemEntries(current))
                        if (string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase)) { next = entry; break; }
                    if (next == null) return null;
                }
                current = next;
            }
            return current;
        }

        private static Object LoadFile(string file)
        {
            if (cache.TryGetValue(file, out Object cached)) return cached;
            Object asset;
            string ext = Path.GetExtension(file).TrimStart('.').ToLowerInvariant();
            switch (ext)
            {
                case "png": case "jpg": case "jpeg": asset = Texture2D.FromFile(file); break;
                case "ogg": asset = AudioClip.FromFile(file); break;
                case "ogv": asset = MovieTexture.FromFile(file); break;
                default:
                    Type importer = Importers.Find(ext);
                    // In a Unity player, Resources holds only assets that the editor already
                    // imported. Here, a file whose extension has a registered importer is imported
                    // when it is loaded. Any other extension becomes a TextAsset of the file's raw
                    // bytes, where Unity makes TextAssets only from text and bytes files.
                    asset = importer != null ? Import(importer, file) : new TextAsset(File.ReadAllBytes(file));
                    break;
            }
            if (asset != null) asset.name = Path.GetFileNameWithoutExtension(file);
            cache[file] = asset;
            return asset;
        }

        // Runs the project's importer once; the GameObject it makes is kept as a prefab.
        private static Object Import(Type importerType, string file)
        {
            if (!importing.Add(file))
            {
                Debug.LogError("Resources: " + file + " is asked for while it is being imported");
                return null;
            }
            try
            {
                Object main = Importers.Run(importerType, file);
                GameObject go = main as GameObject ?? (main as Component)?.gameObject;
                if (go != null) go.MarkAsAsset();
                return main;
            }
            catch (Exception e)
            {
                Debug.LogError("Resources: importing " + file + " failed: " + ((e as TargetInvocationException)?.InnerException ?? e));
                if (PlayerLoop.RethrowExceptions) throw;
                return null;
            }
            finally
            {
                importing.Remove(file);
            }
        }
    }

    // Finds the project's importers by reflection, so that the engine needs no reference to them:
    // non-abstract classes derived from UnityEditor.AssetImporters.ScriptedImporter that carry a
    // ScriptedImporterAttribute (its fileExtensions), in the loaded assemblies and Assembly-CSharp-Editor.
    internal static class Importers
    {
        private const string BaseTypeName = "UnityEditor.AssetImporters.ScriptedImporter";
        private static readonly Dictionary<string, Type> byExtension = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static int scannedAssemblies = -1;

        public static Type Find(string extension)
        {
            if (scannedAssemblies < 0)
            {
                try { Assembly.Load("Assembly-CSharp-Editor"); }
                catch (Exception) { }
            }
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length != scannedAssemblies)
            {
                scannedAssemblies = assemblies.Length;
                foreach (Assembly assembly in assemblies) Scan(assembly);
            }
            return byExtension.TryGetValue(extension, out Type type) ? type : null;
        }

        private static void Scan(Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; }
            catch (Exception) { return; }
            foreach (Type type in types)
            {
                if (type == null || type.IsAbstract || !type.IsClass || ImporterBase(type) == null) continue;
                foreach (object attribute in type.GetCustomAttributes(false))
                {
                    if (attribute.GetType().Name != "ScriptedImporterAttribute") continue;
                    string[] extensions = attribute.GetType().GetProperty("fileExtensions")?.GetValue(attribute) as string[];
                    foreach (string ext in extensions ?? new string[0]) byExtension[ext.TrimStart('.')] = type;
                }
            }
        }

        private static Type ImporterBase(Type type)
        {
            for (Type t = type.BaseType; t != null; t = t.BaseType)
                if (t.FullName == BaseTypeName) return t;
            return null;
        }

        // The context (UnityEditor.AssetImporters.AssetImportContext) is made through its internal
        // constructor (string assetPath); the result is its internal mainObject.
        public static Object Run(Type importerType, string file)
        {
            Type contextType = ImporterBase(importerType).Assembly.GetType("UnityEditor.AssetImporters.AssetImportContext", true);
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            object context = Activator.CreateInstance(contextType, all, null, new object[] { file }, null);
            object importer = Activator.CreateInstance(importerType, true);
            importerType.GetMethod("OnImportAsset", all).Invoke(importer, new[] { context });
            return contextType.GetProperty("mainObject", all).GetValue(context) as Object;
        }
    }
}
