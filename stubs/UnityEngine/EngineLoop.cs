// Part of the engine stand-in (not a Unity API): the frame loop that the Player and the tests drive.
// It holds the scene's objects and runs, each frame: Start for new behaviours, FixedUpdate and the
// physics step, Update, Invoke, coroutines, Animators, LateUpdate, end-of-frame coroutines, the Destroy
// calls of the frame and a pending Application.LoadLevel. Time is simulated: each frame advances it by the delta it is given. Call it
// from one main thread; other threads may hand work to that thread with Post.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>The frame time at 60 frames a second.</summary>
        public const float FrameTime = 1f / 60f;

        private sealed class Scene
        {
            public int Index;
            public Action Build;
        }

        private sealed class Invocation
        {
            public MonoBehaviour Owner;
            public string MethodName;
            public float Time;
            public float RepeatRate;
            public bool Cancelled;
        }

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Invocation> s_invokes = new List<Invocation>();
        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> s_timedDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Scene> s_scenes = new Dictionary<string, Scene>();
        private static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
        private static int s_deferAwake;
        private static bool s_endOfFrame;
        private static string s_pendingLevel;
        private static AsyncOperation s_pendingOperation;
        private static float s_fixedTime;

        /// <summary>The thread that runs the frames; Unity's log callback only hears that thread.</summary>
        internal static Thread MainThread { get; private set; }

        // ---------------------------------------------------------------- the driver

        /// <summary>The scene builder hook: Application.LoadLevel(name) calls build (its objects' Awake waits until it returns) and sends OnLevelWasLoaded(index).</summary>
        public static void RegisterScene(string name, int index, Action build)
        {
            s_scenes[name] = new Scene { Index = index, Build = build };
        }

        /// <summary>Queues an action to run on the main thread at the start of the next frame; safe from any thread.</summary>
        public static void Post(Action action)
        {
            s_posted.Enqueue(action);
        }

        /// <summary>Runs build with Awake held back, as when a scene loads: the objects it makes get their fields set first, then Awake and OnEnable run.</summary>
        public static void Build(Action build)
        {
            s_deferAwake++;
            try
            {
                build();
            }
            finally
            {
                if (--s_deferAwake == 0)
                {
                    foreach (var behaviour in s_behaviours.ToArray())
                    {
                        if (!behaviour.m_awoken && !behaviour.m_destroyed && behaviour.m_gameObject.activeInHierarchy)
                        {
                            Awaken(behaviour);
                        }
                    }
                }
            }
        }

        /// <summary>Runs one frame that lasts delta seconds (unscaled).</summary>
        public static void Frame(float delta = FrameTime)
        {
            MainThread = Thread.CurrentThread;
            Action posted;
            while (s_posted.TryDequeue(out posted))
            {
                Guard(posted);
            }
            Time.BeginFrame(delta);
            Input.BeginFrame();
            RunStarts();

            float frameDelta = Time.deltaTime;
            while (s_fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                s_fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                SendToRunning("FixedUpdate");
                Physics.Step();
                Resume(c => c.m_wait is WaitForFixedUpdate);
            }
            Time.deltaTime = frameDelta;

            SendToRunning("Update");
            RunInvokes();
            Resume(IsReady);
            for (int i = s_timedDestroys.Count - 1; i >= 0; i--)
            {
                if (s_timedDestroys[i].Value <= Time.time)
                {
                    ScheduleDestroy(s_timedDestroys[i].Key, 0f);
                    s_timedDestroys.RemoveAt(i);
                }
            }
            Animator.UpdateAll(Time.deltaTime);
            SendToRunning("LateUpdate");

            s_endOfFrame = true;
            try
            {
                Resume(c => c.m_wait is WaitForEndOfFrame && c.m_readyFrame <= Time.frameCount);
                DestroyQueued();
                if (s_pendingLevel != null)
                {
                    LoadPendingLevel();
                    DestroyQueued();
                }
            }
            finally
            {
                s_endOfFrame = false;
            }
            s_objects.RemoveAll(go => go.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
            s_invokes.RemoveAll(i => i.Cancelled);
        }

        private static void DestroyQueued()
        {
            while (s_destroyQueue.Count > 0)
            {
                var obj = s_destroyQueue[0];
                s_destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        public static void Frames(int count, float delta = FrameTime)
        {
            for (int i = 0; i < count; i++)
            {
                Frame(delta);
            }
        }

        /// <summary>
        /// Runs frames until the condition holds (true) or the given seconds have passed (false). In real time
        /// it holds 60 frames a second and feeds each frame the time that really passed, as a player does.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float seconds, bool realTime = false)
        {
            var clock = Stopwatch.StartNew();
            double last = 0, next = 0;
            float elapsed = 0f;
            while (!condition())
            {
                if (elapsed >= seconds)
                {
                    return false;
                }
                float delta = FrameTime;
                if (realTime)
                {
                    next = Math.Max(next + FrameTime, clock.Elapsed.TotalSeconds - 0.25);
                    double wait = next - clock.Elapsed.TotalSeconds;
                    if (wait > 0)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(wait));
                    }
                    double now = clock.Elapsed.TotalSeconds;
                    delta = (float)(now - last);
                    last = now;
                }
                Frame(delta);
                elapsed += delta;
            }
            return true;
        }

        /// <summary>Sends OnApplicationPause(paused) to every behaviour, as when the player goes to the background and back.</summary>
        public static void Pause(bool paused)
        {
            SendToAll("OnApplicationPause", paused);
        }

        /// <summary>Sends OnApplicationQuit and saves PlayerPrefs, as Unity does when the player ends.</summary>
        public static void Quit()
        {
            SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        /// <summary>Destroys every object (with its OnDestroy), drops coroutines, invokes, scenes and queued work, and resets time, so a test starts clean.</summary>
        public static void Reset()
        {
            foreach (var go in s_objects.ToArray())
            {
                if (!go.m_destroyed && go.transform.m_parent is null)
                {
                    DestroyNow(go);
                }
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroyQueue.Clear();
            s_timedDestroys.Clear();
            s_scenes.Clear();
            Action dropped;
            while (s_posted.TryDequeue(out dropped))
            {
            }
            s_deferAwake = 0;
            s_pendingLevel = null;
            s_pendingOperation = null;
            s_fixedTime = 0f;
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            Application.Reset();
            PlayerPrefs.Unload();
        }

        // ---------------------------------------------------------------- scene and objects

        internal static IEnumerable<GameObject> Objects()
        {
            foreach (var go in s_objects.ToArray())
            {
                if (!go.m_destroyed)
                {
                    yield return go;
                }
            }
        }

        internal static List<Object> FindAll(Type type)
        {
            var found = new List<Object>();
            foreach (var go in Objects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (var component in go.m_components)
                {
                    if (type.IsInstanceOfType(component) && !component.m_destroyed)
                    {
                        found.Add(component);
                    }
                }
            }
            return found;
        }

        /// <summary>Puts an object tree built outside the scene into it; its behaviours wake unless a Build is running.</summary>
        internal static void AddToScene(GameObject root)
        {
            var added = new List<MonoBehaviour>();
            AddTree(root, added);
            if (s_deferAwake == 0)
            {
                foreach (var behaviour in added)
                {
                    if (!behaviour.m_awoken && !behaviour.m_destroyed && behaviour.m_gameObject.activeInHierarchy)
                    {
                        Awaken(behaviour);
                    }
                }
            }
        }

        private static void AddTree(GameObject go, List<MonoBehaviour> added)
        {
            go.m_inScene = true;
            s_objects.Add(go);
            foreach (var component in go.m_components)
            {
                var behaviour = component as MonoBehaviour;
                if (!(behaviour is null))
                {
                    s_behaviours.Add(behaviour);
                    added.Add(behaviour);
                }
            }
            foreach (var child in go.transform.m_children)
            {
                AddTree(child.m_gameObject, added);
            }
        }

        internal static void AddToScene(Component component)
        {
            var behaviour = component as MonoBehaviour;
            if (!(behaviour is null))
            {
                s_behaviours.Add(behaviour);
                if (s_deferAwake == 0 && component.m_gameObject.activeInHierarchy)
                {
                    Awaken(behaviour);
                }
            }
        }

        private static void Awaken(MonoBehaviour behaviour)
        {
            behaviour.m_awoken = true;
            Messages.Send(behaviour, "Awake", null);
            if (behaviour.m_enabled && !behaviour.m_destroyed && behaviour.m_gameObject.activeInHierarchy)
            {
                Messages.Send(behaviour, "OnEnable", null);
            }
        }

        /// <summary>The object's active-in-hierarchy state flipped: wake, enable or disable its behaviours and those of its active children.</summary>
        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var component in go.m_components.ToArray())
            {
                var behaviour = component as MonoBehaviour;
                if (behaviour is null || behaviour.m_destroyed)
                {
                    continue;
                }
                if (active && !behaviour.m_awoken)
                {
                    if (s_deferAwake == 0)
                    {
                        Awaken(behaviour);
                    }
                }
                else if (behaviour.m_awoken && behaviour.m_enabled)
                {
                    Messages.Send(behaviour, active ? "OnEnable" : "OnDisable", null);
                }
                if (!active)
                {
                    StopCoroutines(behaviour, c => true);
                }
            }
            foreach (var child in go.transform.m_children.ToArray())
            {
                if (child.m_gameObject.m_activeSelf)
                {
                    ActiveChanged(child.m_gameObject, active);
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            var mono = behaviour as MonoBehaviour;
            if (!(mono is null) && mono.m_awoken && mono.m_gameObject.m_inScene && mono.m_gameObject.activeInHierarchy)
            {
                Messages.Send(mono, mono.m_enabled ? "OnEnable" : "OnDisable", null);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay > 0f)
            {
                s_timedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
            }
            else if (!s_destroyQueue.Contains(obj))
            {
                s_destroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed)
            {
                return;
            }
            var go = obj as GameObject;
            var component = obj as Component;
            if (!(go is null))
            {
                DestroyTree(go);
                var parent = go.transform.m_parent;
                if (!(parent is null))
                {
                    parent.m_children.Remove(go.transform);
                }
            }
            else if (component is Transform)
            {
                // This message is shorter than Unity's, which goes on to say that Destroy should
                // be called on the game object instead.
                Debug.LogError("Can't destroy Transform component of '" + component.name + "'.");
            }
            else if (!(component is null))
            {
                DestroyComponent(component);
                component.m_gameObject.m_components.Remove(component);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.m_children.ToArray())
            {
                DestroyTree(child.m_gameObject);
            }
            foreach (var component in go.m_components.ToArray())
            {
                DestroyComponent(component);
            }
            go.m_destroyed = true;
        }

        private static void DestroyComponent(Component component)
        {
            var behaviour = component as MonoBehaviour;
            if (!(behaviour is null) && behaviour.m_awoken && !behaviour.m_destroyed)
            {
                if (behaviour.m_enabled && behaviour.m_gameObject.activeInHierarchy)
                {
                    Messages.Send(behaviour, "OnDisable", null);
                }
                Messages.Send(behaviour, "OnDestroy", null);
            }
            component.m_destroyed = true;
            if (!(behaviour is null))
            {
                StopCoroutines(behaviour, c => true);
                CancelInvoke(behaviour, null);
            }
        }

        internal static AsyncOperation LoadLevel(string name)
        {
            s_pendingLevel = name;
            s_pendingOperation = new AsyncOperation();
            return s_pendingOperation;
        }

        private static void LoadPendingLevel()
        {
            var name = s_pendingLevel;
            var operation = s_pendingOperation;
            s_pendingLevel = null;
            Scene scene;
            if (!s_scenes.TryGetValue(name, out scene))
            {
                // A name with no builder from RegisterScene only logs this error: the current
                // scene stays and the returned operation never reports isDone. Unity looks the
                // name up in the build settings instead.
                Debug.LogError("Level '" + name + "' couldn't be loaded because no scene builder is registered for it.");
                return;
            }
            foreach (var go in Objects())
            {
                if (go.transform.m_parent is null && !go.m_persistent)
                {
                    DestroyNow(go);
                }
            }
            Application.SetLoadedLevel(name);
            Time.LevelLoaded();
            Build(() => Guard(scene.Build));
            SendToAll("OnLevelWasLoaded", scene.Index);
            operation.isDone = true;
        }

        // ---------------------------------------------------------------- messages

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var behaviour in s_behaviours.ToArray())
                {
                    if (behaviour.m_awoken && !behaviour.m_started && behaviour.m_enabled && !behaviour.m_destroyed && behaviour.m_gameObject.activeInHierarchy)
                    {
                        behaviour.m_started = true;
                        any = true;
                        Messages.Send(behaviour, "Start", null);
                    }
                }
            }
        }

        /// <summary>Sends a per-frame message to the started, enabled behaviours of active objects.</summary>
        private static void SendToRunning(string message)
        {
            foreach (var behaviour in s_behaviours.ToArray())
            {
                if (behaviour.m_started && behaviour.m_enabled && !behaviour.m_destroyed && behaviour.m_gameObject.activeInHierarchy)
                {
                    Messages.Send(behaviour, message, null);
                }
            }
        }

        private static void SendToAll(string message, object value)
        {
            foreach (var behaviour in s_behaviours.ToArray())
            {
                if (behaviour.m_awoken && !behaviour.m_destroyed && behaviour.m_gameObject.activeInHierarchy)
                {
                    Messages.Send(behaviour, message, value);
                }
            }
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---------------------------------------------------------------- invoke

        internal static void Invoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            s_invokes.Add(new Invocation { Owner = owner, MethodName = methodName, Time = Time.time + time, RepeatRate = repeatRate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string methodName)
        {
            foreach (var invocation in s_invokes)
            {
                if (ReferenceEquals(invocation.Owner, owner) && (methodName == null || invocation.MethodName == methodName))
                {
                    invocation.Cancelled = true;
                }
            }
        }

        private static void RunInvokes()
        {
            foreach (var invocation in s_invokes.ToArray())
            {
                if (invocation.Cancelled || invocation.Time > Time.time)
                {
                    continue;
                }
                if (invocation.RepeatRate > 0f)
                {
                    invocation.Time += invocation.RepeatRate;
                }
                else
                {
                    invocation.Cancelled = true;
                }
                if (!Messages.Send(invocation.Owner, invocation.MethodName, null))
                {
                    Debug.LogError("Trying to Invoke method: " + invocation.Owner.GetType().Name + "." + invocation.MethodName + " couldn't be called.");
                }
            }
        }

        // ---------------------------------------------------------------- coroutines

        internal static void Start(Coroutine coroutine)
        {
            s_coroutines.Add(coroutine);
            Step(coroutine);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (var coroutine in s_coroutines.ToArray())
            {
                if (!coroutine.m_done && ReferenceEquals(coroutine.m_owner, owner) && which(coroutine))
                {
                    Finish(coroutine, false);
                }
            }
        }

        private static bool IsReady(Coroutine coroutine)
        {
            if (coroutine.m_readyFrame > Time.frameCount)
            {
                return false;
            }
            var wait = coroutine.m_wait;
            if (wait is WaitForSeconds)
            {
                return Time.time >= coroutine.m_readyTime;
            }
            if (wait is AsyncOperation)
            {
                return ((AsyncOperation)wait).isDone;
            }
            return !(wait is WaitForEndOfFrame || wait is WaitForFixedUpdate || wait is Coroutine);
        }

        private static void Resume(Predicate<Coroutine> ready)
        {
            foreach (var coroutine in s_coroutines.ToArray())
            {
                if (!coroutine.m_done && ready(coroutine))
                {
                    Step(coroutine);
                }
            }
        }

        /// <summary>
        /// Runs the coroutine to its next yield. A yielded IEnumerator runs nested, to its end, before the
        /// routine goes on; a yielded Coroutine is waited for; any other object waits for the next frame.
        /// </summary>
        private static void Step(Coroutine coroutine)
        {
            while (!coroutine.m_done)
            {
                var owner = coroutine.m_owner;
                if (owner.m_destroyed || !owner.m_gameObject.activeInHierarchy)
                {
                    Finish(coroutine, false);
                    return;
                }
                var routine = coroutine.m_stack.Peek();
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(coroutine, false);
                    return;
                }
                if (coroutine.m_done)
                {
                    return;
                }
                if (!more)
                {
                    coroutine.m_stack.Pop();
                    if (coroutine.m_stack.Count == 0)
                    {
                        Finish(coroutine, true);
                        return;
                    }
                    continue;
                }
                var yielded = routine.Current;
                var nested = yielded as IEnumerator;
                if (nested != null)
                {
                    coroutine.m_stack.Push(nested);
                    continue;
                }
                coroutine.m_wait = yielded;
                var other = yielded as Coroutine;
                if (other != null)
                {
                    if (other.m_done || other == coroutine)
                    {
                        continue;
                    }
                    other.m_waiters.Add(coroutine);
                    return;
                }
                coroutine.m_readyFrame = Time.frameCount + (yielded is WaitForEndOfFrame && !s_endOfFrame ? 0 : 1);
                var seconds = yielded as WaitForSeconds;
                if (seconds != null)
                {
                    coroutine.m_readyTime = Time.time + seconds.m_seconds;
                }
                return;
            }
        }

        /// <summary>
        /// Ends the coroutine. Only one that ran to its end resumes the coroutines waiting on it: one
        /// stopped, left with its object, or ended by an exception leaves them waiting, as in Unity.
        /// </summary>
        private static void Finish(Coroutine coroutine, bool completed)
        {
            coroutine.m_done = true;
            coroutine.m_stack.Clear();
            foreach (var waiter in coroutine.m_waiters.ToArray())
            {
                if (completed && !waiter.m_done && waiter.m_wait == coroutine)
                {
                    Step(waiter);
                }
            }
            coroutine.m_waiters.Clear();
        }
    }
}
