// Part of the stand-in for the Unity engine: Component, Behaviour and MonoBehaviour.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;

        public GameObject gameObject { get { return gameObjectRef; } }
        public Transform transform { get { return gameObjectRef?.transform; } }

        public override string name
        {
            get { return gameObjectRef != null ? gameObjectRef.name : base.name; }
            set { if (gameObjectRef != null) gameObjectRef.name = value; else base.name = value; }
        }

        // Unity 3.5/4 shortcuts.
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }

        public Component GetComponent(Type type) { return gameObjectRef.GetComponent(type); }
        public T GetComponent<T>() { return gameObjectRef.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObjectRef.GetComponents<T>(); }

        // Engine components: what happens when their GameObject becomes active or inactive.
        internal virtual void OnActivated() { }
        internal virtual void OnDeactivated() { }

        // Instantiate: copy this component's data from the original (references remapped by the cloner).
        internal virtual void CopyFrom(Component original, Cloner cloner) { }

        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            if (this is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            Lifecycle.Destroying(this);
            gameObjectRef?.components.Remove(this);
            isDestroyed = true;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;

        // Engine components' own work each frame (animation, audio), after Update.
        internal virtual void EngineUpdate(float deltaTime) { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        internal override void CopyFrom(Component original, Cloner cloner) { cloner.CopySerializedFields(original, this); }
    }
}
