/*
 * Shows views one stack at a time. Display wraps each request in a new ViewStack child, enqueues
 * it and starts a tracking routine. The MonitorQueue loop, started in Start, dequeues a stack into
 * _stack, registers ViewCamera with the UIManager, waits until the stack reports Done and destroys
 * it; once the queue is empty it hides the click catcher and blocker and removes the camera. Each
 * TrackDialog routine waits for its stack to become _stack, begins it and yields the view's
 * result. A tap on the click catcher closes the current view, and the click blocker fades in and
 * out on real time.
 */
using System.Collections;
using System.Collections.Generic;

using ClientSDK.Renrevel;
using ClientSDK.Utils;

using UnityEngine;

[RequireComponent(typeof(ViewPrefabRegistry))]
public abstract class ViewManager : MonoBehaviour {

    public UIButton ClickCatcher;

    public UIButton ClickBlocker;
    public float ClickBlockerAlpha;

    private ViewPrefabRegistry _prefabs;
    private Queue<ViewStack> _queue;
    private ViewStack _stack;

    public abstract IEnumerator AnimateIn(BaseViewAbstract view);
    public abstract IEnumerator AnimateOut(BaseViewAbstract view);

    public float BackgroundFadeTime = 0.25f;

    /// <summary>
    /// Target alpha for FadeIn, kept in a field because FadeIn is started by name without
    /// arguments.
    /// </summary>
    private float _fadeInAlpha = 1.0f;

    public Camera ViewCamera { get; private set; }

    public BaseViewAbstract CurrentView {
        get { return _stack != null ? _stack.Current : null; }
    }

    public bool ShouldBlockSwiping {
        get {
            return CurrentView!=null && CurrentView.BlocksSwiping();
        }
    }

    public virtual void Awake() {
        DontDestroyOnLoad(gameObject);
        ViewCamera = GetComponentInChildren<Camera>();
        _prefabs = GetComponent<ViewPrefabRegistry>();
        _queue = new Queue<ViewStack>();

        ClickBlocker.gameObject.SetActive(false);
        ClickCatcher.gameObject.SetActive(false); 
        ClickCatcher.SetInputDelegate(ClickCatcherPressed);
    }

    public virtual void Start() {
       StartCoroutine(MonitorQueue());
    }

    public ViewTracker<TInputData, TOutputData> Display<TInputData,TOutputData>
                                        (ViewEnum viewType, TInputData data)
    {
        GameObject o = new GameObject("View Stack");
        o.transform.parent = transform;
        o.transform.localPosition = Vector3.zero;
        ViewStack stack = o.AddComponent<ViewStack>();
        // Manager is set first because AddView reads it to check the view's system and fetch its
        // prefab.
        stack.Manager = this;

        var dialog = stack.AddView<TInputData,TOutputData>(viewType, data);
        _queue.Enqueue(stack);

        var outerRoute = new AsyncRoutine<TOutputData>(TrackDialog(stack, dialog));
        var coroutine = StartCoroutine(outerRoute); 

        return new ViewTracker<TInputData,TOutputData>(dialog, outerRoute, coroutine);
    }

    private IEnumerator MonitorQueue() {
        while (true) {
            while (_queue.Count == 0) {
                yield return null;
            }

            // AddCamera removes the camera before adding it, so adding again for each dequeued
            // stack leaves one entry.
            AddCamera(ViewCamera, ViewCamera.cullingMask);
            _stack = _queue.Dequeue();
            // Done stays false until TrackDialog calls Begin, so a freshly dequeued stack is not
            // destroyed before its first view shows.
            while (!_stack.Done) {
                yield return null;
            }

            Destroy(_stack.gameObject);
            _stack = null;

            // Input limits and the camera are released only when no stack waits, so back-to-back
            // dialogs keep them.
            if (_queue.Count == 0) {
                ClickAnywhereToClose(false);
                LimitInputToDialogs(false);
                RemoveCamera(ViewCamera);
            }
        }
    }

    private IEnumerator TrackDialog(ViewStack stack, BaseViewAbstract dialog) {
        // Stacks are dequeued in enqueue order, so each tracker resumes only when its own stack
        // comes up.
        while (stack != _stack)  {
            yield return null;
        }

        stack.Begin();

        while (!dialog.Done) {
            yield return null;
        }

        yield return dialog.GetResult();
    }

    /// <summary>
    /// Adds a camera to the ui cameras with a culling mask covering all layers.
    /// </summary>
    /// <param name="cam">UI Camera to add</param>
    /// <returns></returns>
    public bool AddCamera(Camera cam) {
        return AddCamera(cam, -1);
    }

    /// <summary>
    /// Adds a camera to the ui cameras
    /// </summary>
    /// <param name="cam">UI Camera to add</param>
    /// <param name="mask">Culling mask for the camera</param>
    /// <returns>If the camera was successfully added</returns>
    public bool AddCamera(Camera cam, int mask) {
        var ui = FindObjectOfType<UIManager>();
        // Returns false, changing nothing, when no UIManager exists or cam is null.
        if (ui == null || cam == null) { return false; }
        RemoveCamera(cam);
        mask = mask == -1 ? -1 : mask;
        ui.AddCamera(cam, mask, float.PositiveInfinity, GetCameraIndex());
        return true;
    }

    /// <summary>
    /// Subclasses override this to choose the index passed to UIManager.AddCamera; the default is
    /// 0.
    /// </summary>
    protected virtual int GetCameraIndex() { return 0; }

