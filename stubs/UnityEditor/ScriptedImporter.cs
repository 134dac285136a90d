// Part of the stand-in for the Unity editor: the base of the project's asset importers.
// The engine stand-in's Resources finds the importers by reflection and runs them on first load.
using System;
using System.Collections.Generic;

namespace UnityEditor.AssetImporters
{
    public abstract class ScriptedImporter
    {
        public abstract void OnImportAsset(AssetImportContext ctx);
    }

    public class AssetImportContext
    {
        private readonly List<UnityEngine.Object> objects = new List<UnityEngine.Object>();
        private UnityEngine.Object main;

        // Made by the engine stand-in (by reflection) with the file's path.
        internal AssetImportContext(string assetPath) { this.assetPath = assetPath; }

        public string assetPath { get; private set; }

        public void AddObjectToAsset(string identifier, UnityEngine.Object obj) { objects.Add(obj); }

        public void AddObjectToAsset(string identifier, UnityEngine.Object obj, UnityEngine.Texture2D thumbnail) { objects.Add(obj); }

        public void SetMainObject(UnityEngine.Object obj)
        {
            main = obj;
            if (!objects.Contains(obj)) objects.Add(obj);
        }

        // Read by the engine stand-in: the main object, or else the first one added.
        internal UnityEngine.Object mainObject { get { return main ?? (objects.Count > 0 ? objects[0] : null); } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptedImporterAttribute : Attribute
    {
        public ScriptedImporterAttribute(int version, string ext) : this(version, new[] { ext }) { }

        public ScriptedImporterAttribute(int version, string[] exts)
        {
            this.version = version;
            fileExtensions = exts;
        }

        public int version { get; private set; }
        public string[] fileExtensions { get; private set; }
    }
}
