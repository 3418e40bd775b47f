/*
 * Tracks musical time from Wwise music callbacks and drives beat, bar, user-cue and tempo
 * notifications to registered watchers. Play activates the music object and attaches an AkWatcher,
 * which posts its Wwise event and forwards beat, bar, user-cue and marker callbacks to HandleBeat,
 * HandleBar and HandleUserCue. Those handlers update counts and track times, and Update
 * interpolates the fraction since the last callback before running the beat and bar schedulers.
 * The schedulers read the static properties through their clocks. Pause and Resume pause Wwise,
 * shift the stored callback times by the paused span and replay any Play requested meanwhile. The
 * static properties read the single Nexus instance and fall back to defaults when there is none.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[AddComponentMenu("Uber/Nexus/Conductor")]
public class Conductor : Nexus.Client<Conductor>, Director.IPauseWatcher, Director.ISceneWatcher
{
    /** These are the watchers all beats/bars/userCues will be sent to. */
    public interface IWatcher
    {
        void Beat(object token);
        void Bar(object token);
        void UserCue(string cue, object token);
        void Reset();
        void ChangeTempo();
    }

    /// <summary>
    /// True between Play and Stop. Update, pause requests and RoundTimeToBeat all check this flag.
    /// </summary>
    private bool _playing = false;        
    public GameObject onStop;

    bool _paused = false;
    public GameObject onPause;
    public GameObject onResume;
    /// <summary>
    /// Set when Play is called during a pause; Resume then replays _playWhilePaused, and Stop only
    /// clears the flag.
    /// </summary>
    bool _playedWhilePaused = false;
    GameObject _playWhilePaused;

    private GameObject _currentPlay;

    /* Beat and Bar events pass along the bits of data that are required to 
     * compute the current track time and associated values. */
    private float? _secondsPerBeat;
    private float? _secondsPerBar;

    /* Fraction of beat/bar since last occurrence.  These are used to compute
     * off-event time. */
    private float _beatFrac;
    private float _barFrac;

    /* Time of last beat/bar. These are used to make sure we don't ever
     * estimate that a beat/bar has happened before the event was received. */
    private float? _lastBeatTime;
    private float? _lastBarTime;

    /* Time at track start.  The 'Track time' is always relative to this value. */
    private float _trackStartTime;

    /** The track time of the beat / bar we are currently waiting for. */
    private float _trackBeatTime;
    private float _trackBarTime;

    /** The number of [beats / bars] that have transpired since track start. */
    private int _beatCount;
    private int _barCount;

    /** If non-null, this is the value of Time.time that _paused was set to true. */
    float? _pauseTime;

    // EVENT SCHEDULERS ====================================================

    PeriodicEventScheduler<IWatcher, float>
        _beatEventScheduler = new PeriodicEventScheduler<IWatcher, float>(new BeatEventClock());

    PeriodicEventScheduler<IWatcher, float>
        _barEventScheduler = new PeriodicEventScheduler<IWatcher, float>(new BarEventClock());

    /// <summary>
    /// The action handed to both schedulers on Reset; it calls IWatcher.Reset on each watcher it is
    /// applied to.
    /// </summary>
    static WatcherResetter _watcherResetter = new WatcherResetter();

    class WatcherResetter : IAction<IWatcher>
    {
        void IAction<IWatcher>.Eval(IWatcher watcher)
        {
            watcher.Reset();
        }
    }

    // BEAT ================================================================

    class BeatEventClock : PeriodicEventScheduler<IWatcher, float>.IClock
    {
        /// <summary>
        /// Track time of the beat being waited on, plus the elapsed fraction of the current beat.
        /// </summary>
        public float Now
        {
            get
            {
                return trackPlayTime;
            }
        }

        public float Period
        {
            get
            {
                return secondsPerBeat;
            }
        }

        public float GetEventTime(float index, float offset)
        {
            // Projects from the beat being waited on, using the current tempo. For example, with
            // trackBeatTime 10, beatCount 20 and 0.5 s per beat, index 24 plus offset 0.1 gives
            // 12.1. Before the first beat, track time 0 is beat 1, as the first beat makes it.
            return trackBeatTime + (index - Mathf.Max(beatCount, 1)) * secondsPerBeat + offset;
        }

        /// <summary>
        /// Turns a relative beat offset into an absolute beat index: with 20 beats received, offset
        /// 4 gives 24.
        /// </summary>
        public float ResolveEventOffset(float eventOffset)
        {
            return beatCount + eventOffset;
        }

        /// <summary>
        /// Notifies every tempo watcher whose owner still exists. Destroyed owners compare equal to
        /// null, and they are only noted inside the loop and purged after it.
        /// </summary>
        public void NotifyAdjustment()
        {
            bool needClean = false;

            foreach (TempoWatcher watcher in Nexus.Client<Conductor>.self._tempoWatchers.ValuesExt())
            {
                if (watcher.owner == null)
                    needClean = true;
                else
                    watcher.watcher.ChangeTempo();
            }

            // If there was a problem, clean.
            if (needClean)
                Nexus.Client<Conductor>.self.CleanTempoWatchers();
        }

        public void NotifyEvent(IWatcher watcher, object token)
        {
            watcher.Beat(token);
        }
    }

    /// <summary>
    /// One registration for a named cue; repeat decides whether it stays registered after the cue
    /// fires.
    /// </summary>
    struct CueEvent
    {
        public UnityEngine.Behaviour owner;
        public IWatcher watcher;
        public bool repeat;
        public object token;
    }

    /** Notification for change. */
    struct TempoWatcher
    {
        public int ownerId;
        public UnityEngine.Behaviour owner;
        public IWatcher watcher;
    }

    Dictionary<string, List<CueEvent>> _cues = new Dictionary<string, List<CueEvent>>();
    /// <summary>
    /// Shared static predicates. CueFinder's owner field is set just before each use.
    /// </summary>
    static CueFinder _cueFinder = new CueFinder();
    static CueNonRepeatFinder _cueNonRepeatFinder = new CueNonRepeatFinder();

    class CueFinder : IFunc<CueEvent, bool>
    {
        public UnityEngine.Behaviour owner;

        public bool Eval(CueEvent ce)
        {
            return ce.owner == owner;
        }
    }

    class CueNonRepeatFinder : IFunc<CueEvent, bool>
    {
        public bool Eval(CueEvent ce)
        {
            return !ce.repeat;
        }
    }

    Dictionary<int, TempoWatcher> _tempoWatchers = new Dictionary<int, TempoWatcher>();

    class BarEventClock : PeriodicEventScheduler<IWatcher, float>.IClock
    {
        public float Now
        {
            get
            {
                return trackPlayTime;
            }
        }

        public float Period
        {
            get
            {
                return secondsPerBar;
            }
        }

        /// <summary>
        /// Same projection as the beat clock: with trackBarTime 8, barCount 4 and 2 s per bar, bar
        /// 6 with no offset gives 8 + 2 * 2 = 12.
        /// </summary>
        public float GetEventTime(float index, float offset)
        {
            return trackBarTime + (index - Mathf.Max(barCount, 1)) * secondsPerBar + offset;
        }

        public float ResolveEventOffset(float eventOffset)
        {
            return barCount + eventOffset;
        }

        /// <summary>
        /// Bar timing changes notify no tempo watchers; only the beat clock does.
        /// </summary>
        public void NotifyAdjustment()
        {
        }

        public void NotifyEvent(IWatcher watcher, object token)
        {
            watcher.Bar(token);
        }
    }

    /** Resets all beat scheduling information. */
    public void Reset()
    {
        // Leaves the playing and paused state and all cue and tempo registrations as they are.
        // With the durations nulled, secondsPerBeat and secondsPerBar fall back to 0.5 and 2 until
        // the next callbacks.
        _secondsPerBeat = null;
        _secondsPerBar = null;

        _beatFrac = 0;
        _barFrac = 0;

        _lastBeatTime = null;
        _lastBarTime = null;

        _trackStartTime = 0;
        _trackBeatTime = 0;
        _trackBarTime = 0;

        _beatCount = 0;
        _barCount = 0;

        _beatEventScheduler.Reset(_watcherResetter);
        _barEventScheduler.Reset(_watcherResetter);
    }

    /// <summary>
    /// Play adds this to the played object and Stop destroys it. Awake expects an AkEvent on the
    /// same object and posts that event with beat, bar, user-cue and marker callbacks.
    /// </summary>
    public class AkWatcher : MonoBehaviour
    {
        int eventId = 0;

        void Awake()
        {
            AkEvent ev = GetComponent<AkEvent>();
            eventId = ev.eventID;
            AkSoundEngine.PostEvent((uint)eventId,
                gameObject,
                (uint)(AkCallbackType.AK_MusicSyncBeat | AkCallbackType.AK_MusicSyncBar | AkCallbackType.AK_MusicSyncUserCue | AkCallbackType.AK_Marker),
                Callback,
                this);
        }

        void Callback(object in_cookie, AkCallbackType in_type, object in_info)
        {
            // Callbacks that arrive when no Conductor exists are dropped.
            Conductor conductor = Nexus.If<Conductor>();

            if (conductor == null)
                return;

            switch (in_type)
            {
                case AkCallbackType.AK_MusicSyncBeat:
                    AkCallbackManager.AkMusicSyncCallbackInfo beatInfo = in_info as AkCallbackManager.AkMusicSyncCallbackInfo;
                    conductor.HandleBeat(beatInfo.segmentInfo.fBeatDuration);
                    break;

                case AkCallbackType.AK_MusicSyncBar:
                    AkCallbackManager.AkMusicSyncCallbackInfo barInfo = in_info as AkCallbackManager.AkMusicSyncCallbackInfo;
                    conductor.HandleBar(barInfo.segmentInfo.fBarDuration);
                    break;

                case AkCallbackType.AK_MusicSyncUserCue:
                    AkCallbackManager.AkMusicSyncCallbackInfo cueInfo = in_info as AkCallbackManager.AkMusicSyncCallbackInfo;
                    conductor.HandleUserCue(cueInfo.pszUserCueName);
                    break;
                // Markers go down the same path as user cues, keyed by their label, so cue
                // watchers receive both.
                case AkCallbackType.AK_Marker:
                    AkCallbackManager.AkMarkerCallbackInfo marker = in_info as AkCallbackManager.AkMarkerCallbackInfo;
                    conductor.HandleUserCue(marker.strLabel);
                    break;
            }
        }
    }

    public void Play(GameObject newPlayObj)
    {
        // Nothing else happens while paused: the current object keeps playing state and onStop is
        // left alone.
        if (_paused)
        {
            // Play requested while paused is deferred; Resume plays the object requested.
            _playedWhilePaused = true;
            _playWhilePaused = newPlayObj;
        }
        else
        {
            if (onStop != null)
                onStop.SetActive(false, this);
            
            _playing = true;

            _currentPlay = newPlayObj;

            if (_currentPlay != null)
            {
                _currentPlay.SetActive(true, this);
                _currentPlay.EnsureComponent<AkWatcher>();
            }
        }

        // Runs in both branches, so tempo watchers hear about a deferred play at once and again
        // when Resume replays it. Destroyed owners are skipped but not removed.
        foreach (TempoWatcher w in _tempoWatchers.ValuesExt())
            if (w.owner != null)
                w.watcher.ChangeTempo();
    }

    public void Stop()
    {
        // If a play was deferred during a pause, Stop only cancels that request and leaves the
        // current playback running.
        if (!_playedWhilePaused)
        {
            if (_currentPlay != null)
            {
                _currentPlay.SetActive(false, this);
                AkWatcher watcher = _currentPlay.GetComponent<AkWatcher>();
                if (watcher)
                    Destroy(watcher);
            }

            _playing = false;
            StartCoroutine(CoStop());
        }

        _playedWhilePaused = false;
    }

    /// <summary>
    /// Stops all Wwise sounds, then switches onStop on, off and on again across two frames, so
    /// components under it see an enable, a disable and a second enable. Each step is skipped when
    /// Unwrap returns null.
    /// </summary>
    IEnumerator CoStop()
    {
        AkSoundEngine.StopAll();

        onStop.Unwrap()?.SetActive(true, this);
        yield return null;

        onStop.Unwrap()?.SetActive(false, this);
        yield return null;

        onStop.Unwrap()?.SetActive(true, this);
    }

    /**
     * Watch a beat offset relative to the current beat to the absolute beat calculated at game start.  
     */
    public bool WatchOnBeat(UnityEngine.Behaviour target, IWatcher watcher, float beat, float timeOffset, object token = null)
    {
        // BeatTimeline passes an absolute beat here: the current beat plus its event beat.
        return _beatEventScheduler.WatchOnEvent(target, watcher, beat, timeOffset, token);
    }

    /**
     * Cancel all watchers on beats for owner.
     */
    public void CancelOnBeat(UnityEngine.Behaviour owner)
    {
        _beatEventScheduler.CancelOnEvent(owner);
    }

    /// <summary>
    /// A repeating registration, cancelled only by CancelPulseOnBeat and not by CancelOnBeat.
    /// </summary>
    public void PulseOnBeat(UnityEngine.Behaviour owner, IWatcher watcher, float beatOffset, float timeOffset, object token = null)
    {
        _beatEventScheduler.PulseOnEvent(owner, watcher, beatOffset, timeOffset, token);
    }

    public void CancelPulseOnBeat(UnityEngine.Behaviour owner)
    {
        _beatEventScheduler.CancelPulseOnEvent(owner);
    }

    public bool WatchOnBar(UnityEngine.Behaviour owner, IWatcher watcher, float bar, float timeOffset, object token = null)
    {
        return _barEventScheduler.WatchOnEvent(owner, watcher, bar, timeOffset, token);
    }

    public void CancelOnBar(UnityEngine.Behaviour owner)
    {
        _barEventScheduler.CancelOnEvent(owner);
    }

    public void PulseOnBar(UnityEngine.Behaviour owner, IWatcher watcher, float barOffset, float timeOffset, object token = null)
    {
        _barEventScheduler.PulseOnEvent(owner, watcher, barOffset, timeOffset, token);
    }

    public void CancelPulseOnBar(UnityEngine.Behaviour owner)
    {
        _barEventScheduler.CancelPulseOnEvent(owner);
    }
    
    public void WatchOnUserCue(UnityEngine.Behaviour target, IWatcher watcher, string cue, bool repeat, object token = null)
    {
        // Appends to the cue's list, so one owner may hold several entries for a cue.
        _cues.Ensure(cue).Add(new CueEvent { owner = target, watcher = watcher, repeat = repeat, token = token });
    }

    public void CancelOnUserCue(UnityEngine.Behaviour target, string cue)
    {
        List<CueEvent> events;

        if (_cues.TryGetValue(cue, out events))
        {
            // Removes every entry of this owner for the cue; other cues are untouched.
            _cueFinder.owner = target;
            events.RemoveIf(_cueFinder);
        }
    }

    public void WatchOnChangeTempo(UnityEngine.Behaviour target, IWatcher watcher)
    {
        int id = target.GetInstanceID();

        // Registering again for the same owner replaces the earlier watcher.
        _tempoWatchers[id] = new TempoWatcher { ownerId = id, owner = target, watcher = watcher };

        // While music is already playing, the watcher gets ChangeTempo at once instead of waiting
        // for the next Play.
        if (_playing)
            watcher.ChangeTempo();
    }

    public void CancelOnChangeTempo(UnityEngine.Behaviour target)
    {
        // A null target instead purges every entry whose owner has been destroyed.
        if (target != null)
            _tempoWatchers.Remove(target.GetInstanceID());
        else
            CleanTempoWatchers();
    }

    void CleanTempoWatchers()
    {
        // ToList runs the query to the end before any Remove, so the dictionary is not changed
        // while it is being enumerated.
        foreach (int k in 
            (from w in _tempoWatchers.ValuesExt()
            where w.owner == null
            select w.ownerId).ToList())
        {
            _tempoWatchers.Remove(k);
        }
    }

    public void Pause()
    {
        if (onResume != null)
            onResume.SetActive(false, this);

        // inform wwise to pause the current playing sound
        if (_currentPlay != null)
        {
            // Pauses each AkEvent on the current object through Wwise.
            foreach (AkEvent ev in _currentPlay.GetComponents<AkEvent>())
            {
                AkSoundEngine.ExecuteActionOnEvent(
                    (uint)ev.eventID,
                    AkActionOnEventType.AkActionOnEventType_Pause,
                    _currentPlay.gameObject,
                    0,
                    AkCurveInterpolation.AkCurveInterpolation_Linear,
                    0);
            }
        }

        _paused = true;
        // Recorded so that Resume can shift the last beat and bar times by the length of the
        // pause.
        _pauseTime = Time.time;

        if (onPause != null)
            onPause.SetActive(true, this);
    }

    public void Resume()
    {
        if (onPause != null)
            onPause.SetActive(false, this);

        if (_currentPlay != null )
        {
            foreach (AkEvent ev in _currentPlay.GetComponents<AkEvent>())
            {
                AkSoundEngine.ExecuteActionOnEvent(
                    (uint)ev.eventID,
                    AkActionOnEventType.AkActionOnEventType_Resume,
                    _currentPlay.gameObject,
                    0,
                    AkCurveInterpolation.AkCurveInterpolation_Linear,
                    0);
            }
        }

        _paused = false;

        // Adjust time of last beat/bar for time we were paused.
        // NOTE: this is also when we make up for Play being called when
        // game is paused!

        if (_pauseTime.HasValue)
        {
            // Example: last beat at 10.0, paused at 10.2, resumed at 15.2 gives delta 5, so the
            // last beat moves to 15.0 and Update sees 0.2 s elapsed, as before the pause. A null
            // last time stays null under lifted addition.
            float delta = Time.time - _pauseTime.Value;

            _lastBeatTime = _lastBeatTime + delta;
            _lastBarTime = _lastBarTime + delta;
            _pauseTime = null;
        }

        if (onResume != null)
            onResume.SetActive(true, this);

        if (_playedWhilePaused)
        {
            // Cleared before Play, and _paused is already false, so Play takes the normal path.
            _playedWhilePaused = false;
            Play(_playWhilePaused);
        }
    }

    /// <summary>
    /// Defaults of 0.5 s per beat and 2 s per bar apply when there is no conductor or no callback
    /// yet; beatsPerMinute then reads 120.
    /// </summary>
    public static float secondsPerBeat
    {
        get
        {
            return Nexus.Client<Conductor>.self?._secondsPerBeat ?? 0.5f;
        }
    }

    public static float beatsPerMinute
    {
        get
        {
            return 60 / secondsPerBeat;
        }
    }

    public static float secondsPerBar
    {
        get
        {
            return Nexus.Client<Conductor>.self?._secondsPerBar ?? 2;
        }
    }

    public static float beatFrac
    {
        get
        {
            return Nexus.Client<Conductor>.self?._beatFrac ?? 0;
        }
    }

    public static float barFrac
    {
        get
        {
            return Nexus.Client<Conductor>.self?._barFrac ?? 0;
        }
    }

    public static float? lastBeatTime
    {
        get
        {
            return Nexus.Client<Conductor>.self?._lastBeatTime;
        }
    }

    public static float? lastBarTime
    {
        get
        {
            return Nexus.Client<Conductor>.self?._lastBarTime;
        }
    }

    public static bool isPlaying
    {
        get
        {
            return Nexus.Client<Conductor>.self?._playing ?? false;
        }
    }

    public static bool isPaused
    {
        get
        {
            return Nexus.Client<Conductor>.self?._paused ?? false;
        }
    }

    public static float? trackStartTime
    {
        get
        {
            return Nexus.Client<Conductor>.self?._trackStartTime;
        }
    }

    public static float trackBeatTime
    {
        get
        {
            return Nexus.Client<Conductor>.self?._trackBeatTime ?? 0;
        }
    }

    public static float trackBarTime
    {
        get
        {
            return Nexus.Client<Conductor>.self?._trackBarTime ?? 0;
        }
    }

    /// <summary>
    /// Example: trackBeatTime 10, beatFrac 0.4 and 0.5 s per beat give 10.2. Before any beat
    /// duration is known it stays at trackBeatTime.
    /// </summary>
    public static float trackPlayTime
    {
        get
        {
            if (Nexus.Client<Conductor>.self == null)
                return 0;

            float t = Nexus.Client<Conductor>.self._trackBeatTime;
            float f = Nexus.Client<Conductor>.self._beatFrac;
            float s = Nexus.Client<Conductor>.self._secondsPerBeat ?? 0;
            
            return t + f * s;
        }
    }

    public static int beatCount
    {
        get
        {
            return Nexus.Client<Conductor>.self?._beatCount ?? 0;
        }
    }

    public static int barCount
    {
        get
        {
            return Nexus.Client<Conductor>.self?._barCount ?? 0;
        }
    }

    /// <summary>
    /// Update clamps the fraction at 0.99, so the value never reaches the next whole beat before
    /// that beat's callback arrives.
    /// </summary>
    public static float currentBeat
    {
        get
        {
            return (Nexus.Client<Conductor>.self?._beatCount ?? 0) + (Nexus.Client<Conductor>.self?._beatFrac ?? 0);
        }
    }

    public static float currentBar
    {
        get
        {
            return (Nexus.Client<Conductor>.self?._barCount ?? 0) + (Nexus.Client<Conductor>.self?._barFrac ?? 0);
        }
    }

    /**
     * Returns the amount of time until the given beat.
     */
    public static float TimeToBeat(float beat)
    {
        // Infinite before the first beat. Example: beat 24 at current beat 20.5 and 0.5 s per beat
        // gives 1.75 s. Past beats give negative times.
        return beatCount > 0 ? (beat - currentBeat) * secondsPerBeat : float.PositiveInfinity;
    }

    /**
     * Returns the amouunt of time until the given bar.
     */
    public static float TimeToBar(float bar)
    {
        return barCount > 0 ? (bar - currentBar) * secondsPerBar : float.PositiveInfinity;
    }

    /**
     * Round the given time to the nearest beat.
     */
    public static float RoundTimeToBeat(float time)
    {
        // Returns the time unchanged when not playing. Example: 1.3 s at 0.5 s per beat is 2.6
        // beats, which rounds to 3, giving 1.5. While playing before the first beat, 1 s per beat
        // is used.
        if (!(Nexus.Client<Conductor>.self?._playing ?? false))
            return time;

        float beatSecs = Nexus.Client<Conductor>.self?._secondsPerBeat ?? 1;
        return (Mathf.Round(time / beatSecs)) * beatSecs;
    }

    public static string debugBeatText
    {
        get
        {
            if (Nexus.Client<Conductor>.self == null)
                return "";

            return string.Format("{0}/{1} ({2:N2}, @{3:N2})",
                beatCount, barCount, currentBeat, trackPlayTime);
        }
    }

    void HandleBeat(float beatDuration)
    {
        // Callbacks during a pause are ignored, so counts and track time do not advance.
        if (_paused)
            return;

        float time = Time.time;

        if (_beatCount == 0)
            _trackStartTime = time;

        _beatCount++;
        // Advances by the previous beat's duration before storing the new one, so the first beat
        // adds 0 and sits at track time 0. With 0.5 s beats, beats 1, 2 and 3 land at 0, 0.5 and
        // 1.0.
        _trackBeatTime += _secondsPerBeat ?? 0;

        _secondsPerBeat = beatDuration;
        _lastBeatTime = time;
        _beatFrac = 0;
    }

    void HandleBar(float barDuration)
    {
        if (_paused)
            return;

        float time = Time.time;

        // Same scheme as HandleBeat, except that track start time is left alone.
        _barCount++;

        _trackBarTime += _secondsPerBar ?? 0;

        _secondsPerBar = barDuration;
        _lastBarTime = time;
        _barFrac = 0;
    }

    /**
     * User cue marks will cue a method with the cue name.
     */
    void HandleUserCue(string cueName)
    {
        if (cueName == null)
            return;

        // After the callbacks, any list then stored under the name is appended to the surviving
        // entries and the result is stored back. When no repeat entry ran, evs is not stored back.
        List<CueEvent> evs = _cues.Take(cueName);

        if (evs == null)
            return;

        int nrep = 0;

        // Entries whose owner was destroyed are skipped and not counted toward nrep.
        foreach (CueEvent ce in evs)
            if (ce.owner != null)
            {
                // A failing watcher is logged with its owner as context and does not stop the
                // remaining watchers.
                try
                {
                    ce.watcher.UserCue(cueName, ce.token);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(string.Format("Conductor.UserCue encountered an exception while processing {0} for {1}: {2}",
                        cueName, ce.owner, e), ce.owner);
                }

                if (ce.repeat)
                    nrep++;
            }

        if (nrep == 0)
            return;

        evs.RemoveIf(_cueNonRepeatFinder);

        List<CueEvent> more = _cues.GetValueOrDefault(cueName);

        if (more != null)
            evs.AddRange(more);

        _cues[cueName] = evs;
    }

    void Update()
    {
        // Nothing runs while paused, stopped or before the first beat callback.
        if (_paused || !_playing || !_lastBeatTime.HasValue)
            return;

        if (_beatCount > 0)
        {
            float elapsed = Time.time - (_lastBeatTime ?? Time.time);

            // Example: last beat at 10.0, now 10.3 and 0.5 s per beat give 0.6.
            _beatFrac = Mathf.Clamp(elapsed / (_secondsPerBeat ?? 1), 0, 0.99f);
        }

        if (_barCount > 0)
        {
            float elapsed = Time.time - (_lastBarTime ?? Time.time);

            _barFrac = Mathf.Clamp(elapsed / (_secondsPerBar ?? 1), 0, 0.99f);
        }

        // Runs after the fractions are updated, so the clocks' Now reflects this frame.
        _beatEventScheduler.RunEvents();
        _barEventScheduler.RunEvents();
    }

    void Director.ISceneWatcher.OnChangeSceneFinished()
    {
        // A finished scene change clears all beat timing.
        Reset();
    }

    void Director.IPauseWatcher.Pause(bool isPaused)
    {
        // Pause requests while stopped are ignored, so no pause time is recorded.
        if (!_playing)
            return;

        if (isPaused)
            Pause();
        else
            Resume();
    }

    /// <summary>
    /// Registers for Director pause and scene events; End unregisters only if a Director still
    /// exists.
    /// </summary>
    protected override void Begin()
    {
        base.Begin();

        Director director = Nexus.Get<Director>();

        director.RegisterPause(this, this);
        director.AddSceneWatcher<Conductor>(this);
    }

    protected override void End()
    {
        Director director = Nexus.If<Director>();

        if (director)
        {
            director.UnregisterPause(this);
            director.RemoveSceneWatcher<Conductor>(this);
        }

        base.End();
    }

    [ContextMenu("Fake beat")]
    void FakeBeat()
    {
        // Editor aid: simulates a beat at the current beat duration, or 0.5 s when none is known
        // yet.
        HandleBeat(_secondsPerBeat ?? 0.5f);
    }
}
