using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs tutorial steps one at a time through a FIFO of step ids; each coroutine waits until its id
/// reaches the head of the queue.
/// </summary>
public class TutorialRig : MonoSingleton<TutorialRig> {

    public TutorialGameCamera PerspectiveCamera;
    public TutorialHudCamera OrthoCamera;

    private Queue<string> _queue;

    /// <summary>
    /// True while any step is queued or showing, including steps that are about to be skipped as
    /// already seen.
    /// </summary>
    public bool ShowingTutorial {
        get { return _queue.Count > 0; }
    }

    void Awake() {
        _queue = new Queue<string>();
    }

    void Start() {
        PerspectiveCamera.gameObject.SetActive(false);
        OrthoCamera.gameObject.SetActive(false);
    }

    // Call this for step images that show objects in the game world
    public IEnumerator DisplayStepForWorldItem(TutorialStep step, GameObject worldObj, bool interruptsDialogs = true, float customCameraDistance = -1f, float customCameraOffset = -1f) {
        // Two entries with the same id would both match Peek and show at once, so a step already
        // queued or showing waits for that entry to leave the queue first.
        yield return WaitUntil(() => !_queue.Contains(step.Id));
        _queue.Enqueue(step.Id);
        yield return WaitUntil(() => _queue.Peek() == step.Id);

        // The seen check runs only once this step reaches the head, so a duplicate queued behind
        // the first run is skipped.
        if (MonoSingleton<Tutorial>.Instance.SeenThisSession(step.Id)) {
          _queue.Dequeue();
          yield break;
        }
        
        // When dialogs are not interrupted, the step waits for any open dialog to close; it still
        // holds the head of the queue meanwhile.
        if (interruptsDialogs && DialogManager.Instance.CurrentView != null) {
            DialogManager.Instance.CurrentView.Close();
        }
        if (!interruptsDialogs) {
            yield return WaitUntil(() => DialogManager.Instance.CurrentView == null);
        }

        PerspectiveCamera.gameObject.SetActive(true);

        yield return StartCoroutine(PerspectiveCamera.DisplayStep(step, worldObj, customCameraDistance, customCameraOffset));

        PerspectiveCamera.gameObject.SetActive(false);

        MonoSingleton<Tutorial>.Instance.MarkStepAsSeen(step.Id);
        // Dequeueing happens only after the step is shown, so later steps stay blocked until this
        // one has fully finished.
        _queue.Dequeue();
    }

    // Call this for step images that show objects in the HUD
    // Position is in HUD camera's screen coordinates
    public IEnumerator DisplayStepForHudItem(TutorialStep step, GameObject hudObj, Vector2 bubbleAnchorScreenPos, TutorialBubble.Alignment bubbleAlignment, bool interruptsDialogs = true) {
        yield return WaitUntil(() => !_queue.Contains(step.Id));
        _queue.Enqueue(step.Id);
        yield return WaitUntil(() => _queue.Peek() == step.Id);

        if (MonoSingleton<Tutorial>.Instance.SeenThisSession(step.Id)) {
          _queue.Dequeue();
          yield break;
        }
        
        if (interruptsDialogs && DialogManager.Instance.CurrentView != null) {
            DialogManager.Instance.CurrentView.Close();
        }
        if (!interruptsDialogs) {
            yield return WaitUntil(() => DialogManager.Instance.CurrentView == null);
        }

        OrthoCamera.gameObject.SetActive(true);

        yield return StartCoroutine(OrthoCamera.DisplayStep(step, hudObj, bubbleAnchorScreenPos, bubbleAlignment));

        OrthoCamera.gameObject.SetActive(false);

        MonoSingleton<Tutorial>.Instance.MarkStepAsSeen(step.Id);
        _queue.Dequeue();
    }
}
