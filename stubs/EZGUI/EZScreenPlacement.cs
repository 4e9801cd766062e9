// Stands in for EZGUI's EZScreenPlacement, which keeps an object at a place on the screen of its
// camera. There is no screen to place against here, so UpdateCamera leaves the object where it is.
using UnityEngine;

public class EZScreenPlacement : MonoBehaviour
{
    public void UpdateCamera()
    {
    }
}
