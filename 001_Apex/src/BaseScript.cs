using System;
using System.Collections;
using System.Collections.Generic;
using ClientSDK.Renrevel;
using UnityEngine;

/// <summary>
/// MonoBehaviour with the waits that coroutines use: on an operation, on another routine, on a group
/// of routines and on a condition. Each returns something to yield.
/// </summary>
public class BaseScript : MonoBehaviour
{
    /// <summary>
    /// Waits until the operation is Done.
    /// </summary>
    public IEnumerator WaitFor(IAsyncOp op)
    {
        while (!op.Done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Starts the routine as a coroutine of this script; yielding the result waits until it ends.
    /// </summary>
    public Coroutine StartAndWaitFor(IEnumerator routine)
    {
        return StartCoroutine(routine);
    }

    /// <summary>
    /// Runs the routines side by side, at most maxConcurrent at a time (zero or less: all at once), and
    /// waits until every one has ended or timeoutMS milliseconds have passed (zero or less: no limit).
    /// Routines still running at the timeout go on by themselves.
    /// </summary>
    public IEnumerator StartAndWaitForParallelExecution(List<IEnumerator> routines, int maxConcurrent, int timeoutMS)
    {
        var start = Time.realtimeSinceStartup;
        var pending = new Queue<IEnumerator>(routines);
        int running = 0;
        while (pending.Count > 0 || running > 0)
        {
            while (pending.Count > 0 && (maxConcurrent <= 0 || running < maxConcurrent))
            {
                running++;
                StartCoroutine(RunThen(pending.Dequeue(), () => running--));
            }
            if (timeoutMS > 0 && (Time.realtimeSinceStartup - start) * 1000f > timeoutMS)
            {
                yield break;
            }
            yield return null;
        }
    }

    private IEnumerator RunThen(IEnumerator routine, Action finished)
    {
        yield return routine;
        finished();
    }

    /// <summary>
    /// Waits until the condition holds (checked once a frame).
    /// </summary>
    public IEnumerator WaitUntil(Func<bool> condition)
    {
        while (!condition())
        {
            yield return null;
        }
    }
}
