/*
 * Runs a full-screen tutorial moment around a world object and then restores the game view.
 * DisplayStepCo queues behind any running step and blocks input. It moves the object's hierarchy
 * onto the "Tutorial" layer, pauses time, and fades in a dark background. It flies a separate
 * camera to the object and shows the bubble. Afterwards it flies the camera back, fades out, and
 * restores the layers, time scale, game camera and input. Every animation after the pause uses
 * unscaled tweens, because Time.timeScale is 0 for that stretch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Extensions;

// This class only understands how to display one camera at once
public class TutorialGameCamera : MonoBehaviour
{
	const float DEFAULT_CAM_DISTANCE = 18f;
	const float DEFAULT_CAM_OFFSET = 5f;

	public GameCameraController GameCamera;
	public SimpleSprite Background;
	public Transform TutorialCameraTarget;
	public TutorialBubble Bubble;
	public float BackgroundAlpha;
	public Transform BubbleAnchorPosition;

	Camera _camera;

	public bool Running { get; private set; }

	void Awake()
	{
		Running = false;

		// Completely disable tutorial stuff until its needed for a step
		Background.gameObject.SetActive(false);
		_camera = GetComponentInChildren<Camera>();
		_camera.enabled = false;
	}

	/// <summary>
	/// Animate a tutorial camera to the focal point and display the given step near it,
	/// and put the game camera back afterwards
	/// </summary>
	public IEnumerator DisplayStep(TutorialStep step, GameObject focalPoint, float cameraDistance = -1, float cameraOffset = -1)
	{
		if (cameraDistance < 0) { cameraDistance = DEFAULT_CAM_DISTANCE; }
		if (cameraOffset < 0) { cameraOffset = DEFAULT_CAM_OFFSET; }

		return DisplayStepCo(step, focalPoint, cameraDistance, cameraOffset);
	}

	IEnumerator DisplayStepCo(TutorialStep step, GameObject focalPoint, float cameraDistance, float cameraOffset)
	{
		// Wait for any step that is already on screen to finish
		while (Running)
		{
			yield return null;
		}

		Running = true;
		MonoSingleton<InputHandler>.Instance.Active = false;

		// The current target is saved so that the game camera can be snapped back to it at the
		// end.
		Vector3 cameraTargetPos = GameCamera.CameraTarget.transform.position;
		GameCamera.SnapToWorldPosition(focalPoint.transform.position);

		// This wait runs in scaled time and ends before the pause, so the snapped game camera can
		// settle.
		yield return new WaitForSeconds(0.65f);

		Time.timeScale = 0;

		Dictionary<GameObject, int> layers = new Dictionary<GameObject, int>();
		// Layers are recorded before being overwritten. The restore at the end covers only the
		// objects that existed at this moment.
		RecordLayers(focalPoint, ref layers);
		focalPoint.SetLayerRecursively(LayerMask.NameToLayer("Tutorial"));

		// The tutorial camera starts exactly at the game camera's pose, so enabling it causes no
		// visible jump.
		TutorialCameraTarget.position = GameCamera.CameraTarget.position;
		_camera.transform.position = GameCamera.GameCamera.transform.position;
		_camera.transform.rotation = GameCamera.GameCamera.transform.rotation;
		_camera.enabled = true;
		Background.gameObject.SetActive(true);
		Background.SetColor(new Color(0, 0, 0, 0));

		Tweener tween = HOTween.To(Background, 0.75f,
			new TweenParms()
				.Prop("Color", new Color(0, 0, 0, BackgroundAlpha))
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
				);
		yield return StartCoroutine(tween.WaitForCompletion());

		yield return StartCoroutine(AnimateCameraToFocalPoint(focalPoint, cameraDistance, cameraOffset));

		// The bubble is placed at the screen projection of a fixed anchor, not near the focal
		// object.
		Vector3 anchorScreenPos = HUD.Instance.UICamera.WorldToScreenPoint(BubbleAnchorPosition.position);
		yield return StartCoroutine(Bubble.Show(step, anchorScreenPos, TutorialBubble.Alignment.RIGHT));

		Bubble.Hide();

		yield return StartCoroutine(AnimateCameraReset());

		tween = HOTween.To(Background, 0.25f,
			new TweenParms()
				.Prop("Color", new Color(0, 0, 0, 0))
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			);
		yield return StartCoroutine(tween.WaitForCompletion());

		foreach (KeyValuePair<GameObject, int> pair in layers)
		{
			pair.Key.layer = pair.Value;
		}

		// Time scale and input are restored only after the fade-out finishes, so the game stays
		// paused for the whole display.
		Time.timeScale = 1;
		_camera.enabled = false;
		GameCamera.SnapToWorldPosition(cameraTargetPos);
		MonoSingleton<InputHandler>.Instance.Active = true;
		Running = false;
	}

	IEnumerator AnimateCameraToFocalPoint(GameObject focalPoint, float distance, float offset)
	{
		// For example, with the focal object at the origin facing +z, a distance of 18 and an
		// offset of 5, and no colliders, the camera ends at (-5,1,18) looking at (-5,0,0).
		Vector3 cameraPos = focalPoint.transform.position + (focalPoint.transform.forward * distance);
		Vector3 cameraTargetPos = focalPoint.transform.position;

		// Attempt to center the camera around potentially multiple colliders
		Collider[] colliders = focalPoint.GetComponentsInChildren<Collider>();
		// Without colliders the object's pivot remains the target. Otherwise the target becomes
		// the center of all collider bounds combined.
		if (colliders.Length > 0)
		{
			Bounds bounds = colliders[0].bounds;
			for(int i = 1; i < colliders.Length; ++i)
			{
				bounds.Encapsulate(colliders[i].bounds);
			}
			Vector3 diff = bounds.center - cameraTargetPos;
			cameraTargetPos = cameraTargetPos + diff;
		}

		// The camera sits 1 unit above the target, whatever the focal object's own height.
		cameraPos.y = cameraTargetPos.y + 1.0f;

		// The camera and its target both shift along the object's left side, which moves the
		// object off-center in the view.
		Vector3 vOffset = focalPoint.transform.right * -1f * offset;
		cameraPos += vOffset;
		cameraTargetPos += vOffset;

		HOTween.To(_camera.transform, 1,
			new TweenParms()
				.Prop("position", cameraPos)
				.Ease(EaseType.Linear)
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			);
		Tweener tween = HOTween.To(TutorialCameraTarget, 1,
			new TweenParms()
				.Prop("position", cameraTargetPos)
				.Ease(EaseType.Linear)
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			);
		// Both tweens last 1 second. Re-aiming each frame keeps the camera pointed at the moving
		// target, and the LookAt after the loop covers the final frame.
		while (!tween.isComplete)
		{
			_camera.transform.LookAt(TutorialCameraTarget);
			yield return null;
		}
		_camera.transform.LookAt(TutorialCameraTarget);
	}

	IEnumerator AnimateCameraReset()
	{
		// The destination is the game camera's current pose, so the tutorial camera can be turned
		// off without a visible jump.
		Vector3 cameraPos = GameCamera.GameCamera.transform.position;
		Vector3 cameraTargetPos = GameCamera.CameraTarget.position;

		HOTween.To(_camera.transform, 1,
			new TweenParms()
				.Prop("position", cameraPos)
				.Ease(EaseType.Linear)
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			);
		Tweener tween = HOTween.To(TutorialCameraTarget, 1,
			new TweenParms()
				.Prop("position", cameraTargetPos)
				.Ease(EaseType.Linear)
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			);
		while (!tween.isComplete)
		{
			_camera.transform.LookAt(TutorialCameraTarget);
			yield return null;
		}
		_camera.transform.LookAt(TutorialCameraTarget);
	}

	/// <summary>
	/// Stores the layer of obj and each of its descendants, using depth-first recursion, for the
	/// restore loop in DisplayStepCo.
	/// </summary>
	void RecordLayers(GameObject obj, ref Dictionary<GameObject, int> map)
	{
		map[obj] = obj.layer;
		foreach (Transform child in obj.transform)
		{
			if (child != obj.transform)
			{
				RecordLayers(child.gameObject, ref map);
			}
		}
	}
}
