/*
 * Checks that EngineLoop runs Unity's frame loop in Unity's order. The MonoBehaviours below log
 * each message or coroutine step they receive, and each test steps frames and compares the log
 * with the frame in which each step should happen. The timings assume 60 frames per simulated
 * second, which the first test's clock check confirms. The tests also check when the effects of
 * Build, LoadLevel and Destroy land.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FrameLoopTests : EngineTest
{
    /// <summary>
    /// Logs its messages and coroutine steps in order. Update logs only once, so the whole log can
    /// be compared as one string.
    /// </summary>
    private class Waiter : MonoSingleton<Waiter>
    {
        public string Log = "";

        private void Awake() { Log += "awake "; }

        /// <summary>
        /// Two waits in a row: the first is on game time, which pausing stops, and the second goes
        /// through WaitForTime on real time, which goes on while paused.
        /// </summary>
        private IEnumerator Start()
        {
            Log += "start ";
            yield return new WaitForSeconds(1f);
            Log += "waited ";
            yield return WaitForTime.Seconds(0.5f);
            Log += "real ";
        }

        private void Update() { if (!Log.Contains("update")) Log += "update "; }
    }

    /// <summary>
    /// Appends the name of every message it receives, so a test can compare the exact call order.
    /// Setting is read in Awake to show whether a field set during Build is already in place.
    /// </summary>
    private class Recorder : MonoBehaviour
    {
        public string Setting;
        public List<string> Calls = new List<string>();

        private void Awake() { Calls.Add("Awake " + Setting); }
        private void OnEnable() { Calls.Add("OnEnable"); }
        private void Start() { Calls.Add("Start"); }
        private void Update() { Calls.Add("Update"); }
        private void LateUpdate() { Calls.Add("LateUpdate"); }
        private void OnDisable() { Calls.Add("OnDisable"); }
        private void OnDestroy() { Calls.Add("OnDestroy"); }
        private void Ping() { Calls.Add("Ping"); }
    }

    [Fact]
    public void MonoSingletonCoroutinesAndTimerRunThroughTheFrameLoop()
    {
        // Instance creates the object on first use, and Awake runs at once, before any frame.
        var waiter = Waiter.Instance;
        var clock = Timer.ui;
        Assert.Same(waiter, Waiter.Instance);
        Assert.Equal("awake ", waiter.Log);

        EngineLoop.Frame();
        Assert.Equal("awake start update ", waiter.Log);
        // Frame one started the one-second wait. It is still pending after frame 60 and has ended
        // by frame 62.
        EngineLoop.Frames(59);
        Assert.DoesNotContain("waited", waiter.Log);
        EngineLoop.Frames(2);
        Assert.EndsWith("waited ", waiter.Log);

        // Pausing the game timer stops game time; waits on real time go on.
        Timer.game.PushPaused();
        // The 0.5-second real-time wait needs 30 frames, so 32 frames finish it while game time
        // stands still.
        EngineLoop.Frames(32);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Timer.game.IsPaused());
        Assert.EndsWith("real ", waiter.Log);
        // The ui clock has counted every frame so far, paused or not: 1 + 59 + 2 + 32 = 94 frames
        // of 1/60 second.
        Assert.Equal(94 / 60f, clock.time, 3);

        Object.Destroy(waiter.gameObject);
        EngineLoop.Frame();
        // Once the destroy lands at frame end, Instance makes a new Waiter.
        Assert.NotSame(waiter, Waiter.Instance);
    }

    [Fact]
    public void MessagesRunInUnityOrderWithSceneFieldsSetBeforeAwake()
    {
        Recorder recorder = null;
        // Fields set inside the Build callback are in place when Awake runs, which the "Awake set"
        // entry shows.
        EngineLoop.Build(() =>
        {
            recorder = new GameObject("Recorder").AddComponent<Recorder>();
            recorder.Setting = "set";
        });
        EngineLoop.Frame();
        recorder.gameObject.SetActive(false);
        EngineLoop.Frame();
        recorder.gameObject.SetActive(true);

        Assert.Equal(new[] { "Awake set", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnEnable" }, recorder.Calls);
    }

    [Fact]
    public void DestroyTakesEffectAtEndOfFrameThenTheObjectEqualsNull()
    {
        var recorder = new GameObject("Recorder").AddComponent<Recorder>();
        var child = new GameObject("Child");
        child.transform.parent = recorder.transform;
        int ticks = 0;
        recorder.StartCoroutine(Forever(() => ticks++));

        Object.Destroy(recorder.gameObject);
        // Destroy is deferred: the object still compares unequal to null until the frame ends.
        Assert.True(recorder != null);
        EngineLoop.Frame();

        Assert.True(recorder == null);
        // Destroying the parent takes its child with it.
        Assert.False(child);
        Assert.Null(GameObject.Find("Recorder"));
        Assert.Equal("OnDestroy", recorder.Calls.Last());
        EngineLoop.Frames(2);
        // The coroutine ticked once when started and once in the frame of the destroy. The two
        // frames after that add no ticks, because the coroutine stopped with its object.
        Assert.Equal(2, ticks);
    }

    private static IEnumerator Forever(System.Action tick)
    {
        while (true)
        {
            tick();
            yield return null;
        }
    }

    [Fact]
    public void NestedRoutinesAndWaitedCoroutinesResumeInTheRightFrame()
    {
        var recorder = new GameObject("Recorder").AddComponent<Recorder>();
        var steps = new List<string>();
        IEnumerator Inner()
        {
            yield return null;
            steps.Add("inner " + Time.frameCount);
        }
        IEnumerator Outer()
        {
            // Yielding an IEnumerator runs it nested, so Inner resumes in frame 1 and Outer goes
            // on in that same frame. Yielding a started coroutine resumes Outer in the frame where
            // that coroutine ends, frame 2. WaitForEndOfFrame resumes after that frame's
            // LateUpdate, which is the second one.
            yield return Inner();
            steps.Add("outer " + Time.frameCount);
            yield return recorder.StartCoroutine(Inner());
            steps.Add("waited " + Time.frameCount);
            yield return new WaitForEndOfFrame();
            steps.Add("end " + recorder.Calls.Count(c => c == "LateUpdate"));
        }
        recorder.StartCoroutine(Outer());
        // A first Ping at 0.05 s and then one every 0.1 s gives calls at 0.05, 0.15, 0.25, 0.35
        // and 0.45 within 30 frames (0.5 s). After CancelInvoke, the next 30 frames add none, so
        // the count is 5.
        recorder.InvokeRepeating("Ping", 0.05f, 0.1f);
        EngineLoop.Frames(30);
        recorder.CancelInvoke("Ping");
        EngineLoop.Frames(30);

        Assert.Equal(new[] { "inner 1", "outer 1", "inner 2", "waited 2", "end 2" }, steps);
        Assert.Equal(5, recorder.Calls.Count(c => c == "Ping"));
    }

    [Fact]
    public void LoadLevelKeepsDontDestroyOnLoadObjectsAndSendsOnLevelWasLoaded()
    {
        var prefab = new GameObject("Zombie");
        Object.DontDestroyOnLoad(prefab);
        var scenery = new GameObject("Scenery");
        ObjectPool pool = null;
        EngineLoop.Build(() =>
        {
            pool = new GameObject("Pool").AddComponent<ObjectPool>();
            pool.Groups[0].AsyncLoad = false;
            pool.Groups[0].Items = new[] { new ObjectPool.PoolTriggerGroupItem { Prefab = prefab, PreloadAmount = 2, SizeLimit = 2 } };
        });
        // Trigger preloads two pooled copies and Instantiate takes one out, which leaves one copy
        // as the pool's child.
        pool.Trigger("Default");
        var zombie = pool.Instantiate("Zombie", null, new Vector3(1f, 0f, 0f));
        Assert.Equal(1, pool.transform.childCount);
        int built = 0;
        EngineLoop.RegisterScene("Next", 2, () => built++);

        // The load waits for the next frame, so the scenery is still alive right after the call.
        Application.LoadLevel("Next");
        Assert.True(scenery);
        EngineLoop.Frame();

        Assert.Equal(1, built);
        Assert.Equal("Next", Application.loadedLevelName);
        Assert.True(pool && prefab);
        // The new scene kept the pool and the DontDestroyOnLoad prefab, but dropped the scenery,
        // the spawned zombie and the pool's remaining child.
        Assert.False(scenery || zombie);
        Assert.Equal(0, pool.transform.childCount);
    }
}
