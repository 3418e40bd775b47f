/*
 * Drives the music conductor and its beat-synced components through a simulated host and sound
 * engine, checking timing, transport and cleanup. xUnit builds a new instance for each test, so
 * the constructor resets Host and makes a fresh Label and Conductor every time. Start then
 * registers song 7 with AkHost, builds the pinned music object and plays it through ConductorPlay.
 * Host.Run advances time in frames, and the expected values imply 1/60 s frames with Start's own
 * frame counted, so the times quoted below add about 0.017 s. At 120 bpm beats land every 0.5 s
 * and bar 2 arrives by 2 s; at 150 bpm beats land every 0.4 s.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MusicTests
{
    /// <summary>
    /// Event id registered with AkHost and posted by the music's AkEvent; tests compare posts and
    /// playing state against it.
    /// </summary>
    const uint Song = 7;
    /// <summary>
    /// Shared by the music's Pin and ConductorPlay, so the post that Play makes lands on the pinned
    /// music object.
    /// </summary>
    Label _play;
    Conductor _conductor;
    GameObject _music;

    /// <summary>
    /// Runs before every test, so no Conductor, log entry or posted event carries over from one
    /// test to the next.
    /// </summary>
    public MusicTests()
    {
        Host.Reset();
        _play = ScriptableObject.CreateInstance<Label>();
        _conductor = new GameObject("Conductor").AddComponent<Conductor>();
    }

    /// <summary>
    /// Adds components while the object is inactive, so Unity holds back Awake and OnEnable until
    /// the fields set in add are in place, then activates it so they run with those values.
    /// </summary>
    static GameObject Build(string name, Action<GameObject> add)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        add(go);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Builds a one-component object named after T and returns the component; set runs before
    /// activation, so it configures what OnEnable sees.
    /// </summary>
    static T On<T>(Action<T> set = null) where T : Component
    {
        T c = null;
        Build(typeof(T).Name, go => { c = go.AddComponent<T>(); set?.Invoke(c); });
        return c;
    }

    /// <summary>
    /// Adds the Animator before the behaviour and returns the Animator rather than the behaviour,
    /// since tests check the triggers on it.
    /// </summary>
    static Animator Anim<T>(Action<T> set) where T : AnimEventBehaviour
    {
        return Build(typeof(T).Name, go => { go.AddComponent<Animator>(); set(go.AddComponent<T>()); }).GetComponent<Animator>();
    }

    /// <summary>
    /// Targets start inactive, so activeSelf shows whether a watch has fired.
    /// </summary>
    static GameObject Off(string name = "target")
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // The music pin with its AkEvent, played through ConductorPlay; the first frame brings bar 1 and beat 1.
    void Start(float bpm = 120, params (string, float)[] cues)
    {
        AkHost.SetMusic(Song, bpm, 4, cues);
        _music = Build("Music", go =>
        {
            go.AddComponent<AkEvent>().eventID = (int)Song;
            go.AddComponent<Pin>().label = _play;
        });
        On<ConductorPlay>(p => p.playLabel = _play);
        // Later times and trackPlayTime count this frame as the first 1/60 s.
        Host.Frame();
    }

    /// <summary>
    /// Only lines with these two prefixes count; any other log line does not fail a test.
    /// </summary>
    static bool Faults() => Host.log.Any(l => l.StartsWith("Error: ") || l.StartsWith("Exception: "));

    [Fact]
    public void TransportPlaysPausesResetsAndStopsThePinnedMusic()
    {
        var onStop = Off("onStop");
        _conductor.onStop = onStop;
        Start();
        // Exactly one post so far: Play sent the song once, on the pinned object.
        var post = Assert.Single(AkHost.posted);
        Assert.Equal(Song, post.eventId);
        Assert.Same(_music, post.gameObject);
        Assert.True(AkHost.IsPlaying(Song, _music) && Conductor.isPlaying);
        // Beats at 0, 0.5 and 1.0 s give a count of 3.
        Host.Run(1f);
        Assert.Equal(3, Conductor.beatCount);

        On<ConductorPause>();
        Assert.True(AkHost.IsPaused(Song, _music) && Conductor.isPaused);
        // Paused for 2 s, the count holds at 3; after Resume one more half second reaches beat 4.
        Host.Run(2f);
        Assert.Equal(3, Conductor.beatCount);
        _conductor.Resume();
        Host.Run(0.5f);
        Assert.Equal(4, Conductor.beatCount);

        // Reset zeroes the count at once, and half a second later the clock is on beat 1 again.
        On<ConductorReset>();
        Assert.Equal(0, Conductor.beatCount);
        Host.Run(0.5f);
        Assert.Equal(1, Conductor.beatCount);

        // Stop deactivates the music and removes its watcher within one frame, but onStop turns on
        // only after two more frames.
        On<ConductorStop>();
        Host.Frame();
        Assert.False(_music.activeSelf);
        Assert.False(AkHost.IsPlaying(Song, _music) || Conductor.isPlaying);
        Assert.Null(_music.GetComponent<Conductor.AkWatcher>());
        Host.Frame();
        Host.Frame();
        Assert.True(onStop.activeSelf);
        Assert.False(Faults());
    }

    [Fact]
    public void BeatClockFollowsTheMusicAndTheDebugReadoutsShowIt()
    {
        // 150 bpm gives 60 / 150 = 0.4 s per beat.
        Start(150);
        var debug = On<DebugConductor>();
        var text = Build("DebugBeat", go => { go.AddComponent<TextMesh>(); go.AddComponent<DebugBeat>(); }).GetComponent<TextMesh>();
        Host.Run(1f);

        // Play time is 61/60 s, Start's frame plus one second; 61/60 / 0.4 = 2.54 beats elapsed,
        // plus one because counting starts at beat 1, gives 3.54, whose whole part is the beat
        // count.
        Assert.Equal((3, 1), (Conductor.beatCount, Conductor.barCount));
        Assert.Equal(150f, Conductor.beatsPerMinute, 3);
        Assert.Equal(0.4f, Conductor.secondsPerBeat, 5);
        Assert.Equal(3.5417f, Conductor.currentBeat, 3);
        Assert.Equal(61 / 60f, Conductor.trackPlayTime, 4);
        // Beat 5 begins (5 - 1) × 0.4 = 1.6 s into the track, so TimeToBeat returns what remains
        // until then; RoundTimeToBeat turns 0.9 s into a whole number of beats, here 2 × 0.4 =
        // 0.8.
        Assert.Equal(1.6f - 61 / 60f, Conductor.TimeToBeat(5), 4);
        Assert.Equal(0.8f, Conductor.RoundTimeToBeat(0.9f), 5);
        // The readout is beat/bar, then currentBeat and play time to two decimals; DebugBeat shows
        // it after the prefix BEAT:.
        Assert.Equal("3/1 (3.54, @1.02)", Conductor.debugBeatText);
        Assert.Equal(150f, debug.bpm, 3);
        Assert.Equal(Conductor.currentBeat, debug.currentBeat);
        Assert.Equal(Conductor.currentBar, debug.currentBar);
        Assert.Equal("BEAT: 3/1 (3.54, @1.02)", text.text);
    }

    [Fact]
    public void BeatAndBarWatchesSwitchTargetsOnTime()
    {
        Start();
        // All four watches are made during beat 1; the checks below bracket times near 0.5, 1.0,
        // 1.5 and 2.0 s.
        GameObject beat = Off(), bar = Off(), window = Off(), timeline = Off();
        On<EnableOnBeat>(e => { e.repeat = false; e.beatOffset = 4; e.target = beat; });
        On<EnableOnBar>(e => { e.repeat = false; e.barOffset = 2; e.target = bar; });
        On<EnableOnBeatWindow>(e => { e.beat = 2; e.window = 0.1f; e.target = window; });
        On<BeatTimeline>(t => t.events = new[] { new BeatTimeline.Event { target = timeline, beat = 1, duration = 1 } });

        // The timeline event turns on at 0.5 s and, lasting one beat, is off again by 1.17 s; the
        // window around beat 2 is shut at 0.57 s, open at 0.97 s and shut again by 1.17 s.
        Host.Run(0.45f);
        Assert.False(timeline.activeSelf);
        Host.Run(0.1f);
        Assert.True(timeline.activeSelf);
        Assert.False(window.activeSelf);
        Host.Run(0.4f);
        Assert.True(window.activeSelf && timeline.activeSelf);
        Host.Run(0.2f);
        Assert.False(window.activeSelf || timeline.activeSelf);
        Assert.False(beat.activeSelf);
        // At 1.52 s the one-shot on beat 4 has fired, while the bar watch waits for bar 2 at 2.0
        // s.
        Host.Run(0.35f);
        Assert.Equal(4, Conductor.beatCount);
        Assert.True(beat.activeSelf);
        Assert.False(bar.activeSelf);
        Host.Run(0.5f);
        Assert.Equal(2, Conductor.barCount);
        Assert.True(bar.activeSelf);
    }

    [Fact]
    public void EventsOfNoDurationToggleAtOnceInBothTimelines()
    {
        Start();
        var flashed = Off();
        // EnableCounter counts activations, so a target switched on and straight back off still
        // shows one.
        var flashes = flashed.AddComponent<SavedDataTests.EnableCounter>();
        On<BeatTimeline>(t => t.events = new[] { new BeatTimeline.Event { target = flashed, beat = 1, timeOffset = 0.1f } });
        var targets = Enumerable.Range(0, 9).Select(i => Off()).ToArray();
        // Nine events at the same moment with cleanup off must each toggle on and off, leaving
        // every target inactive.
        On<Timeline>(t => { t.cleanup = false; t.events = targets.Select(g => new Timeline.Event { target = g, time = 0.5f }).ToArray(); });
        Host.Run(1f);
        Assert.Equal(1, flashes.enables);
        Assert.False(flashed.activeSelf);
        Assert.DoesNotContain(targets, g => g.activeSelf);
    }

    [Fact]
    public void PulsesCancelledWhileFiringReplacedOrOutlivedStayStopped()
    {
        Start();
        GameObject selfStopped = Off(), replaced = Off(), outlived = Off();
        // The assertions below show this target switching the watch's own object off as it
        // activates, which cancels the pulse while it is firing.
        var stopper = On<EnableOnBeat>(e => e.target = selfStopped);
        var enabler = selfStopped.AddComponent<Enabler>();
        (enabler.invert, enabler.whenDisabled) = (true, false);
        enabler.objects.Add(stopper.gameObject);
        var twice = On<EnableOnBeat>(e => e.target = replaced);
        // A second pulse registered for the same watch, after which the watch is disabled; neither
        // pulse may fire.
        _conductor.PulseOnBeat(twice, twice, 1, 0);
        twice.enabled = false;
        var gone = On<EnableOnBeat>(e => { e.beatOffset = 2; e.target = outlived; });
        gone.enabled = false;
        // Disabled and destroyed before its beat 2 comes, so its pulse outlives its owner.
        UnityEngine.Object.DestroyImmediate(gone.gameObject);
        Host.Run(0.6f);
        Assert.True(selfStopped.activeSelf);
        Assert.False(stopper.gameObject.activeSelf);
        // Resetting the target shows whether any of the three pulses fires again in the next 0.6
        // s.
        selfStopped.SetActive(false);
        Host.Run(0.6f);
        Assert.False(selfStopped.activeSelf || replaced.activeSelf || outlived.activeSelf);

        // Pulses made later each get one of their own.
        var later = new[] { Off(), Off(), Off() };
        foreach (var target in later)
            On<EnableOnBeat>(e => e.target = target);
        Host.Run(0.6f);
        Assert.All(later, target => Assert.True(target.activeSelf));
    }

    [Fact]
    public void ABeatWindowDisabledInsideItCleansUpOnlyWhenAsked()
    {
        Start();
        GameObject kept = Off(), cleaned = Off();
        var keep = On<EnableOnBeatWindow>(e => { e.beat = 2; e.cleanup = false; e.target = kept; });
        var clean = On<EnableOnBeatWindow>(e => { e.beat = 2; e.target = cleaned; });
        Host.Run(1f);
        Assert.True(kept.activeSelf && cleaned.activeSelf);
        // Both windows are still open at 1.02 s when disabled; only the one with cleanup left on
        // switches its target off at once.
        keep.enabled = false;
        clean.enabled = false;
        Assert.True(kept.activeSelf);
        Assert.False(cleaned.activeSelf);
    }

    [Fact]
    public void AnimatorTriggersFireOnBeatBarAndCue()
    {
        // The fixed seed keeps the weighted pick repeatable; the zero-weight entry must never be
        // chosen.
        UnityEngine.Random.InitState(3);
        Start(120, ("drop", 2));
        var beat = Anim<AnimEventOnBeat>(a => a.trigger = "beat");
        var bar = Anim<AnimEventOnBar>(a => a.trigger = "bar");
        var cue = Anim<AnimEventOnUserCue>(a =>
        {
            a.cue = "drop";
            a.randomTrigger.Add(new AnimEventBehaviour.RandomTrigger { trigger = "never", weight = 0 });
            a.randomTrigger.Add(new AnimEventBehaviour.RandomTrigger { trigger = "hit", weight = 1 });
        });

        // The beat trigger arrives at 0.5 s, the cue at position 2 between 0.57 and 1.07 s, and
        // the bar trigger by 2.07 s.
        Host.Run(0.45f);
        Assert.False(beat.IsTriggerSet("beat"));
        Host.Run(0.1f);
        Assert.True(beat.IsTriggerSet("beat"));
        Assert.False(cue.IsTriggerSet("hit"));
        Host.Run(0.5f);
        Assert.True(cue.IsTriggerSet("hit"));
        Assert.False(cue.IsTriggerSet("never"));
        Assert.False(bar.IsTriggerSet("bar"));
        Host.Run(1f);
        Assert.True(bar.IsTriggerSet("bar"));
    }

    [Fact]
    public void CuesAndMarkersSwitchTargetsAndPostSounds()
    {
        // At 120 bpm the checks place the marker at 2 near 1 s and the cue at 6 near 3 s, that is
        // position × 0.5 s.
        Start(120, ("drop", 6));
        AkHost.AddMarker(Song, "flash", 2);
        GameObject cueTarget = Off(), markerTarget = Off();
        On<EnableOnUserCue>(e => { e.cue = "drop"; e.target = cueTarget; });
        var sound = On<SoundEventOnUserCue>(s => { s.cue = "drop"; s.@event = "Play_Crash"; });
        _music.GetComponent<AkEvent>().callbackFunction = "onMarker";
        // EnableOnAkMarker is found by name in the Conductor's assembly and set up through its
        // public fields by reflection, on the active music object itself, after the AkEvent's
        // callback is set to onMarker.
        var type = typeof(Conductor).Assembly.GetType("EnableOnAkMarker");
        var marker = _music.AddComponent(type);
        type.GetField("marker").SetValue(marker, "flash");
        type.GetField("target").SetValue(marker, markerTarget);

        Host.Run(0.9f);
        Assert.False(markerTarget.activeSelf);
        Host.Run(0.2f);
        Assert.True(markerTarget.activeSelf);
        Host.Run(1.8f);
        Assert.False(cueTarget.activeSelf);
        // Only SoundEventOnUserCue posts carry a name; the music's own post has none, so nothing
        // named appears before the cue.
        Assert.DoesNotContain(AkHost.posted, p => p.name != null);
        Host.Run(0.2f);
        Assert.True(cueTarget.activeSelf);
        var post = Assert.Single(AkHost.posted, p => p.name != null);
        Assert.Equal("Play_Crash", post.name);
        Assert.Same(sound.gameObject, post.gameObject);
    }

    [Fact]
    public void TempoFollowersMatchTheMusicTempo()
    {
        var bpm = On<AnimSyncBPM>(a => { a.gameObject.AddComponent<Animator>(); a.nativeBPM = 100; });
        var toBeat = On<AnimSyncToBeat>(a => { a.gameObject.AddComponent<Animator>(); a.nativeTime = 0.9f; a.parameter = "speed"; });
        var particles = On<ParticleSyncBPM>(p => { p.gameObject.AddComponent<ParticleSystem>(); p.nativeBPM = 100; });
        var lifetime = On<ParticleSyncToBeat>(p => p.gameObject.AddComponent<ParticleSystem>().startLifetime = 0.9f);
        // The followers exist before any music plays and must pick up the tempo when Start runs.
        Start(150);

        // 150 / 100 native bpm gives a speed of 1.5; the to-beat followers divide their native
        // time by that time rounded to whole beats, 0.9 / 0.8 = 1.125, and the animator one writes
        // it to the parameter, leaving Animator.speed at 1.
        Assert.Equal(1.5f, bpm.GetComponent<Animator>().speed, 4);
        Assert.Equal(0.9f / 0.8f, toBeat.GetComponent<Animator>().GetFloat("speed"), 4);
        Assert.Equal(1f, toBeat.GetComponent<Animator>().speed);
        Assert.Equal(1.5f, particles.GetComponent<ParticleSystem>().playbackSpeed, 4);
        Assert.Equal(0.9f / 0.8f, lifetime.GetComponent<ParticleSystem>().playbackSpeed, 4);
    }

    [Fact]
    public void TimelineOnTheDirectorClockHoldsWhileTheDirectorIsPaused()
    {
        // No music here: both timelines run on time, one following Director pauses and the other
        // set free.
        GameObject synced = Off(), free = Off();
        var timeline = On<Timeline>(t => t.events = new[] { new Timeline.Event { target = synced, time = 1, duration = 1 } });
        On<Timeline>(t => { t.pauseSync = false; t.events = new[] { new Timeline.Event { target = free, time = 1, duration = 1 } }; });

        Host.Run(1.2f);
        Assert.True(synced.activeSelf && free.activeSelf);
        // During the 2 s pause the synced event, on since 1 s, holds; the free one passes its 2 s
        // end and turns off.
        Director.isPaused = true;
        Host.Run(2f);
        Assert.True(synced.activeSelf);
        Assert.False(free.activeSelf);
        Director.isPaused = false;
        // After resuming, synced time goes 1.2 → 1.7 → 2.2 s, so the event ends in the second half
        // second and the timeline's object then deactivates.
        Host.Run(0.5f);
        Assert.True(timeline.gameObject.activeSelf);
        Host.Run(0.5f);
        Assert.False(synced.activeSelf || timeline.gameObject.activeSelf);
    }

    [Fact]
    public void WithoutAConductorTheStaticsFallBackAndCallbacksAreIgnored()
    {
        // A second reset leaves no Conductor, as the null check below confirms, so every static
        // falls back.
        Host.Reset();
        On<ConductorPause>();
        On<ConductorReset>();
        On<ConductorStop>();
        var debug = On<DebugConductor>();
        var text = Build("DebugBeat", go => { go.AddComponent<TextMesh>(); go.AddComponent<DebugBeat>(); }).GetComponent<TextMesh>();
        Host.Frame();
        Assert.Null(Nexus.If<Conductor>());
        // The fallbacks are 120 bpm, an empty readout, infinite time to any beat, and
        // RoundTimeToBeat returning its input.
        Assert.Equal(120f, debug.bpm);
        Assert.Equal("BEAT: ", text.text);
        Assert.Equal(float.PositiveInfinity, Conductor.TimeToBeat(4));
        Assert.Equal(0.9f, Conductor.RoundTimeToBeat(0.9f));

        _play = ScriptableObject.CreateInstance<Label>();
        Start();
        Assert.NotNull(Nexus.If<Conductor>());
        // After Shutdown the song keeps playing in AkHost, but the beat clock stays at 0 and
        // nothing is logged as a fault.
        Nexus.Shutdown();
        Host.Run(1f);
        Assert.True(AkHost.IsPlaying(Song, _music));
        Assert.Equal(0, Conductor.beatCount);
        Assert.False(Faults());
    }

    [Fact]
    public void WatchesInThePastAreRefusedAndABeatWindowOpensAtOnce()
    {
        Start();
        // After 2 s the clock is past beat 2, so the one-shot below is refused; the window around
        // beat 0 opens on creation and closes between 0.2 and 0.3 s later.
        Host.Run(2f);
        GameObject late = Off(), window = Off();
        On<EnableOnBeat>(e => { e.repeat = false; e.beatOffset = 2; e.target = late; });
        On<EnableOnBeatWindow>(e => { e.beat = 0; e.window = 0.25f; e.target = window; });
        Assert.True(window.activeSelf);
        Host.Run(0.2f);
        Assert.True(window.activeSelf);
        Host.Run(0.1f);
        Assert.False(window.activeSelf);
        Host.Run(2f);
        Assert.False(late.activeSelf);
    }

    [Fact]
    public void PulsesRepeatUntilDisabledAndOneShotsReturnAfterAReset()
    {
        // At 0.4 s per beat, beat 2 arrives at 0.4 s and beat 4 at 1.2 s.
        Start(150);
        GameObject pulsed = Off(), once = Off();
        var pulse = On<EnableOnBeat>(e => { e.beatOffset = 2; e.target = pulsed; });
        On<EnableOnBeat>(e => { e.repeat = false; e.beatOffset = 4; e.target = once; });
        Host.Run(0.85f);
        Assert.True(pulsed.activeSelf);
        pulsed.SetActive(false);

        // After Reset the count restarts from 0: nothing by 0.5 s, beat 2 by 0.9 s, and the
        // repeating pulse fires again.
        On<ConductorReset>();
        Assert.Equal(0, Conductor.beatCount);
        Host.Run(0.5f);
        Assert.False(pulsed.activeSelf);
        Host.Run(0.4f);
        Assert.Equal(2, Conductor.beatCount);
        Assert.True(pulsed.activeSelf);
        pulsed.SetActive(false);
        // Disabling stops the pulse, while the one-shot made before the reset still fires when the
        // new beat 4 comes.
        pulse.enabled = false;
        Host.Run(0.4f);
        Assert.False(once.activeSelf);
        Host.Run(0.4f);
        Assert.Equal(4, Conductor.beatCount);
        Assert.True(once.activeSelf);
        Assert.False(pulsed.activeSelf);
    }

    [Fact]
    public void PlayWhilePausedWaitsForResumeAndAStopInBetweenOnlyCancelsIt()
    {
        Start();
        On<ConductorStop>();
        Host.Frame();
        // With the music stopped and the conductor paused, Play only waits: no activation and no
        // new post until Resume.
        On<ConductorPause>();
        var next = ScriptableObject.CreateInstance<Label>();
        var nextMusic = Build("Next", go => { go.AddComponent<AkEvent>().eventID = (int)Song; go.AddComponent<Pin>().label = next; });
        nextMusic.SetActive(false);
        On<ConductorPlay>(p => p.playLabel = next);
        Assert.False(nextMusic.activeSelf);
        Assert.Single(AkHost.posted);
        _conductor.Resume();
        Assert.True(nextMusic.activeSelf && Conductor.isPlaying);
        Assert.False(_music.activeSelf);
        Assert.Same(nextMusic, AkHost.posted[1].gameObject);

        Host.Run(1f);
        int beats = Conductor.beatCount;
        // The Play queued while paused is dropped by the Stop that follows, so Resume carries on
        // the current track and its beat count instead of switching or stopping.
        _conductor.Pause();
        On<ConductorPlay>(p => p.playLabel = _play);
        On<ConductorStop>();
        _conductor.Resume();
        Host.Run(0.5f);
        Assert.True(nextMusic.activeSelf && AkHost.IsPlaying(Song, nextMusic));
        Assert.Equal(beats + 1, Conductor.beatCount);
    }

    [Fact]
    public void CuesFireOnceOrRepeatStopWhenDisabledAndNullMarkersAreIgnored()
    {
        // Cues named drop come at positions 1 and 3, near 0.5 and 1.5 s, and the flash marker at
        // 2, near 1 s, reaches EnableOnUserCue as a cue; the unnamed marker must cause no fault.
        Start(120, ("drop", 1), ("drop", 3));
        AkHost.AddMarker(Song, null, 2);
        AkHost.AddMarker(Song, "flash", 2);
        GameObject once = Off(), always = Off(), cancelled = Off(), marked = Off();
        On<EnableOnUserCue>(e => { e.cue = "drop"; e.target = once; });
        On<EnableOnUserCue>(e => { e.cue = "drop"; e.repeat = true; e.target = always; });
        On<EnableOnUserCue>(e => { e.cue = "drop"; e.target = cancelled; }).enabled = false;
        On<EnableOnUserCue>(e => { e.cue = "flash"; e.target = marked; });

        Host.Run(0.5f);
        Assert.True(once.activeSelf && always.activeSelf);
        once.SetActive(false);
        always.SetActive(false);
        // By 1.52 s the second drop has come: only the repeating watch fires again, and the
        // disabled one never fires.
        Host.Run(1f);
        Assert.False(once.activeSelf || cancelled.activeSelf);
        Assert.True(always.activeSelf && marked.activeSelf);
        Assert.False(Faults());
    }
}
