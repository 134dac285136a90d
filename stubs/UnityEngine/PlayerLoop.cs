// Part of the stand-in for the Unity engine: the stand-in's entry point for the host (not a Unity API).
// The host calls Step once a frame, Quit when the player closes the game, SetFocus on focus changes,
// and ClearScene to drop the scene's objects.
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

        private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static float fixedTimeAccumulator;

        internal static void ScheduleDestroy(Object obj, float atTime = float.NegativeInfinity)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, atTime));
        }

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
                Application.loadedLevelName = level;
                Time.levelLoadTime = Time.time;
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

        public static void SetFocus(bool focused)
        {
            foreach (MonoBehaviour b in ActiveComponents<MonoBehaviour>())
                if (b.awoken && !b.isDestroyed) Lifecycle.Send(b, "OnApplicationFocus", focused);
        }

        // Destroys every scene object not kept by DontDestroyOnLoad (loaded resources stay).
        public static void ClearScene()
        {
            foreach (GameObject go in GameObject.sceneObjects.ToArray())
                if (!go.isDestroyed && !go.isAsset && !go.keepOnLoad && go.transform.parent == null) go.DestroyNow();
            pendingDestroys.RemoveAll(p => p.Key.isDestroyed);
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
                List<KeyValuePair<Object, float>> due = pendingDestroys.FindAll(p => p.Value <= Time.time);
                if (due.Count == 0) break;
                pendingDestroys.RemoveAll(p => p.Value <= Time.time);
                foreach (KeyValuePair<Object, float> p in due)
                    if (!p.Key.isDestroyed) p.Key.DestroyNow();
            }
        }
    }
}
