// Stands in for Prime31's MonoBehaviourGUI, the base of its plug-ins' test menus: a plain MonoBehaviour here.
using UnityEngine;

namespace Prime31
{
    public class MonoBehaviourGUI : MonoBehaviour
    {
    }
}
