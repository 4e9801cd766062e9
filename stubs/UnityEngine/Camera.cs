// Stands in for UnityEngine.Camera: nothing is drawn, but the projection is real, so screen points,
// viewport points and world points convert as in Unity (the camera looks along its transform's forward,
// perspective by fieldOfView or orthographic by orthographicSize, over the whole Screen).
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>The vertical field of view in degrees (perspective).</summary>
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public bool orthographic;
        /// <summary>Half the view's height in world units (orthographic).</summary>
        public float orthographicSize = 5f;
        public int cullingMask = -1;

        /// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        /// <summary>Half the view's width and height at distance 1 (perspective) or at any distance (orthographic).</summary>
        private Vector2 HalfSize
        {
            get
            {
                float half = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                return new Vector2(half * pixelWidth / pixelHeight, half);
            }
        }

        /// <summary>A viewport point (0..1 across the view, z the distance in front of the camera) in world space.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var half = HalfSize;
            float scale = orthographic ? 1f : position.z;
            var local = new Vector3((position.x * 2f - 1f) * half.x * scale, (position.y * 2f - 1f) * half.y * scale, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>A world point as a viewport point (0..1 across the view), z its distance in front of the camera.</summary>
        private Vector3 WorldToViewportPoint(Vector3 position)
        {
            var half = HalfSize;
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float scale = orthographic ? 1f : local.z;
            return new Vector3((local.x / (half.x * scale) + 1f) * 0.5f, (local.y / (half.y * scale) + 1f) * 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        /// <summary>The ray from the near plane through the screen point, away from the camera.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var direction = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }
    }
}
