// Part of the stand-in for the Unity engine: the stand-in's entry point for the host (not a Unity API).
// The host calls Step once a frame and Quit when the player closes the game; ClearScene drops the scene's objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        // When true, an exception thrown by a script message propagates out of Step (for tests);
        // otherwise it is logged and the frame goes on, as in Unity.
        public static bool RethrowExceptions;

        // True once a quit went through (Application.Quit not cancelled, or Quit()).
        public static bool HasQuit { get; private set; }

        private static readonly List<Object> pendingDestroys = new List<Object>();
        private static float fixedTimeAccumulator;

        internal static void ScheduleDestroy(Object obj) { pendingDestroys.Add(obj); }

        // One frame: Start, FixedUpdate, Update, animation and audio, LateUpdate, then the deferred
        // work of the frame (input edges, destroys, quit, level load).
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            RunStarts();

            float frameDelta = Time.deltaTime;
            fixedTimeAccumulator += frameDelta;
            while (Time.fixedDeltaTime > 0f && fixedTimeAccumulator >= Time.fixedDeltaTime)
            {
                fixedTimeAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate", true);
            }
            Time.deltaTime = frameDelta;

            Broadcast("Update", true);
            foreach (Behaviour engine in ActiveComponents<Behaviour>())
                if (!(engine is MonoBehaviour) && engine.enabled) engine.EngineUpdate(frameDelta);
            MovieTexture.AdvanceAll(frameDelta);
            Broadcast("LateUpdate", true);

            Input.EndFrame();
            RunPendingDestroys();
            if (Application.quitRequested) Quit();
            if (Application.pendingLevel != null)
            {
                string level = Application.pendingLevel;
                Application.pendingLevel = null;
                ClearScene();
                if (Application.SceneLoader != null) Application.SceneLoader(level);
                else Debug.LogError("Application.LoadLevel: no scene loader for \"" + level + "\"");
            }
            GameObject.sceneObjects.RemoveAll(go => go.isDestroyed || go.isAsset);
        }

        // Sends OnApplicationQuit; returns false when a script cancelled the quit and did not ask again.
        public static bool Quit()
        {
            for (int attempt = 0; attempt < 10; attempt++)
            {
                Application.quitRequested = false;
                Application.quitCancelled = false;
                Broadcast("OnApplicationQuit", false);
                if (!Application.quitCancelled) break;
                if (!Application.quitRequested) return false;
            }
            HasQuit = true;
            return true;
        }

        // Destroys every scene object (loaded resources stay).
        public static void ClearScene()
        {
            foreach (GameObject go in GameObject.sceneObjects.ToArray())
                if (!go.isDestroyed && !go.isAsset && go.transform.parent == null) go.DestroyNow();
            pendingDestroys.RemoveAll(o => o.isDestroyed);
            GameObject.sceneObjects.RemoveAll(go => go.isDestroyed || go.isAsset);
        }

        // Start runs before a script's first Update; scripts made by a Start get theirs in the same frame.
        private static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (Component c in ActiveComponents<Component>())
                {
                    if (c.isDestroyed || !c.gameObject.activeInHierarchy) continue;
                    if (c is MonoBehaviour b)
                    {
                        if (!b.awoken || b.started || !b.enabled) continue;
                        b.started = true;
                        any = true;
                        Lifecycle.Send(b, "Start");
                    }
                    else if (c is Animation animation) animation.FirstFrame();
                }
                if (!any) break;
            }
        }

        private static void Broadcast(string message, bool startedOnly)
        {
            foreach (MonoBehaviour b in ActiveComponents<MonoBehaviour>())
            {
                if (b.isDestroyed || !b.awoken || (startedOnly && (!b.started || !b.enabled))) continue;
                if (!b.gameObject.activeInHierarchy) continue;
                Lifecycle.Send(b, message);
            }
        }

        // A snapshot of the components on active scene GameObjects.
        private static List<T> ActiveComponents<T>() where T : Component
        {
            List<T> list = new List<T>();
            foreach (GameObject go in GameObject.sceneObjects.ToArray())
            {
                if (go.isDestroyed || go.isAsset || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c is T t) list.Add(t);
            }
            return list;
        }

        private static void RunPendingDestroys()
        {
            for (int round = 0; round < 100 && pendingDestroys.Count > 0; round++)
            {
                Object[] due = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object o in due)
                    if (!o.isDestroyed) o.DestroyNow();
            }
        }
    }
}
