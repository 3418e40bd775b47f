// Host side of the Wwise stand-in: each music event's tempo, cues and markers, the clocks of the playing events, and the log of posted events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class AkHost
{
    /// <summary>One call of AkSoundEngine.PostEvent: name is null when posted by id.</summary>
    public class PostedEvent
    {
        public string name;
        public uint eventId;
        public GameObject gameObject;
        public uint playingId;
    }

    class Music
    {
        public double secondsPerBeat;
        public int beatsPerBar;
        public (string label, float beat)[] cues = new (string, float)[0];
        public (string label, float beat)[] markers = new (string, float)[0];

        public double At(double beat) { return beat * secondsPerBeat; }
    }

    class Playing
    {
        public uint playingId, eventId, flags;
        public GameObject gameObject;
        public AkCallbackManager.EventCallback callback;
        public object cookie;
        public Music music;
        public double time;
        public bool paused, stopped;
        public long nextBeat, nextBar;
        public int nextCue, nextMarker;
    }

    // A boundary this close after the clock counts as passed, so float frame steps do not put it
    // a frame late.
    const double Epsilon = 1e-5;

    static readonly Dictionary<uint, Music> music = new Dictionary<uint, Music>();
    static readonly List<Playing> playing = new List<Playing>();
    static uint lastPlayingId;

    /// <summary>Every event posted since the last Host.Reset, in order.</summary>
    public static readonly List<PostedEvent> posted = new List<PostedEvent>();
    /// <summary>How often AkTerminator.Terminate ran since the last Host.Reset.</summary>
    public static int terminations;

    static AkHost()
    {
        Host.onFrame += Frame;
        Host.onReset += Clear;
    }

    /// <summary>Gives the music event its tempo and user cues (name at beat; beat 0 is the
    /// start). Events posted afterwards run on it; without it an event sends no callbacks.</summary>
    public static void SetMusic(uint eventId, float beatsPerMinute, int beatsPerBar, params (string cue, float beat)[] userCues)
    {
        if (beatsPerMinute <= 0 || beatsPerBar <= 0)
            throw new ArgumentException("tempo and beats per bar must be positive");
        music[eventId] = new Music
        {
            secondsPerBeat = 60.0 / beatsPerMinute,
            beatsPerBar = beatsPerBar,
            cues = userCues.OrderBy(c => c.beat).ToArray(),
        };
    }

    /// <summary>Adds a marker with the label at the beat to music given by SetMusic.</summary>
    public static void AddMarker(uint eventId, string label, float beat)
    {
        Music m;
        if (!music.TryGetValue(eventId, out m))
            throw new InvalidOperationException("SetMusic first for event " + eventId);
        m.markers = m.markers.Append((label, beat)).OrderBy(c => c.beat).ToArray();
    }

    /// <summary>Whether the music event is playing (paused or not) on the object.</summary>
    public static bool IsPlaying(uint eventId, GameObject gameObject)
    {
        return playing.Any(p => !p.stopped && p.eventId == eventId && ReferenceEquals(p.gameObject, gameObject));
    }

    public static bool IsPaused(uint eventId, GameObject gameObject)
    {
        return playing.Any(p => !p.stopped && p.paused && p.eventId == eventId && ReferenceEquals(p.gameObject, gameObject));
    }

    internal static uint Post(string name, uint eventId, GameObject gameObject, uint flags,
        AkCallbackManager.EventCallback callback, object cookie)
    {
        uint id = ++lastPlayingId;
        posted.Add(new PostedEvent { name = name, eventId = eventId, gameObject = gameObject, playingId = id });
        Music m;
        if (name == null && music.TryGetValue(eventId, out m))
            playing.Add(new Playing
            {
                playingId = id, eventId = eventId, flags = flags, gameObject = gameObject,
                callback = callback, cookie = cookie, music = m,
            });
        return id;
    }

    internal static void Act(uint eventId, AkActionOnEventType action, GameObject gameObject, uint playingId)
    {
        foreach (Playing p in playing)
        {
            if (p.eventId != eventId || (gameObject is object && !ReferenceEquals(p.gameObject, gameObject))
                || (playingId != 0 && p.playingId != playingId))
                continue;
            if (action == AkActionOnEventType.AkActionOnEventType_Pause)
                p.paused = true;
            else if (action == AkActionOnEventType.AkActionOnEventType_Resume)
                p.paused = false;
            else
                p.stopped = true;
        }
        playing.RemoveAll(p => p.stopped);
    }

    internal static void StopAll()
    {
        foreach (Playing p in playing)
            p.stopped = true;
        playing.Clear();
    }

    internal static void Terminate()
    {
        StopAll();
        terminations++;
    }

    static void Clear()
    {
        StopAll();
        music.Clear();
        posted.Clear();
        terminations = 0;
        lastPlayingId = 0;
    }

    /// <summary>Advances each playing clock by the frame's time and sends what it passed.
    /// Music on a destroyed object stops.</summary>
    static void Frame()
    {
        float dt = Time.deltaTime;
        foreach (Playing p in playing.ToArray())
        {
            if (p.stopped)
                continue;
            if (p.gameObject is object && p.gameObject == null)
                p.stopped = true;
            else if (!p.paused)
            {
                p.time += dt;
                Deliver(p);
            }
        }
        playing.RemoveAll(p => p.stopped);
    }

    /// <summary>Sends every boundary up to the clock in time order; at one instant the bar comes
    /// before the beat, then cues, then markers.</summary>
    static void Deliver(Playing p)
    {
        Music m = p.music;
        while (!p.stopped && !p.paused)
        {
            double bar = m.At(p.nextBar * m.beatsPerBar);
            double beat = m.At(p.nextBeat);
            double cue = p.nextCue < m.cues.Length ? m.At(m.cues[p.nextCue].beat) : double.MaxValue;
            double marker = p.nextMarker < m.markers.Length ? m.At(m.markers[p.nextMarker].beat) : double.MaxValue;
            double t = Math.Min(Math.Min(bar, beat), Math.Min(cue, marker));
            if (t > p.time + Epsilon)
                return;

            var segment = new AkSegmentInfo
            {
                fBeatDuration = (float)m.secondsPerBeat,
                fBarDuration = (float)(m.secondsPerBeat * m.beatsPerBar),
            };
            if (bar == t)
            {
                p.nextBar++;
                Send(p, AkCallbackType.AK_MusicSyncBar, new AkCallbackManager.AkMusicSyncCallbackInfo { segmentInfo = segment });
            }
            else if (beat == t)
            {
                p.nextBeat++;
                Send(p, AkCallbackType.AK_MusicSyncBeat, new AkCallbackManager.AkMusicSyncCallbackInfo { segmentInfo = segment });
            }
            else if (cue == t)
            {
                string label = m.cues[p.nextCue++].label;
                Send(p, AkCallbackType.AK_MusicSyncUserCue,
                    new AkCallbackManager.AkMusicSyncCallbackInfo { segmentInfo = segment, pszUserCueName = label });
            }
            else
            {
                string label = m.markers[p.nextMarker++].label;
                Send(p, AkCallbackType.AK_Marker, new AkCallbackManager.AkMarkerCallbackInfo { strLabel = label });
            }
        }
    }

    /// <summary>To the posted callback if its flags ask for the type, then as a message through
    /// the object's AkEvents for this event.</summary>
    static void Send(Playing p, AkCallbackType type, object info)
    {
        if ((p.flags & (uint)type) != 0 && p.callback != null)
            Guard(() => p.callback(p.cookie, type, info));

        if (p.gameObject == null)
            return;
        foreach (AkEvent ev in p.gameObject.GetComponents<AkEvent>())
        {
            if (ev == null || (uint)ev.eventID != p.eventId || string.IsNullOrEmpty(ev.callbackFunction)
                || (ev.callbackFlags & type) == 0)
                continue;
            GameObject target = ev.callbackObject != null ? ev.callbackObject : p.gameObject;
            SendMessage(target, ev.callbackFunction, new AkEventCallbackMsg { type = type, sender = p.gameObject, info = info });
        }
    }

    /// <summary>As Unity's SendMessage: calls the method of that name (public or not, the most
    /// derived declaration) on every script of an active object.</summary>
    static void SendMessage(GameObject target, string method, AkEventCallbackMsg msg)
    {
        if (!target.activeInHierarchy)
            return;
        foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>())
        {
            if (b == null)
                continue;
            MethodInfo m = FindMessage(b.GetType(), method);
            if (m != null)
                Guard(() => m.Invoke(b, m.GetParameters().Length == 0 ? null : new object[] { msg }));
        }
    }

    static MethodInfo FindMessage(Type type, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (MethodInfo m in type.GetMethods(flags))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (m.Name == name && (ps.Length == 0 || (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(typeof(AkEventCallbackMsg)))))
                    return m;
            }
        return null;
    }

    /// <summary>An exception in a callback is logged, as the integration does, and the music goes
    /// on.</summary>
    static void Guard(Action call)
    {
        try
        {
            call();
        }
        catch (Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            Debug.LogError("Wwise callback: " + e);
        }
    }
}
