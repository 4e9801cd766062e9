/*
 * Shows one tutorial step over the HUD. The focal object's hierarchy is moved onto the Tutorial
 * layer, game time is frozen, and a dark background fades in while the bubble runs. Then
 * everything fades out and the recorded layers, time scale and camera state are restored. Running
 * blocks overlap, so a call made during a run ends at once without showing anything.
 */
using System.Collections;
using System.Collections.Generic;
using Extensions;
using UnityEngine;
using Holoville.HOTween;

public class TutorialHudCamera : MonoBehaviour {

    public Camera HudCamera;
    public TutorialBubble Bubble;
    public SimpleSprite Background;
    public float BackgroundAlpha;
    
    private Camera _camera;

    public bool Running { get; private set; }

    void Awake() {
        Running = false;
        Background.gameObject.SetActive(false);

        _camera = GetComponentInChildren<Camera>();
        _camera.enabled = false;
    }

    public IEnumerator DisplayStep(TutorialStep step, GameObject focalPoint, Vector2 bubbleScreenPos, TutorialBubble.Alignment bubbleAlignment) {
        return DisplayStepCo(step, focalPoint, bubbleScreenPos, bubbleAlignment);
    }

    private IEnumerator DisplayStepCo(TutorialStep step, GameObject focalPoint, Vector2 bubbleScreenPos, TutorialBubble.Alignment bubbleAlignment) {
        if (Running == false) {
            Running = true;

            _camera.enabled = true;

            var layerMap = new Dictionary<GameObject, int>();
            // Layers are captured before SetLayerRecursively overwrites them, so the loop after
            // the fade-out can put every object in the hierarchy back on its own layer.
            RecordLayers(focalPoint, ref layerMap);
            focalPoint.SetLayerRecursively(LayerMask.NameToLayer("Tutorial"));

            Time.timeScale = 0f;

            Background.gameObject.SetActive(true);
            Background.SetColor(new Color(0, 0, 0, 0));
            // The tweens use time-scale-independent updates because timeScale is 0 here; scaled
            // updates would never advance the fade.
            HOTween.To(Background, 0.25f, new TweenParms().Prop("Color", new Color(0, 0, 0, BackgroundAlpha)).UpdateType(UpdateType.TimeScaleIndependentUpdate));

            yield return StartCoroutine(Bubble.Show(step, bubbleScreenPos, bubbleAlignment));
            Bubble.Hide();

            var tween = HOTween.To(Background, 0.25f, new TweenParms().Prop("Color", new Color(0, 0, 0, 0)).UpdateType(UpdateType.TimeScaleIndependentUpdate));
            yield return StartCoroutine(tween.WaitForCompletion());

            foreach (var kvp in layerMap) {
                kvp.Key.layer = kvp.Value;
            }

            // Time scale is set back to 1, not to whatever it was before the step.
            Time.timeScale = 1f;
            _camera.enabled = false;
            Running = false;
        }
    }

    private void RecordLayers(GameObject obj, ref Dictionary<GameObject, int> map) {
        map[obj] = obj.layer;

        foreach (Transform childTransform in obj.transform) {
            if (childTransform != obj.transform) {
                var childObj = childTransform.gameObject;
                RecordLayers(childObj, ref map);
            }
        }
    }
}
