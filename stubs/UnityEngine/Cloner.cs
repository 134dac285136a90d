// Part of the stand-in for the Unity engine: Instantiate's deep copy of a GameObject hierarchy.
// It copies what Unity serializes: public fields and [SerializeField] non-public ones (base classes
// included) of serializable types; references to objects of the copied hierarchy point to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal sealed class Cloner
    {
        private const int MaxDepth = 7; // Unity's limit on nested serializable classes
        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
        private readonly Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);

        public static GameObject Clone(GameObject original)
        {
            Cloner cloner = new Cloner();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = cloner.CreateShell(original, null, pairs);
            root.name = original.name + "(Clone)";
            // Each copy takes its data only through its own CopyFrom. An engine component that
            // keeps Component's empty CopyFrom comes out of the clone with default values, whereas
            // Unity's Instantiate copies the data of built-in components too.
            foreach (KeyValuePair<Component, Component> pair in pairs) pair.Value.CopyFrom(pair.Key, cloner);
            if (original.transform.parent != null)
            {
                root.transform.position = original.transform.position;
                root.transform.rotation = original.transform.rotation;
            }
            if (root.activeInHierarchy) Lifecycle.Activated(root);
            return root;
        }

        // The GameObjects and empty components, mapped from the originals.
        private GameObject CreateShell(GameObject original, Transform parent, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(original.name);
            go.layer = original.layer;
            go.hideFlags = original.hideFlags;
            go.SetActiveFlagSilently(original.activeSelf);
            go.transform.SetParentRaw(parent);
            map[original] = go;
            foreach (Component c in original.components)
            {
                if (c.isDestroyed) continue;
                Component copy = c is Transform ? go.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) go.Attach(copy);
                copy.hideFlags = c.hideFlags;
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in original.transform.children) CreateShell(child.gameObject, go.transform, pairs);
            return go;
        }

        // An object of the copied hierarchy maps to its copy; any other keeps pointing to the original.
        public T Remap<T>(T obj) where T : Object
        {
            return (object)obj != null && map.TryGetValue(obj, out Object copy) ? (T)copy : obj;
        }

        public void CopySerializedFields(object from, object to) { CopyFields(from, to, 0); }

        private void CopyFields(object from, object to, int depth)
        {
            foreach (FieldInfo field in SerializedFields(from.GetType()))
                field.SetValue(to, CopyValue(field.GetValue(from), depth));
        }

        private object CopyValue(object value, int depth)
        {
            if (value == null) return null;
            if (value is Object obj) return Remap(obj);
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is AnimationCurve curve) return new AnimationCurve(curve.keys);
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly) return value;
            if (type.IsArray)
            {
                Array source = (Array)value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++) array.SetValue(CopyValue(source.GetValue(i), depth), i);
                return array;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(item, depth));
                return copy;
            }
            if (depth >= MaxDepth) return type.IsValueType ? value : null;
            object result = CreateInstance(type);
            CopyFields(value, result, depth + 1);
            return result;
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // The fields Unity would serialize, from the type down to (not into) the engine's own classes.
        private static List<FieldInfo> SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out List<FieldInfo> fields)) return fields;
            fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (IsSerializable(f.FieldType, true)) fields.Add(f);
                }
            }
            fieldCache[type] = fields;
            return fields;
        }

        private static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.Assembly == typeof(Object).Assembly) return t.IsValueType || t == typeof(AnimationCurve);
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false); // [Serializable] classes and structs of the game
        }
    }
}
