using UnityEngine;

// Several files import the namespace Extensions, others call these methods without it, so the
// methods are global and the namespace is declared for the imports.
namespace Extensions {
}

public static class GameObjectExtensions {

    /// <summary>
    /// The first component of the object that implements T, or null.
    /// </summary>
    public static T GetInterface<T>(this GameObject go) where T : class {
        return go.GetComponent(typeof(T)) as T;
    }

    /// <summary>
    /// Puts the object and all its descendants on the layer.
    /// </summary>
    public static void SetLayerRecursively(this GameObject go, int layer) {
        go.layer = layer;
        foreach (Transform child in go.transform) {
            child.gameObject.SetLayerRecursively(layer);
        }
    }

    /// <summary>
    /// A copy of the prefab, made active or inactive.
    /// </summary>
    public static GameObject Instantiate(this GameObject prefab, bool active) {
        GameObject copy = (GameObject)Object.Instantiate(prefab);
        copy.SetActive(active);
        return copy;
    }

    public static GameObject Instantiate(this GameObject prefab, Vector3 position, Quaternion rotation,
                                         bool active) {
        GameObject copy = (GameObject)Object.Instantiate(prefab, position, rotation);
        copy.SetActive(active);
        return copy;
    }

    /// <summary>
    /// The vector scaled axis by axis, e.g. (x, y, z) by (1, 0, 1) gives (x, 0, z).
    /// </summary>
    public static Vector3 GetScaled(this Vector3 v, Vector3 scale) {
        return new Vector3(v.x * scale.x, v.y * scale.y, v.z * scale.z);
    }
}
