// Part of the stand-in for the Unity engine: the base of every engine object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSave = 4,
        NotEditable = 8,
        HideAndDontSave = 13,
    }

    public class Object
    {
        private static int lastInstanceId;
        private int instanceId = ++lastInstanceId;
        private string objectName = "";
        internal bool isDestroyed;

        public HideFlags hideFlags { get; set; }

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public int GetInstanceID() { return instanceId; }

        // A destroyed object compares equal to null, as in Unity.
        private static bool IsNull(Object o) { return (object)o == null || o.isDestroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            if (other == null) return isDestroyed;
            Object o = other as Object;
            return (object)o != null && this == o;
        }

        public override int GetHashCode() { return instanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // Copy made by Instantiate for objects other than GameObjects and Components.
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = ++lastInstanceId;
            return copy;
        }

        // Destruction proper; GameObject and Component add their own work.
        internal virtual void DestroyNow() { isDestroyed = true; }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go == null && component == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject clone = Cloner.Clone(go ?? component.gameObject);
            if (go != null) return clone;
            return clone.GetComponents<Component>()[Array.IndexOf(component.gameObject.GetComponents<Component>(), component)];
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object clone = Instantiate(original);
            Transform t = clone is GameObject g ? g.transform : clone is Component c ? c.transform : null;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return clone;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        // Deferred to the end of the frame (PlayerLoop.Step).
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj);
        }

        public static void Destroy(Object obj, float delay)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj, Time.time + delay);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type, true);
            return found.Length > 0 ? found[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] found = FindObjectsOfType(typeof(T));
            T[] result = new T[found.Length];
            for (int i = 0; i < found.Length; i++) result[i] = (T)found[i];
            return result;
        }

        // Looks through the live scene objects on active GameObjects (not loaded resources).
        private static Object[] FindObjectsOfType(Type type, bool firstOnly)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in GameObject.sceneObjects)
            {
                if (go.isDestroyed || go.isAsset || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                else
                    foreach (Component c in go.components)
                        if (!c.isDestroyed && type.IsInstanceOfType(c)) result.Add(c);
                if (firstOnly && result.Count > 0) break;
            }
            return result.ToArray();
        }
    }
}
