/*
 * Holds an ordered list of views in which index 0 is the top, shown view. AddView instantiates a
 * view's prefab, configures it and parks it inactive at the front. Begin displays the top and
 * marks the stack initialized, and OnClosed destroys a closed view and displays the next one. Done
 * turns true once begun and empty, which ViewManager waits for before destroying the stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ClientSDK.Renrevel;
using ClientSDK.Utils;

using UnityEngine;

public class ViewStack : BaseScript, IAsyncOp {

    private ViewManager _manager;
    private List<BaseViewAbstract> _dialogs;
    private bool _initialized;

    public bool Initialized { 
        get { return _initialized; }
    }

    public bool Done { 
        get { return _initialized && _dialogs.Count == 0; }
    }

    public BaseViewAbstract Current { 
        get {  return _dialogs.Count > 0 ? _dialogs[0] : null; }
    }

    public ViewManager Manager {
        get { return _manager; }
        // Set-once: later assignments are ignored.
        set { if (_manager == null) { _manager = value; } }
    }

    public void Awake() {
        _dialogs = new List<BaseViewAbstract>();
    }

    public BaseView<TInputData, TOutputData> AddView<TInputData, TOutputData>
                                                     (ViewEnum type, TInputData data)
    {
        // The view's System must equal the manager's runtime type name, such as "DialogManager",
        // or the view is refused.
        if (type.System != _manager.GetType().ToString()) {
            Logger.LogError("Attempting to display view meant for system [" +
                             type.System + "] in system [" + _manager.GetType().ToString()
                             + "]");
            return null;
        }

        GameObject prefab = Manager.GetDialogPrefab(type.Value);
        if (prefab == null) {
            Logger.LogError("View not found [" + type.Value + "]");
            return null;
        }
        GameObject go = (GameObject)Instantiate(prefab);
        DontDestroyOnLoad(go);
        // Parented beside the stack under the manager, not under the stack itself.
        go.transform.parent = transform.parent;
        go.transform.localPosition = Vector3.zero;

        BaseView<TInputData, TOutputData> dialog = go.
            GetComponent<BaseView<TInputData, TOutputData>>();
        
        if (dialog == null) {
            Logger.LogError("BaseView component not found for view [" 
                            + type.Value + "]");
            Destroy(go);
            return null;
        }
        // Configure errors are logged, but the view is still added.
        try {
            dialog.Configure(data);
        } catch (Exception e) {
            Debug.LogException(e);
        }
        dialog.gameObject.SetActive(false);
        _dialogs.Insert(0, dialog);

        return dialog;
    }

    public void Push<TInputData,TOutputData>(ViewEnum viewType, TInputData data,
                                             Action<TOutputData> callback, bool closeCurrent)
    {
        StartCoroutine(PushCo<TInputData,TOutputData>(viewType, data, callback, closeCurrent));
    }

    public IEnumerator PushCo<TInputData,TOutputData>(ViewEnum viewType, TInputData data, 
                                          Action<TOutputData> callback, bool closeCurrent)
    {
        // Captured before AddView, which puts the new view at index 0; throws if the stack is
        // empty.
        BaseViewAbstract current = _dialogs[0];
        BaseViewAbstract dialog = AddView<TInputData,TOutputData>(viewType, data);

        if (closeCurrent) {
            current.Close();
        }
        // A view that could not be added leaves the current one showing.
        else if (dialog != null) {
            yield return StartCoroutine(current.Hide());
            yield return StartCoroutine(dialog.Display(this));

            if (callback != null) {
                while (!dialog.Done) { yield return null; }
                var result = (TOutputData)dialog.GetResult();

                // Waits until the old view is top again, removed from the list or active; the
                // callback then runs only if it is still active.
                while (Current != current && _dialogs.Contains(current) && 
                       !current.gameObject.activeSelf) {
                    yield return null;
                }

                // dialog could have been destroyed somewhere in there
                if (current != null && current.gameObject != null && current.gameObject.activeSelf) {
                    callback(result);
                }
            }
        }
    }

    public void OnClosed(BaseViewAbstract dialog) {
        _dialogs.Remove(dialog);
        dialog.WillDestroy();
        Destroy(dialog.gameObject);

        // After Begin, Done only means the list is empty, so the next remaining view is displayed
        // whenever one exists.
        if (!Done) { ShowNextView(); }
    }

    public void Begin() {
        ShowNextView();
        _initialized = true;
    }

    private void ShowNextView() {
        while (_dialogs.Count > 0) {
            BaseViewAbstract dialog = _dialogs[0];
            // Destroyed views compare equal to null under Unity's overloaded ==, so their entries
            // are dropped and the next one is tried.
            if (dialog != null && dialog.gameObject != null) {
                StartCoroutine(dialog.Display(this));
                break;
            } else {
                _dialogs.RemoveAt(0);
            }
        }
    }

    public void Clear() {
        if (!Done && _dialogs.Count > 0) {
            // Views below the top are destroyed directly, without WillDestroy; with 3 views,
            // indices 2 and 1 go and index 0 is closed.
            for (int i = _dialogs.Count - 1; i > 0; i--) {
                Destroy(_dialogs[i].gameObject);
            }
            _dialogs[0].Close(); // Last one closes
        }
    }

    public List<BaseViewAbstract> GetStackContents() {
        // Returns the live list, so changes made by callers alter the stack.
        return _dialogs;
    }
}
