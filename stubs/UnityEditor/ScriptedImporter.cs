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
        private UnityEngine.Object main;
        private readonly List<UnityEngine.Object> objects = new List<UnityEngine.Object>();

        // Made by the engine stand-in (by reflection) with the file's path.
        internal AssetImportContext(string assetPath) { this.assetPath = assetPath; }

        public string assetPath { get; private set; }

        public void AddObjectToAsset(string identifier, UnityEngine.Object obj) { objects.Add(obj); }

        // The object must have been added first; else the import gives no asset.
        public void SetMainObject(UnityEngine.Object obj)
        {
            if (!objects.Contains(obj)) UnityEngine.Debug.LogError("SetMainObject: " + obj + " was not added with AddObjectToAsset");
            else main = obj;
        }

        // Read by the engine stand-in.
        internal UnityEngine.Object mainObject { get { return main; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptedImporterAttribute : Attribute
    {
        public ScriptedImporterAttribute(int version, string ext) : this(version, new[] { ext }) { }

        public ScriptedImporterAttribute(int version, string[] exts)
        {
            fileExtensions = exts;
        }

        public string[] fileExtensions { get; private set; }
    }
}
