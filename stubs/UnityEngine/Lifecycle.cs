// Part of the stand-in for the Unity engine: the messages sent to scripts (Awake, Start, Update, …).
// They are found by reflection: only methods count (never a field of the same name), private ones
// included, and the most-derived declaration wins.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        private static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                found = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            methodCache[(type, name)] = found;
            return found;
        }

        public static void Send(MonoBehaviour target, string message)
        {
            MethodInfo method = FindMethod(target.GetType(), message);
            if (method != null) Invoke(method, target);
        }

        // As Unity does, an exception in a script is logged and the frame goes on
        // (unless the host asks for it with PlayerLoop.RethrowExceptions).
        private static void Invoke(MethodInfo method, object target)
        {
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                if (PlayerLoop.RethrowExceptions) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                Debug.LogException(e.InnerException);
            }
        }

        public static void Awake(MonoBehaviour behaviour)
        {
            if (behaviour.awoken) return;
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }

        // AddComponent: Awake at once.
        public static void Added(Component component)
        {
            if (component.gameObject.activeInHierarchy) component.OnActivated();
            if (component is MonoBehaviour behaviour) Awake(behaviour);
        }

        // Called after a GameObject's own flag or parent changed.
        public static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (isActive && !wasActive) Activated(go);
            else if (!isActive && wasActive) Deactivated(go);
        }

        // Engine components first (an Animation starts playing), then Awake of scripts not yet awoken.
        public static void Activated(GameObject go)
        {
            if (go.isAsset) return;
            List<Component> list = new List<Component>();
            CollectActive(go, list);
            foreach (Component c in list)
                if (!(c is MonoBehaviour) && !c.isDestroyed) c.OnActivated();
            foreach (Component c in list)
                if (c is MonoBehaviour b && !b.isDestroyed) Awake(b);
        }

        private static void Deactivated(GameObject go)
        {
            List<Component> list = new List<Component>();
            CollectAll(go, list);
            foreach (Component c in list) c.OnDeactivated();
        }

        private static void CollectActive(GameObject go, List<Component> list)
        {
            if (!go.activeSelf) return;
            list.AddRange(go.components);
            foreach (Transform child in go.transform.children) CollectActive(child.gameObject, list);
        }

        private static void CollectAll(GameObject go, List<Component> list)
        {
            list.AddRange(go.components);
            foreach (Transform child in go.transform.children) CollectAll(child.gameObject, list);
        }

        // OnDestroy goes only to scripts that were awoken.
        public static void Destroying(Component component)
        {
            if (component is MonoBehaviour b && b.awoken && !b.isDestroyed) Send(b, "OnDestroy");
        }
    }
}