    /// <summary>
    /// removes a ui camera via the cameras object reference
    /// </summary>
    public void RemoveCamera(Camera cam) {
        var ui = FindObjectOfType<UIManager>();
        if (ui == null) { return; }
        var cams = ui.uiCameras;
        int index = -1;
        for (int i = 0; i < cams.Length; i++) {
            if (cams[i].camera == cam) {
                index = i;
                break;
            }
        }
        // Only the first entry holding cam is removed; nothing happens when it is not listed.
        if (index > -1) { ui.RemoveCamera(index); }
    }

    private void ClickCatcherPressed(ref POINTER_INFO ptr) {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) { 
            OnCloseAnywhere();
        }
    }

    protected void OnCloseAnywhere() {
        // Nothing happens with no running stack, a finished one or no current view; the catcher is
        // hidden before the view closes.
        if (_stack != null && !_stack.Done && _stack.Current != null) {
            ClickCatcher.gameObject.SetActive(false);
            _stack.Current.Close();
        }
    }

    public GameObject GetDialogPrefab(string dialog) {
        return _prefabs.GetDialogPrefab(dialog); 
    } 

    public void ClickAnywhereToClose(bool value) { 
        ClickCatcher.gameObject.SetActive(value); 
    }

    public void LimitInputToDialogs(bool value) {
        LimitInputToDialogsInternal(value, ClickBlockerAlpha);
    }

    public void LimitInputToDialogs(bool value, float alpha) {
        LimitInputToDialogsInternal(value, alpha);
    }

    private void LimitInputToDialogsInternal(bool value, float alpha) {
        // Both fades run as named coroutines, so stopping them by name keeps an old fade from
        // overlapping the new one.
        StopCoroutine("FadeIn");
        StopCoroutine("FadeOut");

        if (value) {
            _fadeInAlpha = alpha;
            StartCoroutine("FadeIn");
        }
        else if (ClickBlocker.gameObject.activeSelf) {
            StartCoroutine("FadeOut");
        }
    }

    public void Clear() {
        // Queued stacks are cleared and destroyed now; the running one is only cleared, left for
        // MonitorQueue to destroy once it reports Done.
        while (_queue.Count > 0) {
            var stack = _queue.Dequeue();
            stack.Clear();
            Destroy(stack.gameObject);
        }
        if (_stack != null) {
            _stack.Clear();
        }
    }

    private IEnumerator FadeIn() {
        ClickBlocker.gameObject.SetActive(true);

        // This time only gates the fade; it is 0 when the blocker already sits at the target
        // alpha, which leaves it at that alpha.
        float time = BackgroundFadeTime * ((_fadeInAlpha - ClickBlocker.color.a) / _fadeInAlpha);
        time = Mathf.Abs(time);

        if (time > 0) {
            float last = Time.realtimeSinceStartup;

            Color color = ClickBlocker.color;

            // Alpha climbs from 0 by the real seconds elapsed each frame, unaffected by
            // Time.timeScale, clamped at the target: a 0.6 target takes about 0.6 s.
            float val = 0.0f;
            while (val < _fadeInAlpha) {
                yield return null;
                val += Time.realtimeSinceStartup - last;
                last = Time.realtimeSinceStartup;

                val = Mathf.Min(val, _fadeInAlpha);
                color.a = val;
                ClickBlocker.SetColor(color);
            }

        }
    }
        
    private IEnumerator FadeOut() {
        float time = BackgroundFadeTime * .5f * (ClickBlocker.color.a / ClickBlockerAlpha);
        time = Mathf.Abs(time);

        if (time > 0) {
            float last = Time.realtimeSinceStartup;

            Color color = ClickBlocker.color;

            // Alpha falls by the real seconds elapsed per frame, so from 0.5 it reaches 0 in about
            // 0.5 s; at 0 already the loop is skipped.
            float val = color.a;
            while (val > 0.0f) {
                yield return null;
                val -= Time.realtimeSinceStartup - last;
                last = Time.realtimeSinceStartup;

                val = Mathf.Max(val, 0.0f);
                color.a = val;
                ClickBlocker.SetColor(color);
            }
        }

        ClickBlocker.gameObject.SetActive(false);
    }

    /// <summary>
    /// Closes the top view of the current dialog stack, or of the last queued stack.
    /// </summary>
    /// <returns>If a dialog was removed</returns>
    public bool RemoveTopOfStack()
    {
        // Index 0 is the top view because ViewStack.AddView inserts at the front; a stack's only
        // remaining view is never closed here.
        if (_queue != null) {
            if (_stack != null) {
                List<BaseViewAbstract> dialogs = _stack.GetStackContents();
                if (dialogs.Count > 1){
                    dialogs[0].Close(); // close first element in stack
                    return true;
                }
            }
            if (_queue.Count > 0) {

                // Queue.ToArray lists oldest first, so the last element is the newest queued
                // stack, used when the running one has at most one view or none runs.
                ViewStack aViewStack = _queue.ToArray()[_queue.Count - 1]; // last added to queue
                List<BaseViewAbstract> dialogs = aViewStack.GetStackContents();

                if (dialogs.Count > 1) {
                    dialogs[0].Close(); // close first element in stack
                    return true;
                }
            }
        }

        return false;
    }

    public ViewStack GetStack() {
        return _stack;
    }
}
