using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.VR;
using Xunit;

public class DirectorTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Host.Reset runs before each one. It clears
    /// the shared static state, including what AkHost clears through Host.onReset.
    /// </summary>
    public DirectorTests() { Host.Reset(); }

    /// <summary>
    /// Counts its Eval calls, so a test sees whether a scheduled action ran and how often. The
    /// token is ignored.
    /// </summary>
    class Act : IAction<object>
    {
        public int count;
        public void Eval(object token) { count++; }
    }

    // A component whose fields are set before it wakes, on its own object.
    static T Place<T>(Action<T> set = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // The object stays inactive while the component is added and set, so its wake-up code runs
        // only at the SetActive(true) below, with the fields already filled.
        go.SetActive(false);
        var c = go.AddComponent<T>();
        set?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    // DeferEnable is internal to the game's assembly, so it is added and set by name, as the editor does.
    static MonoBehaviour DeferEnable(GameObject target, int frames, bool cancelOnDisable = false)
    {
        var go = new GameObject("DeferEnable");
        go.SetActive(false);
        // The type is looked up by name in the assembly that holds Director. Its public fields are
        // then set by reflection while the object is still inactive.
        var c = (MonoBehaviour)go.AddComponent(typeof(Director).Assembly.GetType("DeferEnable"));
        c.GetType().GetField("target").SetValue(c, target);
        c.GetType().GetField("frames").SetValue(c, frames);
        c.GetType().GetField("cancelOnDisable").SetValue(c, cancelOnDisable);
        go.SetActive(true);
        return c;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        // Setting transform.parent goes through SetParent with worldPositionStays true.
        go.transform.parent = parent.transform;
        return go;
    }

    // A level scene: a root Composer listing its sub-scenes, then whatever build adds.
    static void Level(string path, string[] scenes, Action<Composer> build = null)
    {
        // The builder runs when the scene is loaded, so every object it creates belongs to that
        // scene.
        Host.AddScene(path, () =>
        {
            var c = new GameObject(path).AddComponent<Composer>();
            c.scenes.AddRange(scenes);
            build?.Invoke(c);
        });
    }

    // A sub-scene as its file holds it: one root filled by fill, held back by a root ComposerProbe
    // that wakes before it.
    static void Part(string path, Action<GameObject> fill = null)
    {
        Host.AddScene(path, () =>
        {
            var file = new GameObject("file");
            file.SetActive(false);
            var root = Child(file, path);
            fill?.Invoke(root);
            // The probe is placed while root still hangs under the inactive file, so the probe
            // wakes first with root already in its list.
            Place<ComposerProbe>(p => p.roots.Add(root));
            // Detaching root from the inactive holder makes it a root of the loading scene.
            // Destroying the holder then leaves no trace of it.
            root.transform.parent = null;
            UnityEngine.Object.DestroyImmediate(file);
        });
    }

    static DirectorLoadScene Load(string scene) { return Place<DirectorLoadScene>(l => l.sceneName = scene); }

    static int Loaded(string name)
    {
        // Counts the open scenes with that name: 0 means not loaded, 1 means loaded once.
        return Enumerable.Range(0, SceneManager.sceneCount).Count(i => SceneManager.GetSceneAt(i).name == name);
    }

    [Fact]
    public void SceneNexusHandsItsClientsOverUntilUnloaded()
    {
        // A Conductor exists before any level loads. If returns that same instance without
        // creating another.
        var first = Nexus.Get<Conductor>();
        Assert.Same(first, Nexus.If<Conductor>());
        Conductor second = null;
        Part("Levels/Shared", r => { r.AddComponent<Nexus>(); second = Child(r, "Conductor").AddComponent<Conductor>(); });
        Level("Levels/Kitchen", new[] { "Levels/Shared" });
        Level("Levels/Menu", new string[0]);
        Load("Levels/Kitchen");
        Host.Run(1f);
        // Once Kitchen and its Shared sub-scene are in, the Conductor from Shared's Nexus takes
        // over, and the first one's object is switched off.
        Assert.Same(second, Nexus.Get<Conductor>());
        Assert.Same(second, Conductor.self);
        Assert.False(first.gameObject.activeSelf);

        Load("Levels/Menu");
        Host.Run(1f);
        Assert.Same(first, Nexus.Get<Conductor>());
        Assert.True(first.gameObject.activeSelf);
        // Menu has no Shared, so the first Conductor is active again. The Shared one is destroyed,
        // which == null reports and Assert.Null would not.
        Assert.True(second == null);

        Nexus.Shutdown();
        // The frame lets the destruction requested by Shutdown take effect before the checks.
        Host.Frame();
        Assert.Null(Nexus.If<Conductor>());
        Assert.True(first == null);
    }

    [Fact]
    public void ADestroyedClientIsMadeAnew()
    {
        // DestroyImmediate removes the object at once, so If sees nothing without a frame passing,
        // and Get then creates a new Conductor.
        UnityEngine.Object.DestroyImmediate(Nexus.Get<Conductor>().gameObject);
        Assert.Null(Nexus.If<Conductor>());
        var again = Nexus.Get<Conductor>();
        Assert.True(again != null);
        Assert.Same(again, Nexus.If<Conductor>());
    }

    [Fact]
    public void AnUnloadedSceneNexusIsDestroyed()
    {
        var main = Nexus.Get<Conductor>().transform.parent;
        Nexus late = null;
        Part("Levels/Shared", r => late = r.AddComponent<Nexus>());
        Level("Levels/Kitchen", new[] { "Levels/Shared" });
        Level("Levels/Menu", new string[0]);
        Load("Levels/Kitchen");
        Host.Run(1f);
        // The Shared root holding the late Nexus ends up two levels below the object that holds
        // the first Conductor.
        Assert.Same(main, late.transform.parent.parent);
        Load("Levels/Menu");
        Host.Run(1f);
        Assert.True(late == null);
    }

    [Fact]
    public void LoadSceneSwitchesToTheLevel()
    {
        GameObject art = null, lit = null;
        Part("Levels/KitchenArt", r => art = r);
        Level("Levels/Kitchen", new[] { "Levels/KitchenArt" }, c =>
        {
            lit = new GameObject("Lit");
            lit.SetActive(false);
            Place<EnableOnLoad>(e => { e.target = lit; e.pulse = false; });
        });
        // Boot stands for the level being left. Its scene must still be loaded while the gate
        // holds and gone afterwards.
        var boot = new GameObject("Boot").AddComponent<Composer>();
        var bootScene = boot.gameObject.scene;
        var indicator = new GameObject("Loading");
        indicator.SetActive(false);
        var gate = new GameObject("Gate");
        Place<DirectorLoadScene>(l => { l.sceneName = "Levels/Kitchen"; l.indicator = indicator; l.gate = gate; });
        // The indicator turns on as soon as the loader wakes, before any frame runs.
        Assert.True(indicator.activeSelf);

        Host.Run(1f);
        Assert.False(indicator.activeSelf);
        Assert.False(art.activeSelf);
        Assert.True(bootScene.isLoaded);

        // While the gate is active, the loaded level's art stays off and the boot scene stays
        // loaded. Turning the gate off lets the switch finish.
        gate.SetActive(false);
        Host.Run(1f);
        Assert.True(art.activeSelf);
        Assert.True(lit.activeSelf);
        Assert.False(bootScene.isLoaded);
        Assert.True(boot == null);
        Assert.False(Director.isChangingScenes);
    }

    [Fact]
    public void SceneChangesThatCannotRunAreRefused()
    {
        Level("Levels/Kitchen", new string[0]);
        Host.AddScene("Levels/Empty", () => new GameObject("Nothing"));
        var boot = new GameObject("Boot").AddComponent<Composer>();
        var indicator = new GameObject("Loading");
        indicator.SetActive(false);
        Place<DirectorLoadScene>(l => { l.sceneName = "Levels/Nowhere"; l.indicator = indicator; });
        Load("Levels/Kitchen");
        // The Kitchen request is refused at once, while the Nowhere change started just before is
        // still pending.
        Assert.Contains("Warning: Failed changing scene to Levels/Kitchen", Host.log);

        Host.Run(0.5f);
        // The unknown scene fails during the frames that follow. The indicator goes off again and
        // Kitchen never opens.
        Assert.Contains("Error: Director unable to change to scene Levels/Nowhere", Host.log);
        Assert.False(indicator.activeSelf);
        Assert.Equal(0, Loaded("Kitchen"));

        Load("Levels/Empty");
        Host.Run(0.5f);
        // A scene without a Composer is refused, and the boot level stays.
        Assert.Contains("Error: Director unable to find composer in scene Levels/Empty", Host.log);
        Assert.True(boot != null);

        // After both failures, a valid change still goes through and replaces Boot.
        Load("Levels/Kitchen");
        Host.Run(0.5f);
        Assert.True(boot == null);
        Assert.Equal(1, Loaded("Kitchen"));
    }

    [Fact]
    public void ComposersShareSubScenesAndLoadTheDevSceneInDevMode()
    {
        GameObject shared = null, art = null, debug = null;
        Part("Levels/Shared", r => shared = r);
        Part("Levels/KitchenArt", r => art = r);
        Part("Levels/Debug", r => debug = r);
        Level("Levels/Kitchen", new[] { "Levels/Shared", "Levels/KitchenArt" }, c => c.devModeScene = "Levels/Debug");
        Level("Levels/Menu", new[] { "Levels/Shared" });
        Load("Levels/Kitchen");
        Host.Run(1f);
        // The debug root being active shows that the dev-mode scene loads under this host.
        Assert.True(shared.activeSelf && art.activeSelf && debug.activeSelf);
        var first = shared;

        Load("Levels/Menu");
        Host.Run(1f);
        // The same object means Shared was kept across the switch, not reloaded.
        Assert.Same(first, shared);
        Assert.True(shared.activeSelf);
        Assert.Equal(1, Loaded("Shared"));
        Assert.Equal(0, Loaded("KitchenArt") + Loaded("Debug") + Loaded("Kitchen"));
    }

    [Fact]
    public void RenderSettingsApplyAndAutoScaleFollowsFrameTimes()
    {
        Level("Levels/Kitchen", new string[0], c =>
        {
            var s = c.gameObject.AddComponent<DirectorRenderSettings>();
            s.renderScale = 0.8f;
            s.targetFramerate = 72;
            s.autoScale = true;
        });
        Load("Levels/Kitchen");
        // Frames of 1/40 s give 40 fps against a target of 72 (about 13.9 ms a frame). After half
        // a second the settings are applied and the viewport scale is still 1. Five more seconds
        // at that rate bring it down to 0.9.
        Host.Run(0.5f, 1 / 40f);
        Assert.Equal(0.8f, VRSettings.renderScale);
        Assert.Equal(72, Application.targetFrameRate);
        Assert.Equal(1f, VRSettings.renderViewportScale);
        Host.Run(5f, 1 / 40f);
        Assert.Equal(0.9f, VRSettings.renderViewportScale);
    }

    // Three bands of frame times, where the median decides whether the outer band falls inside the
    // 75% cutoff: with the true median the rate counts as 50 fps or more and the scale stays 1.
    [Fact]
    public void AutoScaleTakesTheMedianOfEvenAndOddCounts()
    {
        // The settings sit on a root object that the test places itself, with no level load.
        new GameObject("Boot").AddComponent<DirectorRenderSettings>().autoScale = true;
        Host.Frame(0.016f);
        Nexus.Get<Director>();
        // 40 frames: 20 at 16 ms (the first one already measured), 11 at 22 ms, 9 at 27.5 ms.
        Frames(19, 0.016f); Frames(11, 0.022f); Frames(9, 0.0275f);
        // In the 40 frames sorted, the 20th and 21st are 16 and 22 ms, so the median is 19 ms,
        // about 52.6 fps. The 21st alone, 22 ms, would give about 45 fps.
        Host.Frame(5f);
        Assert.Equal(1f, VRSettings.renderViewportScale);
        // 41 frames: 10 at 12.5 ms, 11 at 17 ms, 20 at 22 ms.
        Host.Frame();
        Frames(10, 0.0125f); Frames(11, 0.017f); Frames(20, 0.022f);
        // In the 41 frames sorted, the 21st is 17 ms, about 58.8 fps. The 22nd would be 22 ms.
        Host.Frame(5f);
        Assert.Equal(1f, VRSettings.renderViewportScale);
    }

    static void Frames(int n, float dt) { for (int i = 0; i < n; i++) Host.Frame(dt); }

    [Fact]
    public void PauseAndResumeStopDirectorTimeAndWatchers()
    {
        var go = new GameObject("Fx");
        go.SetActive(false);
        var animator = go.AddComponent<Animator>();
        var particles = go.AddComponent<ParticleSystem>();
        var entity = new GameObject("Entity");
        // The entity is a separate object, which the pause switches off and the resume switches
        // on.
        go.AddComponent<PauseSync>().entity = entity;
        go.SetActive(true);
        particles.Play();
        // AkHost tracks an event posted by id only when SetMusic gave it a tempo, so without this
        // IsPaused would stay false.
        AkHost.SetMusic(7, 120, 4);
        var music = new GameObject("Music");
        music.AddComponent<AkEvent>().eventID = 7;
        Nexus.Get<Conductor>().Play(music);
        Host.Run(1f);
        var director = Nexus.Get<Director>();
        var now = director.now;

        Place<DirectorPause>();
        Host.Run(1f);
        Assert.Equal(now, director.now);
        // The shader global named global_DirectorTime carries the director's time and freezes with
        // it.
        Assert.Equal(now, Shader.GetGlobalFloat("global_DirectorTime"));
        Assert.False(animator.enabled);
        Assert.True(particles.isPaused);
        Assert.False(entity.activeSelf);
        Assert.True(Conductor.isPaused && AkHost.IsPaused(7, music));

        Place<DirectorResume>();
        Host.Frame();
        // The clock resumes from where it stopped. One default frame adds 1/60 s, compared to 4
        // decimal places.
        Assert.Equal(now + 1 / 60f, director.now, 4);
        Assert.True(animator.enabled && particles.isPlaying && entity.activeSelf);
        Assert.False(Conductor.isPaused || AkHost.IsPaused(7, music));
    }

    [Fact]
    public void PauseIsSetOnceAndWatchersJoinInTheCurrentState()
    {
        Place<DirectorPause>();
        var director = Nexus.Get<Director>();
        var now = director.now;
        Host.Run(1f);
        // A second pause while already paused must not stack: the single resume below restarts the
        // clock.
        Place<DirectorPause>();
        var fx = new GameObject("Fx");
        fx.SetActive(false);
        var animator = fx.AddComponent<Animator>();
        var stopped = fx.AddComponent<ParticleSystem>();
        fx.AddComponent<PauseSync>().entity = fx;
        fx.SetActive(true);
        // A PauseSync pointed at its own object only warns, and the object stays active. The
        // Animator added during the pause is disabled at once.
        Assert.Contains("Warning: PauseSync Fx is attempting to sync to itself, which is not possible.", Host.log);
        Assert.False(animator.enabled);
        Assert.True(fx.activeSelf);
        Host.Run(1f);

        Place<DirectorResume>();
        Host.Frame();
        Assert.Equal(now + 1 / 60f, director.now, 4);
        Assert.True(animator.enabled);
        // A particle system that was never played stays stopped after the resume instead of
        // starting.
        Assert.True(stopped.isStopped);
    }

    [Fact]
    public void DeferEnableTurnsItsTargetOnFramesLater()
    {
        var target = new GameObject("Target");
        target.SetActive(false);
        DeferEnable(target, 3);
        Host.Frame();
        Host.Frame();
        Assert.False(target.activeSelf);
        // With frames set to 3, the target turns on at the third frame, not before.
        Host.Frame();
        Assert.True(target.activeSelf);
    }

    [Fact]
    public void DeferEnableCancelsOnDisableAfterAnEarlierFiring()
    {
        var target = new GameObject("Target");
        target.SetActive(false);
        var defer = DeferEnable(target, 1, true).gameObject;
        Host.Frame();
        Assert.True(target.activeSelf);
        target.SetActive(false);
        // Turning the DeferEnable object on again re-arms it, and turning it off before it fires
        // cancels that, so the target stays off.
        defer.SetActive(false);
        defer.SetActive(true);
        defer.SetActive(false);
        Host.Frame();
        Host.Frame();
        Assert.False(target.activeSelf);
    }

    [Fact]
    public void TimedActionsKeepTheirClocksAndCanBeCancelled()
    {
        var director = Nexus.Get<Director>();
        var owner = new GameObject("Owner").AddComponent<Animator>();
        var other = new GameObject("Other").AddComponent<Animator>();
        Act timed = new Act(), cancelled = new Act(), framed = new Act();
        Host.Frame();
        // The first action waits on director time; the second is cancelled through its owner
        // before it runs.
        director.ScheduleAction(director.now + 1f, owner, timed);
        director.ScheduleAction(director.now + 1f, other, cancelled);
        director.CancelAction(other);
        // The deferred action counts frames, so it runs during the two paused seconds while the
        // timed one does not.
        director.DeferAction(2, owner, framed);
        director.Pause(true);
        Host.Run(2f);
        Assert.Equal(0, timed.count);
        Assert.Equal(1, framed.count);
        director.Pause(false);
        // After resuming, 1.1 s covers the remaining second of director time, so the timed action
        // runs exactly once.
        Host.Run(1.1f);
        Assert.Equal(1, timed.count);
        Assert.Equal(0, cancelled.count);

        var target = new GameObject("Target");
        target.SetActive(false);
        var defer = DeferEnable(target, 2, true);
        // Disabling the component itself, with cancelOnDisable set, keeps the target off.
        defer.enabled = false;
        Host.Run(0.5f);
        Assert.False(target.activeSelf);

        int ranOn = 0;
        var thread = new Thread(() => Director.Unthread(() => ranOn = Environment.CurrentManagedThreadId));
        thread.Start();
        thread.Join();
        // Unthread called from another thread does not run the work there. It runs on the test's
        // thread at the next frame.
        Assert.Equal(0, ranOn);
        Host.Frame();
        Assert.Equal(Environment.CurrentManagedThreadId, ranOn);
    }

    [Fact]
    public void EscapeQuitsTheApplication()
    {
        Nexus.Get<Director>();
        Host.Frame();
        Assert.False(Host.quitRequested);
        // The key press counts as pressed down only in the frame after it is made.
        Host.PressKey(KeyCode.Escape);
        Host.Frame();
        Assert.True(Host.quitRequested);
    }

    [Fact]
    public void RestartApplicationReloadsSceneZeroFromScratch()
    {
        GameObject restart = null;
        Host.AddScene("Boot", () =>
        {
            new GameObject("Sound").AddComponent<AkTerminator>();
            restart = new GameObject("Restart");
            restart.SetActive(false);
            restart.AddComponent<DirectorRestartApplication>();
        });
        SceneManager.LoadScene(0);
        Host.Frame();
        var director = Nexus.Get<Director>();
        var knob = ScriptableObject.CreateInstance<KnobFlag>();
        Host.Frame();
        // A new KnobFlag is listed in KnobKey.allKeys after a frame.
        Assert.Contains(knob, KnobKey.allKeys);
        var oldRestart = restart;

        // One frame after the restart object wakes, the sound engine has been terminated once. The
        // director, the knob keys and the old restart object are all gone. Boot's builder has run
        // again, giving restart a new object in the only open scene.
        oldRestart.SetActive(true);
        Host.Frame();
        Assert.Equal(1, AkHost.terminations);
        Assert.True(director == null);
        Assert.Empty(KnobKey.allKeys);
        Assert.True(oldRestart == null);
        Assert.True(restart != null && restart.scene.name == "Boot");
        Assert.Equal(1, SceneManager.sceneCount);
    }
}
