// Stand-in for the Unity engine: Time. The frame loop steps it by a fixed frame time (1/60 s unless
// captureFramerate says otherwise), so a run is the same each time.
namespace UnityEngine
{
    public static class Time
    {
        private static float s_TimeScale = 1f;

        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedDeltaTime { get; set; }
        public static float maximumDeltaTime { get; set; }
        public static int captureFramerate { get; set; }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value; }
        }

        static Time()
        {
            Reset();
        }

        internal static void Reset()
        {
            frameCount = 0;
            time = 0f;
            deltaTime = 0f;
            realtimeSinceStartup = 0f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.333333343f;
            s_TimeScale = 1f;
        }

        internal static void Advance()
        {
            float step = 1f / (captureFramerate > 0 ? captureFramerate : 60);
            deltaTime = step * s_TimeScale;
            time += deltaTime;
            realtimeSinceStartup += step;
            frameCount++;
        }
    }
}
