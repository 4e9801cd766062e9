using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tints the material of each of the object's renderers (an item still being crafted shows tinted) until
/// ResetTint gives them back their own colours.
/// </summary>
public class MeshTinter : MonoBehaviour
{
    public Color Tint = new Color(0.5f, 0.5f, 1f, 0.5f);

    private Dictionary<Material, Color> _original = new Dictionary<Material, Color>();

    void Start()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            _original[r.material] = r.material.color;
            r.material.color = Tint;
        }
    }

    public void ResetTint()
    {
        foreach (var entry in _original)
        {
            entry.Key.color = entry.Value;
        }
        _original.Clear();
    }
}
