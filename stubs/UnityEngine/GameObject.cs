// Part of the stand-in for the Unity engine: the GameObject, a named holder of components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every GameObject made and not yet destroyed, in creation order (loaded resources leave it).
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        private readonly Transform transformComponent;
        private bool activeSelfFlag = true;
        internal bool isAsset;      // part of a loaded resource (prefab): never gets messages

        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transformComponent = new Transform();
            Attach(transformComponent);
            sceneObjects.Add(this);
        }

        public Transform transform { get { return transformComponent; } }

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformComponent; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfFlag) return false;
                return true;
            }
        }

        // Unity 3.5's property: the object's own flag.
        public bool active
        {
            get { return activeSelfFlag; }
            set
            {
                if (value == activeSelfFlag) return;
                bool wasActive = activeInHierarchy;
                activeSelfFlag = value;
                Lifecycle.ActiveChanged(this, wasActive);
            }
        }

        public void SetActiveRecursively(bool state)
        {
            foreach (Transform child in transformComponent.children.ToArray())
                child.gameObject.SetActiveRecursively(state);
            active = state;
        }

        internal void SetActiveFlagSilently(bool value) { activeSelfFlag = value; }

        internal void Attach(Component component)
        {
            component.gameObjectRef = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract
                || componentType == typeof(Transform))
            {
                Debug.LogError("AddComponent: cannot add a component of type " + componentType);
                return null;
            }
            // Only the first type named by each RequireComponent is added here. Unity also adds
            // the second and third types the attribute can name.
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
            Component component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            Lifecycle.Added(component);
            return component;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        // Missing components give a real C# null.
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component[] GetComponents(Type type)
        {
            List<Component> found = new List<Component>();
            foreach (Component c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) found.Add(c);
            return found.ToArray();
        }

        public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeSelfFlag) return;
            found.AddRange(GetComponents(type));
            foreach (Transform child in transformComponent.children)
                child.gameObject.CollectInChildren(type, includeInactive, found);
        }

        private static T[] Cast<T>(Component[] components)
        {
            T[] result = new T[components.Length];
            for (int i = 0; i < components.Length; i++) result[i] = (T)(object)components[i];
            return result;
        }

        // Calls OnDestroy on its components, destroys its children, then it equals null.
        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            foreach (Component c in components.ToArray()) Lifecycle.Destroying(c);
            foreach (Transform child in transformComponent.children.ToArray()) child.gameObject.DestroyNow();
            transformComponent.SetParentRaw(null);
            foreach (Component c in components) c.isDestroyed = true;
            isDestroyed = true;
        }

        // Resources keep an imported hierarchy as a prefab: out of the scene, no messages.
        internal void MarkAsAsset()
        {
            isAsset = true;
            foreach (Transform child in transformComponent.children) child.gameObject.MarkAsAsset();
            sceneObjects.Remove(this);
        }
    }
}
