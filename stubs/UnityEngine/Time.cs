// Part of the stand-in for the Unity engine: frame time, advanced by PlayerLoop.Step.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;

        internal static float levelLoadTime;

        internal static void Advance(float rawDelta)
        {
            unscaledDeltaTime = rawDelta;
            realtimeSinceStartup += rawDelta;
            deltaTime = rawDelta * timeScale;
            smoothDeltaTime = frameCount == 0 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
            time += deltaTime;
            frameCount++;
        }
    }
}
