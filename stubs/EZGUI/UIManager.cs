// Stands in for EZGUI's UIManager: the list of UI cameras through which the controls get pointer input,
// in the order they are tried. Input itself reaches a control here through its OnInput (the Player's
// `press` command), not by a ray from these cameras.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIManager : MonoBehaviour
{
    public EZCameraSettings[] uiCameras = new EZCameraSettings[0];

    /// <summary>Puts the camera at the end of the list.</summary>
    public void AddCamera(Camera cam, int mask, float depth)
    {
        AddCamera(cam, mask, depth, uiCameras.Length);
    }

    /// <summary>Puts the camera at the index given (clamped to the list).</summary>
    public void AddCamera(Camera cam, int mask, float depth, int index)
    {
        var cameras = new List<EZCameraSettings>(uiCameras);
        cameras.Insert(Mathf.Clamp(index, 0, cameras.Count), new EZCameraSettings { camera = cam, mask = mask, rayDepth = depth });
        uiCameras = cameras.ToArray();
    }

    public void RemoveCamera(int index)
    {
        var cameras = new List<EZCameraSettings>(uiCameras);
        cameras.RemoveAt(index);
        uiCameras = cameras.ToArray();
    }
}

[Serializable]
public class EZCameraSettings
{
    public Camera camera;
    public int mask = -1;
    public float rayDepth = float.PositiveInfinity;
}
