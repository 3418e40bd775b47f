/*
 * Runs app-wide timing, pausing, scene changes and sign-in as a Nexus client. It keeps its own
 * clock, now, which stops while paused. Each Update advances that clock, publishes it to shaders
 * as global_DirectorTime, fires actions scheduled on it or on frame counts, then runs work queued
 * from other threads. A scene change loads the new scene additively and lets its Composer load,
 * then tears down the old Composer's scene, applies the new render settings, resumes and notifies
 * scene watchers. Pause and scene watchers live in owner-keyed notify lists, and a newly added
 * watcher is told the current state straight away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.VR;
using UnityEngine.SceneManagement;

[AddComponentMenu("Uber/Nexus/Director")]
public class Director : Nexus.Client<Director>
{
    public interface IPauseWatcher
    {
        void Pause(bool isPaused);
    }

    public interface ISceneWatcher
    {
        void OnChangeSceneFinished();
    }

    /// <summary>
    /// Scheduler clock in seconds that reads now, which is frozen while paused; an event offset
    /// resolves against now, and a due event calls Eval with its token.
    /// </summary>
    private class SchedulerClock : PeriodicEventScheduler<IAction<object>,float>.IClock
    {
        float PeriodicEventScheduler<IAction<object>,float>.IClock.Now { get { return self._now; } }
        float PeriodicEventScheduler<IAction<object>,float>.IClock.Period { get { return 1f; } }
        float PeriodicEventScheduler<IAction<object>,float>.IClock.GetEventTime(float index, float offset) { return index + offset; }
        float PeriodicEventScheduler<IAction<object>,float>.IClock.ResolveEventOffset(float eventOffset) { return self._now + eventOffset; }
        void PeriodicEventScheduler<IAction<object>,float>.IClock.NotifyAdjustment() { }
        void PeriodicEventScheduler<IAction<object>,float>.IClock.NotifyEvent(IAction<object> watcher, object token) { watcher.Eval(token); }
    }

    /// <summary>
    /// Same clock counted in Time.frameCount, which keeps counting while paused.
    /// </summary>
    private class FrameSchedulerClock : PeriodicEventScheduler<IAction<object>,int>.IClock
    {
        int PeriodicEventScheduler<IAction<object>,int>.IClock.Now { get { return Time.frameCount; } }
        int PeriodicEventScheduler<IAction<object>,int>.IClock.Period { get { return 1; } }
        int PeriodicEventScheduler<IAction<object>,int>.IClock.GetEventTime(int index, int offset) { return index + offset; }
        int PeriodicEventScheduler<IAction<object>,int>.IClock.ResolveEventOffset(int eventOffset) { return Time.frameCount + eventOffset; }
        void PeriodicEventScheduler<IAction<object>,int>.IClock.NotifyAdjustment() { }
        void PeriodicEventScheduler<IAction<object>,int>.IClock.NotifyEvent(IAction<object> watcher, object token) { watcher.Eval(token); }
    }

    public bool devMode = true;
    /// <summary>
    /// Reads as paused when no Director instance exists, and setting it then does nothing.
    /// </summary>
    public static bool isPaused { get { return self?._paused ?? true; } set { self?.Pause(value); } }
    private NotifyList<IPauseWatcher> _pauses = new NotifyList<IPauseWatcher>();
    private bool _paused = false;

    /// <summary>
    /// When Add returns true the watcher is told the current state at once, so it starts in sync.
    /// </summary>
    public void RegisterPause(Behaviour owner, IPauseWatcher watcher)
    {
        if (_pauses.Add(owner, watcher, this))
            watcher.Pause(_paused);
    }

    public void UnregisterPause(Behaviour owner)
    {
        _pauses.Remove(owner);
    }

    public void Pause(bool isPaused)
    {
        // A repeated call with the same state is ignored, so watchers are not told twice and the
        // paused span is not counted twice.
        if (_paused == isPaused)
            return;
        _paused = isPaused;
        if (isPaused)
        {
            _pauseTime = Time.time;
        }
        else
        {
            // Adding the paused span to the offset keeps now continuous: paused at 10 s and
            // resumed at 14 s, the offset grows by 4 and now carries on from where it stopped.
            _timeOffset += Time.time - _pauseTime;
            _pauseTime = 0f;
        }
        foreach (var watcher in _pauses)
            watcher.notify.Pause(isPaused);
    }

    [ContextMenu("Pause")]
    void EditorPause()
    {
        Pause(true);
    }

    [ContextMenu("Resume")]
    void EditorResume()
    {
        Pause(false);
    }

    bool _changingScenes = false;
    private NotifyList<ISceneWatcher> _sceneWatchers = new NotifyList<ISceneWatcher>();

    /// <summary>
    /// Returns false without starting anything while another change is running; otherwise the
    /// change runs as a coroutine over several frames.
    /// </summary>
    public bool ChangeSceneByName(string name, Behaviour owner, GameObject indicator = null, GameObject gate = null)
    {
        if (isChangingScenes)
            return false;

        StartCoroutine(CoChangeSceneByName(name, owner, indicator, gate));
        return true;
    }

    public void AddSceneWatcher<T>(T loadWatcher) where T : Behaviour, ISceneWatcher
    {
        if (_sceneWatchers.Add(loadWatcher, loadWatcher, this))
        {
            // During a change the watcher waits for the notification at the end; otherwise it is
            // told at once that the scene is ready.
            if (!_changingScenes)
                loadWatcher.OnChangeSceneFinished();
        }
    }

    public void RemoveSceneWatcher<T>(T loadWatcher) where T : Behaviour, ISceneWatcher
    {
        _sceneWatchers.Remove(loadWatcher);
    }

    public static bool isChangingScenes => self.Unwrap()?._changingScenes ?? false;

    /// <summary>
    /// The new scene is loaded and prepared before the old one is torn down, and a gate object, if
    /// given, holds the switch for as long as it stays active.
    /// </summary>
    IEnumerator CoChangeSceneByName(string name, Behaviour owner, GameObject indicator, GameObject gate)
    {
        _changingScenes = true;
        indicator.Unwrap()?.SetActive(true, this);
        yield return SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
        yield return null; // one extra frame for activation to occur
        var scene = SceneManager.GetSceneByName(name);
        // Each failure path hides the indicator and clears the flag, so a later change can still
        // start.
        if (!scene.isLoaded || !scene.IsValid())
        {
            Debug.LogError(string.Format("Director unable to change to scene {0}", name), this);
            indicator.Unwrap()?.SetActive(false, this);
            _changingScenes = false;
            yield break;
        }
        // The new scene needs a Composer at its root; it becomes curComposer only after the old
        // one has been unloaded.
        var newComposer = Walk.GetRoot<Composer>(scene);
        if (newComposer == null)
        {
            Debug.LogError(string.Format("Director unable to find composer in scene {0}", name), this);
            indicator.Unwrap()?.SetActive(false, this);
            _changingScenes = false;
            yield break;
        }
        yield return newComposer.LoadScene(devMode);
        indicator.Unwrap()?.SetActive(false, this);
        while (gate.Unwrap()?.activeInHierarchy ?? false)
            yield return null;
        // Teardown ends and unloads the old Composer, unloads its Unity scene, then frees unused
        // assets and collects garbage, one frame apart so each step can finish.
        if (curComposer != null)
        {
            curComposer.EndScene();
            curComposer.UnloadScene();
            SceneManager.UnloadScene(curComposer.gameObject.scene);
            yield return null; // one extra frame for unload to occur
            Resources.UnloadUnusedAssets();
            yield return null; // one extra frame for streaming tasks to release references
            GC.Collect();
            yield return null; // one extra frame to reclaim things
        }
        curComposer = newComposer;
        // Settings come from the new Composer, and the clock is resumed before BeginScene so the
        // scene starts unpaused.
        RefreshRenderSettings();
        Pause(false);
        newComposer.BeginScene();
        // The flag is cleared before notifying, so a watcher added from one of these callbacks is
        // told at once.
        _changingScenes = false;
        foreach (var watcher in _sceneWatchers)
        {
            watcher.notify.OnChangeSceneFinished();
        }
    }

    Composer curComposer;
    Coroutine scaleAdaptor;

    /// <summary>
    /// Stops any running auto-scale loop, then applies the current Composer's settings: render
    /// scale 1 and 60 fps when the Composer or its settings component is missing, and 60 fps for a
    /// negative targetFramerate.
    /// </summary>
    void RefreshRenderSettings()
    {
        if (scaleAdaptor != null)
        {
            StopCoroutine(scaleAdaptor);
            scaleAdaptor = null;
        }
        var renderSettings = curComposer?.GetComponent<DirectorRenderSettings>();
        VRSettings.renderScale = renderSettings?.renderScale ?? 1f;
        var targetFrameRate = renderSettings?.targetFramerate ?? -1;
        Application.targetFrameRate = targetFrameRate < 0 ? 60 : targetFrameRate;
        if (renderSettings?.autoScale ?? false)
            scaleAdaptor = StartCoroutine(AutoAdjustScale());
    }

    /// <summary>
    /// Each cycle samples about 5 s of unscaled frame times, estimates a typical fps from frames
    /// near the median, and steps the VR viewport scale down 10% below 50 fps (never under 0.7) or
    /// up 10% above 55 fps (never over 1).
    /// </summary>
    IEnumerator AutoAdjustScale()
    {
        var frameTimeBuffer = new List<float>();
        var frameVarianceBuffer = new List<float>();
        for (;;)
        {
            // collect 5s of frame time data
            frameTimeBuffer.Clear(); frameVarianceBuffer.Clear();
            var startTime = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - startTime < 5f)
            {
                frameTimeBuffer.Add(Time.unscaledDeltaTime);
                yield return null;
            }
            // calculate median frame time
            var middle = frameTimeBuffer.Count / 2;
            // With an even count the median averages the two middle samples: for 4 sorted times,
            // middle is 2 and indices 1 and 2 are used.
            var even = (frameTimeBuffer.Count % 2 == 0) && frameTimeBuffer.Count > 1;
            frameTimeBuffer.Sort();
            var median = frameTimeBuffer[middle];
            if (even)
                median = (median + frameTimeBuffer[middle-1]) / 2f;
            // calculate median of variances around median :)
            foreach (var delta in frameTimeBuffer)
            {
                frameVarianceBuffer.Add(Mathf.Abs(delta - median));
            }
            frameVarianceBuffer.Sort();
            var variance = frameVarianceBuffer[middle];
            if (even)
                variance = (variance + frameVarianceBuffer[middle-1]) / 2f;
            // get cutoff at 75%
            var maxVariance = frameVarianceBuffer[(middle + frameVarianceBuffer.Count) / 2];
            // sum variances up to be within 75% of median
            var accumulatedTime = 0f;
            // Only frames whose deviation is at most the cutoff at index (middle + count) / 2 are
            // kept; with 300 frames that is index 225, the 75th percentile.
            var frameCount = 0;
            for (int i = 0; i < frameTimeBuffer.Count; ++i)
            {
                var offset = Mathf.Abs(frameTimeBuffer[i] - median);
                if (offset > maxVariance)
                    continue;
                ++frameCount;
                accumulatedTime += frameTimeBuffer[i];
            }
            if (frameCount == 0) // must not be in headset
            {
                continue;
            }
            // fps is the kept frames over their summed time, so spikes and stalls beyond the
            // cutoff do not drag it down.
            var fps = frameCount / accumulatedTime;
            var curScale = UnityEngine.VR.VRSettings.renderViewportScale;
            var newScale = curScale;
            if (fps < 50f)
            {
                // Example: scale 0.8 at 45 fps becomes 0.72, and the next slow cycle stops at 0.7
                // instead of 0.648.
                newScale = Mathf.Max(curScale * .9f, .7f);
            }
            else if (fps > 55f)
            {
                newScale = Mathf.Min(newScale * 1.1f, 1f);
            }
            UnityEngine.VR.VRSettings.renderViewportScale = newScale;
            yield return null;
            yield return null; // allow app pausing to happen
        }
    }

    /// <summary>
    /// now is Time.time minus _timeOffset; _pauseTime holds Time.time at the moment of pausing.
    /// </summary>
    private float _timeOffset;
    private float _pauseTime;
    private float _now;
    public float now { get { return _now; } }

    private PeriodicEventScheduler<IAction<object>,float> _scheduler = new PeriodicEventScheduler<IAction<object>,float>(new SchedulerClock());

    /// <summary>
    /// Cancellation uses the same owner key; time is passed on unchanged, while DeferAction turns a
    /// frame count into an absolute frame.
    /// </summary>
    public void ScheduleAction(float time, Behaviour owner, IAction<object> action, object token = null)
    {
        _scheduler.WatchOnEvent(owner, action, 0f, time, token);
    }

    public void CancelAction(Behaviour owner)
    {
        _scheduler.CancelOnEvent(owner);
    }

    private PeriodicEventScheduler<IAction<object>,int> _frameScheduler = new PeriodicEventScheduler<IAction<object>,int>(new FrameSchedulerClock());

    /// <summary>
    /// Example: frames 2 requested during frame 100 targets frame 102.
    /// </summary>
    public void DeferAction(int frames, Behaviour owner, IAction<object> action, object token = null)
    {
        _frameScheduler.WatchOnEvent(owner, action, 0, Time.frameCount + frames, token);
    }

    public void CancelDefer(Behaviour owner)
    {
        _frameScheduler.CancelOnEvent(owner);
    }

    int _DirectorTimeID;
    static object _unthreadLock = new object();
    /// <summary>
    /// Holds work handed in from other threads; every access takes _unthreadLock, and Update runs
    /// the queued actions on the main thread.
    /// </summary>
    static Queue<Action> _unthreadQueue = new Queue<Action>(8);

    public static void Unthread(Action todo)
    {
        lock (_unthreadLock)
        {
            _unthreadQueue.Enqueue(todo);
        }
    }

    static bool _UnthreadPending()
    {
        lock (_unthreadLock)
        {
            return _unthreadQueue.Count > 0;
        }
    }

    /// <summary>
    /// Sets the starting state: 60 fps, the Composer already at the scene root and its render
    /// settings, no screen sleep, now starting at 0, the shader time ID, then a sign-in.
    /// </summary>
    protected override void Begin()
    {
        base.Begin();
        Application.targetFrameRate = 60;
        curComposer = Walk.GetRoot<Composer>();
        RefreshRenderSettings();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        _timeOffset = Time.time;
        _DirectorTimeID = Shader.PropertyToID("global_DirectorTime");
        PlayGames.Create();
        Login(true);
    }

    public KnobFlag loggedIn;
    public KnobFlag loggingIn;

    /// <summary>
    /// loggingIn is raised at once, while the sign-in itself starts a frame later in CoLogin.
    /// </summary>
    public void Login(bool quiet)
    {
        if (loggingIn != null)
            loggingIn.value = true;
        StartCoroutine(CoLogin());
    }

    private IEnumerator CoLogin()
    {
        yield return null;
        Debug.Log("Logging in to Google Play Games", this);
        PlayGames.Instance.SignIn(success =>
        {
            // The result is applied through Unthread, so the flags and badge loading run on the
            // main thread during Update.
            Unthread(() =>
            {
                Debug.Log(string.Format("GPGS login successful: {0}", success), this);
                // loggedIn is only updated while loggingIn is still set, so a Logout made during
                // sign-in keeps the user signed out.
                if (loggingIn?.value ?? false)
                {
                    if (loggedIn != null)
                        loggedIn.value = success;
                }
                if (loggingIn != null)
                    loggingIn.value = false;
                if (success)
                    Badge.LoadAllState();
            });
        });
    }

    public void Logout()
    {
        if (loggedIn != null)
            loggedIn.value = false;
        if (loggingIn != null)
            loggingIn.value = false;
    }

    /// <summary>
    /// Terminates the first AkTerminator found and shuts down Nexus, clears all KnobKey entries and
    /// reloads scene 0 from scratch, then frees unused assets and memory.
    /// </summary>
    public void RestartApplication()
    {
        var terminator = Walk.FindAllInScene<AkTerminator>().FirstOrDefault();
        terminator?.Terminate();
        Nexus.Shutdown();
        SceneManager.UnloadScene(0);
        KnobKey.allKeys.Clear();
        SceneManager.LoadScene(0);
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
        // While paused, now stays frozen but is still published, so shader effects driven by it
        // hold still.
        if (!isPaused)
            _now = Time.time - _timeOffset;
        Shader.SetGlobalFloat(_DirectorTimeID, _now);
        // clients may schedule actions, so always run these
        _scheduler.RunEvents();
        _frameScheduler.RunEvents();
        // Each action is dequeued under the lock but run outside it, so an action may queue more
        // work, which runs in the same pass.
        while (_UnthreadPending())
        {
            Action todo;
            lock (_unthreadLock)
            {
                todo = _unthreadQueue.Dequeue();
            }
            todo();
        }
    }
}
