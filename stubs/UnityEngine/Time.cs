// Stand-in for the Unity engine's Time; Frames.Run advances it.
namespace UnityEngine
{
    public static partial class Time
    {
        public static float time;
        public static double timeAsDouble;
        public static float deltaTime = 0.02f;
        public static float unscaledTime;
        public static float unscaledDeltaTime = 0.02f;
        public static float fixedDeltaTime = 0.02f;
        public static float fixedTime => time;
        public static float realtimeSinceStartup;
        public static float timeScale = 1f;
        public static int frameCount;
        public static float timeSinceLevelLoad => time;
    }
}
