using System.Collections;

using UnityEngine;

/// <summary>
/// A view that a ViewStack shows. Display shows it and turns on the manager's dimmer and
/// click-anywhere-to-close; Close ends it through its stack, and its result is read once it is Done.
/// Nothing here waits on game time, so views work while Time.timeScale is 0.
/// </summary>
public abstract class BaseViewAbstract : BaseScript {

    private ViewStack _stack;
    private bool _done;

    public bool Done {
        get { return _done; }
    }

    public abstract object GetResult();

    /// <summary>
    /// Called when the view is shown, after it is made active.
    /// </summary>
    public virtual void OnDisplay() { }

    /// <summary>
    /// Called by the stack just before the closed view is destroyed.
    /// </summary>
    public virtual void WillDestroy() { }

    public virtual bool BlocksSwiping() {
        return true;
    }

    public IEnumerator Display(ViewStack stack) {
        _stack = stack;
        // A view closed before its turn came is handed straight back to its stack.
        if (_done) {
            stack.OnClosed(this);
            yield break;
        }
        gameObject.SetActive(true);
        OnDisplay();
        stack.Manager.LimitInputToDialogs(true);
        stack.Manager.ClickAnywhereToClose(true);
        yield return stack.Manager.AnimateIn(this);
    }

    public IEnumerator Hide() {
        yield return _stack.Manager.AnimateOut(this);
        gameObject.SetActive(false);
    }

    public void Close() {
        if (_done) { return; }
        if (_stack == null) {
            // Never shown: it is still waiting in a queued stack, which drops destroyed views.
            _done = true;
            Destroy(gameObject);
        }
        else if (!gameObject.activeInHierarchy) {
            // Hidden beneath a pushed view: nothing to animate.
            _done = true;
            _stack.OnClosed(this);
        }
        else {
            StartCoroutine(CloseCo());
        }
    }

    private IEnumerator CloseCo() {
        yield return _stack.Manager.AnimateOut(this);
        _done = true;
        _stack.OnClosed(this);
    }
}
