/*
 * Keeps a static registry of asset bundles loaded from .res files and resolves resources by asking
 * each registered bundle in turn, falling back to the built-in Resources folder and logging an
 * error if nothing is found.
 */
using CustomCollections;
using System.IO;
using UnityEngine;

namespace FlatFramework {

    public class Bundles {

        static readonly OrderedDictionary<string, AssetBundle> bundles = new OrderedDictionary<string, AssetBundle>();

        public static void AddBundle(string name) {
            // The file is read from the parent directory of Application.dataPath, so
            // AddBundle("x") loads x.res from there; a failed load is only logged and the name
            // stays unregistered.
            var filename = Path.Combine(Directory.GetParent(Application.dataPath).ToString(), name + ".res");
            var bundle = AssetBundle.CreateFromFile(filename);
            if (bundle != null) bundles.Add(name, bundle);
            else Debug.Log("Unable to load bundle: " + filename);
        }

        public static bool Contains(string name) {
            return bundles.ContainsKey(name);
        }

        public static Object LoadResource(string url, System.Type type) {
            Object resource = null;
            foreach (var key in bundles.Keys) {
                var bundle = bundles[key];
                resource = bundle.Load(url, type);
                if (resource != null) return resource;
            }

            resource = Resources.Load(url, type);
            if (resource == null) {
                Debug.LogError(string.Format("Resouce {0} is not found", url));
            }
            return resource;
        }
    }
}
