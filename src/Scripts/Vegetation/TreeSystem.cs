using UnityEngine;

namespace Runtime.Vegetation
{
    /// <summary>
    /// The trees of a track; the user config keeps the quality they are drawn with.
    /// </summary>
    public class TreeSystem : MonoBehaviour
    {
        public enum TreeQuality
        {
            LOW
        }
    }
}
