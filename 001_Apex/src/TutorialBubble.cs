/*
 * Shows a single tutorial speech bubble on its own UI camera and waits for the player to dismiss
 * it. Show raises the camera above the other UI cameras, mirrors the bubble for the requested
 * side, and places it at a screen point. It then fills in the text and runs a forced wait on
 * unscaled time. After that it loops until OnContinue sets _continue. Show leaves the object
 * active, so the caller hides it.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class TutorialBubble : MonoBehaviour
{
	public enum Alignment
	{
		LEFT,
		RIGHT
	}

	public Camera BubbleCamera;
	public ScaleForPhone Scaler;
	public GameObject Background;
	public GameObject TextContainer;
	public SpriteText Title;
	public SpriteText Description;
	public SpriteText TapAnywhereText;
	public GameObject ContinueButton;
	public Transform Anchor;
	public float RightAlignBackgroundXOffset;
	public float ForcedWaitTime = 2;

	/// <summary>
	/// Stays true during the forced wait so that OnContinue has no effect then. It is set false
	/// only when taps should end the wait.
	/// </summary>
	bool _continue;

	public float WaitTime { get; set; }

	void Awake()
	{
		if (Scaler)
		{
			Scaler.ScaleNow();
		}
		Hide();
	}

	void AddCamera()
	{
		UIManager manager = FindObjectOfType(typeof(UIManager)) as UIManager;
		if (manager)
		{
			// Need to remove and add the camera to get it to render on top
			int cameraIndex = -1;
			for (int i = 0; i < manager.uiCameras.Length; ++i)
			{
				if (manager.uiCameras[i].camera == BubbleCamera)
				{
					cameraIndex = i;
					break;
				}
			}

			if (cameraIndex >= 0)
			{
				manager.RemoveCamera(cameraIndex);
			}

			manager.AddCamera(BubbleCamera, BubbleCamera.cullingMask, float.PositiveInfinity);
		}
	}

	public void Hide()
	{
		BubbleCamera.enabled = false;
		ContinueButton.SetActive(false);
		gameObject.SetActive(false);
	}

	public IEnumerator Show(TutorialStep step, Vector2 screenPos, Alignment alignment)
	{
		gameObject.SetActive(true);
		TapAnywhereText.gameObject.SetActive(false);
		ContinueButton.SetActive(true);

		BubbleCamera.enabled = true;
		_continue = true;

		AddCamera();

		SetAligment(alignment);

		// Align the bubble to the input target
		Vector3 worldPos = BubbleCamera.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, BubbleCamera.transform.position.z - transform.position.z));
		// Subtracting the anchor's offset puts the anchor, not the pivot, on the target. For
		// example, with the anchor 2 units right of the pivot and a target at x=10, the pivot goes
		// to x=8.
		Vector3 offset = Anchor.position - transform.position;
		Vector3 newPos = worldPos - offset;
		transform.position = new Vector3(newPos.x, newPos.y, 0);

		Title.Text = !string.IsNullOrEmpty(step.Title) ? step.Title : "New Tip!";
		Description.Text = step.Description ?? string.Empty;

		WaitTime = 0;
		// Tweens WaitTime from 0 to ForcedWaitTime over ForcedWaitTime seconds. Because it uses
		// unscaled time, it still advances while Time.timeScale is 0.
		Tweener tween = HOTween.To(this, ForcedWaitTime,
			new TweenParms()
				.Prop("WaitTime", ForcedWaitTime)
				.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			);
		yield return StartCoroutine(tween.WaitForCompletion());

		TapAnywhereText.gameObject.SetActive(true);

		_continue = false;
		while (!_continue)
		{
			yield return null;
		}

		ContinueButton.SetActive(false);
		BubbleCamera.enabled = false;
	}

	void SetAligment(Alignment alignment)
	{
		float scaleX = Mathf.Abs(Background.transform.localScale.x);
		// The background is mirrored by flipping the sign of its x scale. RIGHT keeps the
		// magnitude positive and LEFT makes it negative.
		scaleX = alignment == Alignment.RIGHT ? scaleX : scaleX * -1;
		Background.transform.localScale = new Vector3(scaleX, Background.transform.localScale.y, Background.transform.localScale.z);

		float textBoxOffset = 0;
		if (alignment == Alignment.LEFT)
		{
			textBoxOffset = -1082;
		}
		TextContainer.transform.localPosition = new Vector3(textBoxOffset, 0, 0);
	}

	void OnContinue()
	{
		if (!_continue)
		{
			_continue = true;
		}
	}
}
