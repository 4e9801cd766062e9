// Stands in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, TrailRenderer).
// Nothing is drawn: a renderer holds its materials and whether it is enabled, and its bounds are the
// box of its transform (a unit mesh scaled by the transform).
namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_enabled = true;
        private bool m_ownMaterial;

        public Material[] sharedMaterials = new Material[0];

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set
            {
                m_ownMaterial = false;
                sharedMaterials = new[] { value };
            }
        }

        /// <summary>The renderer's own copy of its first material, made on first use so changes reach this renderer only, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (!m_ownMaterial)
                {
                    var shared = sharedMaterial;
                    sharedMaterial = shared is null ? new Material(Shader.Find("Diffuse")) : new Material(shared);
                    m_ownMaterial = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        public Bounds bounds
        {
            get
            {
                var scale = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }
}
