// Part of the stand-in for the Unity engine: the base of every engine object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Engine objects get Unity's null rule, under which a destroyed object equals null. They also
    /// get Instantiate, deferred Destroy and scene searches. Instance ids come from one static
    /// counter, which CloneAsset also advances.
    /// </summary>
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

        // A destroyed object compares equal to null, as in Unity.
        private static bool IsNull(Object o) { return (object)o == null || o.isDestroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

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

        // Deferred to the end of the frame (PlayerLoop.Step).
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj);
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type, true);
            return found.Length > 0 ? found[0] : null;
        }

        public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }

        // Looks through the live scene objects on active GameObjects (not loaded resources).
        private static Object[] FindObjectsOfType(Type type, bool firstOnly)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in GameObject.sceneObjects)
            {
                if (go.isDestroyed || go.isAsset || !go.activeInHierarchy) continue;
                // A GameObject that matches the type keeps its components out of the result, so
                // typeof(Object) yields only GameObjects. Unity also returns their components.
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
