// Part of the stand-in for the Unity engine: frame time, advanced by PlayerLoop.Step.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get; } = 0.02f;
        /// <summary>
        /// Fixed at 1 with no setter in this stub, unlike Unity, where scripts can set timeScale.
        /// </summary>
        public static float timeScale { get; } = 1f;

        internal static void Advance(float rawDelta)
        {
            deltaTime = rawDelta * timeScale;
            smoothDeltaTime = frameCount == 0 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
            time += deltaTime;
            frameCount++;
        }
    }
}
