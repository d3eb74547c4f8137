// Stand-in for the Unity engine: Shader. There are no shaders here: global values are not kept.
namespace UnityEngine
{
    public class Shader : Object
    {
        public static void SetGlobalVector(string propertyName, Vector4 vec)
        {
        }
    }
}
