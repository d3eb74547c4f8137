// Stand-in for the Unity engine: Screen, a fixed size that the player and the tests can set.
namespace UnityEngine
{
    public static class Screen
    {
        static Screen()
        {
            width = 1280;
            height = 720;
        }

        /// <summary>
        /// Settable, unlike Unity.
        /// </summary>
        public static int width { get; set; }

        public static int height { get; set; }

        public static int sleepTimeout { get; set; }
    }
}
