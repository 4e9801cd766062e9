using System.Collections;

namespace ClientSDK.Renrevel {
  /// <summary>
  ///   Runs an inner routine as a coroutine and keeps its result: the last value of type T that the
  ///   routine yields (nulls skipped). Every yield, nested routines and waits included, is passed on
  ///   to the coroutine runner, so the routine waits as it would on its own.
  /// </summary>
  public class AsyncRoutine<T> : IEnumerator {
    private readonly IEnumerator _routine;

    public AsyncRoutine(IEnumerator routine) {
      _routine = routine;
    }

    /// <summary>
    ///   The last T yielded so far; default(T) until one is.
    /// </summary>
    public T Value { get; private set; }

    public object Current {
      get {
        return _routine.Current;
      }
    }

    public bool MoveNext() {
      if (!_routine.MoveNext()) {
        return false;
      }
      if (_routine.Current is T) {
        Value = (T)_routine.Current;
      }
      return true;
    }

    public void Reset() {
      _routine.Reset();
    }
  }
}
