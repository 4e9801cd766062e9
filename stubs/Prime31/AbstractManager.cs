// Stands in for Prime31's AbstractManager, the base of its plug-ins' native event receivers: a plain MonoBehaviour here.
using UnityEngine;

namespace Prime31
{
    public class AbstractManager : MonoBehaviour
    {
    }
}
