/*
 * Activates and deactivates GameObjects on musical beats counted from the moment this component is
 * enabled. OnEnable turns each Event into one or two beat watches on the Conductor. Each watch
 * carries a pooled BeatOp token naming the target and the state to set. When the Conductor calls
 * Beat, the token is applied and returned to the pool. OnDisable cancels every pending watch and
 * can switch all targets off.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/**
 * When enabled, activates each event's target when its beat comes 'round.
 */
[AddComponentMenu("Uber/Conductor/BeatTimeline")]
public class BeatTimeline : MonoBehaviour, Conductor.IWatcher
{
    public Event[] events = new Event[] { };

    [TooltipAttribute("Disables all targets when the Timeline is disabled")]
    public bool cleanup = true;

    [ContextMenu("Sort Events")]
    void SortEvents()
    {
        // Reorders the events array in place, earliest beat first.
        Array.Sort<Event>(events, _sortEventsByBeat);
    }

    static EventsByBeat _sortEventsByBeat = new EventsByBeat();

    class EventsByBeat : IComparer<Event>
    {
        int IComparer<Event>.Compare(Event x, Event y)
        {
            return x.beat.CompareTo(y.beat);
        }
    }

    class BeatOp
    {
        public GameObject target;
        public bool on;
        public bool flash;
    }

    BeatOp NewBeatOp(GameObject target, bool on, bool flash)
    {
        // Reuses an op from the static pool shared by every BeatTimeline, and allocates a new one
        // only when the pool yields none.
        BeatOp op = _beatOpTrash.PopOrDefault() ?? new BeatOp();

        op.target = target;
        op.on = on;
        op.flash = flash;

        return op;
    }

    void DeleteBeatOp(BeatOp op)
    {
        // Clears the target so a pooled op holds no reference to a scene object.
        op.target = null;

        _beatOpTrash.Add(op);
    }

    static List<BeatOp> _beatOpTrash = new List<BeatOp>();

    void OnEnable()
    {
        Conductor conductor = Nexus.Get<Conductor>();

        float currentBeat = Conductor.currentBeat;

        foreach (Event e in events)
        {
            // A zero duration becomes a flash: the target is switched on and back off in one
            // callback.
            bool flash = e.duration == 0;

            // Beats are made absolute from the beat at enable time: at currentBeat 12.4, an event
            // at beat 4 with duration 2 turns on at 16.4 and off at 18.4, each shifted by its own
            // seconds offset.
            conductor.WatchOnBeat(this, this, currentBeat + e.beat, e.timeOffset, NewBeatOp(e.target, true, flash));

            // A negative duration, such as -1, schedules no off watch, so the target stays on.
            if (!flash && e.duration > 0)
                conductor.WatchOnBeat(this, this, currentBeat + e.beat + e.duration, e.durationTime, NewBeatOp(e.target, false, false));
        }
    }

    void OnDisable()
    {
        Nexus.Get<Conductor>().CancelOnBeat(this);

        if (cleanup)
            DisableAllTargets();
    }

    /** Turns off all target game objects. */
    void DisableAllTargets()
    {
        foreach (Event e in events)
            if (e.target)
                e.target.SetActive(false, this);
    }

    void Conductor.IWatcher.Beat(object token)
    {
        BeatOp op = token as BeatOp;

        // A destroyed target compares equal to null under Unity's equality, so the switch is
        // skipped, but the op is still returned to the pool.
        if (op.target)
        {
            op.target.SetActive(op.on, this);

            if (op.flash)
                op.target.SetActive(!op.on, this);
        }

        DeleteBeatOp(op);
    }

    void Conductor.IWatcher.Bar(object token)
    {
    }

    void Conductor.IWatcher.ChangeTempo()
    {
    }

    void Conductor.IWatcher.Reset()
    {
    }

    void Conductor.IWatcher.UserCue(string cue, object token)
    {
    }

    [System.Serializable]
    public struct Event
    {
        [TooltipAttribute("Game object to activate")]
        public GameObject target;

        [TooltipAttribute("Beat relative to enable time")]
        public float beat;

        [TooltipAttribute("Time offset from beat, in seconds")]
        public float timeOffset;

        [TooltipAttribute("How many beats to keep target activated.  Use -1 to never de-activate, 0 to immediately toggle.")]
        public float duration;
        
        [TooltipAttribute("Offset for duration, in seconds.")]
        public float durationTime;
    }
}
