using UnityEngine;

namespace Runtime.Vegetation
{
    // The trees of a track: holds the blend distances its parts (e.g. TreeShadows) share.
    [ObfuscatorSkipMonoBehaviour]
    public class TreeSystem : MonoBehaviour
    {
        public enum TreeQuality
        {
            LOW
        }

        // One placed tree.
        public class TreeInstance
        {
            public Vector3 Position;
            public Quaternion Rotation = Quaternion.identity;
            public Vector2 Scale = Vector2.one;
            public Color Shade = Color.white;
            // 0..1: trees below 1 - density are left out
            public float Priority;
        }

        /// <summary>
        /// The three distances are meant to be in increasing order; the defaults put the crossover
        /// midway between near and far.
        /// </summary>
        public float BlendNear = 15;
        public float BlendCrossover = 25;
        public float BlendFar = 35;
    }
}
