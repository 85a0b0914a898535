// Stand-in for the Unity engine's Time; Frames.Run advances it.
namespace UnityEngine
{
    public static partial class Time
    {
        public static float time;
        public static double timeAsDouble;
        public static float deltaTime = 0.02f;
        public static float unscaledTime;
        public static int frameCount;
    }
}
