/*
 * Multiplies the object's scale by Scale on phones, either on Start or through ScaleNow.
 * Quality.IsPhone returns false, so the scale stays unchanged.
 */
using UnityEngine;

public class ScaleForPhone : MonoBehaviour {
    public bool Preview;
    public float Scale = 1.0f;
    public bool ScaleOnStart = true;

    private void Start() {
        if (ScaleOnStart) {
            ScaleNow();
        }
    }

    public void ScaleNow() {
        if (Quality.IsPhone) {
            // Only the x axis is used, so x 2 with Scale 0.5 gives 1 on every axis.
            var scale = Scale * transform.localScale.x;
            transform.localScale = Vector3.one * scale;
        }
    }
}
