/*
 * Drives one coroutine on a test script through the BaseScript waiting helpers: it waits on an
 * AsyncRoutine, runs two routines side by side, then waits on an op and a condition, and logs at
 * each stage. The test runs 45 frames, finishes the op, then runs 10 more, and checks the log
 * order and the frame counts.
 */
using System.Collections;
using System.Collections.Generic;
using ClientSDK.Renrevel;
using UnityEngine;
using Xunit;

public class BaseScriptTests : EngineTest
{
    private class Script : BaseScript
    {
    }

    /// <summary>
    /// A hand-made IAsyncOp. Nothing completes it except the test setting Done between the two
    /// batches of frames.
    /// </summary>
    private class Op : IAsyncOp
    {
        public bool Done { get; set; }
    }

    [Fact]
    public void BaseScriptWaitsAndAsyncRoutineKeepsTheLastValue()
    {
        var script = new GameObject("Script").AddComponent<Script>();
        var op = new Op();
        var log = new List<string>();
        IEnumerator Values()
        {
            yield return "first";
            yield return new WaitForSeconds(0.5f);
            // The null after "last" must not replace it: the assert expects Value to be "last".
            yield return "last";
            yield return null;
        }
        IEnumerator Count(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
            log.Add("counted " + frames);
        }
        var values = new AsyncRoutine<string>(Values());
        IEnumerator Sequence()
        {
            yield return script.StartAndWaitFor(values);
            log.Add(values.Value + " " + Time.frameCount);
            int start = Time.frameCount;
            // The 3-frame routine logs before the 5-frame one. The assert expects the parallel
            // wait to span 6 frames in total.
            yield return script.StartAndWaitForParallelExecution(new List<IEnumerator> { Count(5), Count(3) }, 0, 0);
            log.Add("parallel " + (Time.frameCount - start));
            yield return script.WaitFor(op);
            yield return script.WaitUntil(() => Time.frameCount >= 50);
            log.Add("done " + Time.frameCount);
        }
        script.StartCoroutine(Sequence());
        EngineLoop.Frames(45);
        // Done is set only after frame 45, so WaitFor(op) holds the sequence at least that long.
        // The WaitUntil then lets it through at frame 50, inside the last 10 frames.
        op.Done = true;
        EngineLoop.Frames(10);

        Assert.Equal(new[] { "last 33", "counted 3", "counted 5", "parallel 6", "done 50" }, log);
    }
}
