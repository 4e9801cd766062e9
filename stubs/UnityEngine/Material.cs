// Stands in for UnityEngine.Material: how a surface is drawn. Nothing is drawn here; a plain holder of
// its shader and its named colour properties ("_Color" is the main colour, as in Unity's shaders).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
            m_colors["_Color"] = Color.white;
        }

        /// <summary>A copy of the material, with its own properties.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_colors = new Dictionary<string, Color>(source.m_colors);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public bool HasProperty(string propertyName)
        {
            return m_colors.ContainsKey(propertyName);
        }

        private Color GetColor(string propertyName)
        {
            Color value;
            return m_colors.TryGetValue(propertyName, out value) ? value : default(Color);
        }

        public void SetColor(string propertyName, Color color)
        {
            m_colors[propertyName] = color;
        }
    }
}
