using ClientSDK.Renrevel;

using UnityEngine;

/// <summary>
/// What ViewManager.Display hands back: yield Routine to wait until the view has closed, then read
/// its result from Output.
/// </summary>
public class ViewTracker<TInputData, TOutputData> {

    private readonly AsyncRoutine<TOutputData> _routine;
    private readonly Coroutine _coroutine;

    public ViewTracker(BaseView<TInputData, TOutputData> view, AsyncRoutine<TOutputData> routine,
                       Coroutine coroutine)
    {
        _routine = routine;
        _coroutine = coroutine;
    }

    /// <summary>
    /// The running coroutine that tracks the view; it ends once the view's result is in.
    /// </summary>
    public Coroutine Routine {
        get { return _coroutine; }
    }

    public TOutputData Output {
        get { return _routine.Value; }
    }
}
