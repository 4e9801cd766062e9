// Stands in for UnityEngine.Camera (the smallest piece the view system calls: the layers it draws).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public int cullingMask = -1;
    }
}
