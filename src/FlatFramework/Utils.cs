/*
 * Static Unity helpers for four jobs: reparenting objects while keeping their local transform,
 * destroying objects and whole hierarchies, converting asset paths between three forms based on
 * the Resources folder, and percent-decoding stored text. The four reparent overloads all pass
 * their transforms to one private SetParent. UrlConvertCached wraps UrlConvert and memoizes
 * results in a shared static dictionary that only grows here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlatFramework {

    public static class Utils {

        const string ResourcesFolder = "Assets/Resources/";

        /// <summary>
        /// Keys combine both path types with the url, so converting one url in different directions
        /// gives separate entries.
        /// </summary>
        static readonly Dictionary<string, string> urlCache = new Dictionary<string, string>();

        // Parents child under parent (a Component or a GameObject), keeping the child's local position,
        // rotation and scale.
        public static void ControlledSetParentTransform(this Component child, Component parent) {
            SetParent(child.transform, parent == null ? null : parent.transform);
        }

        public static void ControlledSetParentTransform(this GameObject child, Component parent) {
            SetParent(child.transform, parent == null ? null : parent.transform);
        }

        public static void ControlledSetParentTransform(this Component child, GameObject parent) {
            SetParent(child.transform, parent == null ? null : parent.transform);
        }

        public static void ControlledSetParentTransform(this GameObject child, GameObject parent) {
            SetParent(child.transform, parent == null ? null : parent.transform);
        }

        static void SetParent(Transform transform, Transform parent) {
            // Already under this parent: returning leaves the local values untouched.
            if (transform.parent == parent) return;
            var position = transform.localPosition;
            var rotation = transform.localRotation;
            var scale = transform.localScale;
            // Setting Transform.parent keeps the world pose and rewrites the local values, so the
            // saved local values are written back below; the world pose may change instead.
            transform.parent = parent;
            transform.localPosition = position;
            transform.localRotation = rotation;
            transform.localScale = scale;
        }

        // Destroys obj, if there is one, at the end of the frame.
        public static void ControlledDestroy(this Object obj) {
            if (obj != null) Object.Destroy(obj);
        }

        public static void DestroyAllRecursive(GameObject gameObject) {
            if (gameObject == null) return;
            // Children go first, deepest levels before their parents.
            for (int i = gameObject.transform.childCount - 1; i >= 0; i--) {
                DestroyAllRecursive(gameObject.transform.GetChild(i).gameObject);
            }
            ControlledDestroy(gameObject);
        }

        // ResourcesRelative "Dir/Img.png", ResourcesRelativeWithoutExtension "Dir/Img",
        // ApplicationFolderRelative "Assets/Resources/Dir/Img.png".
        public static string UrlConvert(string url, UrlType from, UrlType to) {
            // Null, empty or same-type input comes back unchanged.
            if (string.IsNullOrEmpty(url) || from == to) return url;
            if (from == UrlType.ApplicationFolderRelative) {
                // "Assets/Resources/Dir/Img.png" becomes "Dir/Img.png"; a path outside the folder
                // keeps its form.
                if (url.StartsWith(ResourcesFolder)) url = url.Substring(ResourcesFolder.Length);
                if (to == UrlType.ResourcesRelative) return url;
            }
            // From the extensionless form, "Dir/Img" becomes "Assets/Resources/Dir/Img", with no
            // extension.
            if (to == UrlType.ApplicationFolderRelative) return ResourcesFolder + url;
            if (to == UrlType.ResourcesRelativeWithoutExtension) {
                int dot = url.LastIndexOf('.');
                // The dot must follow the last separator, so "My.Dir/Img" keeps its folder name
                // and "Dir/Img.png" becomes "Dir/Img"; without a dot (index -1) the url is
                // returned as is.
                if (dot > url.LastIndexOf('/') && dot > url.LastIndexOf('\\')) return url.Substring(0, dot);
            }
            return url; // the extension that ResourcesRelativeWithoutExtension dropped is not known
        }

        public static string UrlConvertCached(string url, UrlType from, UrlType to) {
            if (string.IsNullOrEmpty(url)) return url;
            var key = string.Format("{0}>{1}:{2}", (int)from, (int)to, url);
            string result;
            if (!urlCache.TryGetValue(key, out result)) {
                result = UrlConvert(url, from, to);
                urlCache[key] = result;
            }
            return result;
        }

        // Texts in .ani ("Data") and .wgt files are stored percent-encoded (UTF-8, "%0D" for a line
        // break); text without '%' reads as itself.
        public static string DecodeText(string text) {
            if (string.IsNullOrEmpty(text)) return text;
            // "a%0Db" becomes "a", carriage return, "b"; '+' stays a plus sign rather than a
            // space.
            return System.Uri.UnescapeDataString(text);
        }
    }
}
