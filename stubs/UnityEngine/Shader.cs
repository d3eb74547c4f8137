// Stand-in for the Unity engine: Shader. There are no shaders here: a shader is its name, global values are not kept.
namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly System.Collections.Generic.Dictionary<string, Shader> s_Shaders = new System.Collections.Generic.Dictionary<string, Shader>();

        /// <summary>The shader of that name: one object per name, as each is one asset in Unity.</summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!s_Shaders.TryGetValue(name, out shader)) s_Shaders.Add(name, shader = new Shader { name = name });
            return shader;
        }

        public static void SetGlobalVector(string propertyName, Vector4 vec)
        {
        }
    }
}
