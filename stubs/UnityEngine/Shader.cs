// Stands in for UnityEngine.Shader: a shader known by name. Nothing is drawn here, so any name is found.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>The shader of that name; the same object each time.</summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!s_shaders.TryGetValue(name, out shader))
            {
                shader = new Shader(name);
                s_shaders[name] = shader;
            }
            return shader;
        }
    }
}
