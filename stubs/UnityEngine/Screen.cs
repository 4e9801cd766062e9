// Stands in for UnityEngine.Screen: the size of the player's window. Nothing is drawn here, so it is a
// fixed 1024x768 screen; pixel coordinates start at the lower left, as in Unity.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width
        {
            get { return 1024; }
        }

        public static int height
        {
            get { return 768; }
        }
    }
}
