/*
 * Drives strike notes through the same four steps as the chop motor, and throws the projectile off
 * with a NoteFlinger when a strike lands. StartNote spawns a random projectile at startPoint with
 * an indicator, and StartBeat puts a NoteTrigger on the projectile for the pre/post window.
 * EndBeat turns a still-Hot note to Miss and scores it, and EndNote retires everything.
 * NoteStatusChanged is where a hit note's projectile is stopped and flung, with perfect strikes
 * handled apart from ordinary ones.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System;

[AddComponentMenu("Uber/Note/NoteFlingMotor")]
public class NoteFlingMotor : NoteBaseMotor
{
    public List<NoteProjectile> food = new List<NoteProjectile>();
    /// <summary>
    /// Data stored under beatWindow loads into this field.
    /// </summary>
    [FormerlySerializedAs("beatWindow")]
    public float preBeatWindow = 0.125f;
    public float postBeatWindow = 0.125f;
    public float warmupTime = 1.0f;
    public float cooldownTime = 1.0f;
    public NoteTrigger trigger;
    public NoteIndicator indicator;
    public Transform startPoint;

    /// <summary>
    /// Ordinary hits pick one of these targets at random, and perfect hits use perfectFlingPoint;
    /// each kind has its own fling time.
    /// </summary>
    public List<Transform> hitFlingPoints = new List<Transform>();
    public float hitFlingTime = 0.75f;
    public Transform perfectFlingPoint;
    public float perfectFlingTime = 0.5f;

    private Dictionary<Note, NoteTrigger> triggers = new Dictionary<Note, NoteTrigger>();
    private Dictionary<Note, NoteIndicator> indicators = new Dictionary<Note, NoteIndicator>();
    private Dictionary<Note, NoteProjectile> items = new Dictionary<Note, NoteProjectile>();

    /// <summary>
    /// Both stay 0 until OnChangeTempo first sets them.
    /// </summary>
    private float _adjWarmupTime;
    private float _adjCooldownTime;

    public float adjWarmupTime { get { return _adjWarmupTime; } }
    public float adjCooldownTime { get { return _adjCooldownTime; } }

    protected override void EnqueueNote(Note note)
    {
        NotifyNote<StartNoteToken>(note, 0.0f, -_adjWarmupTime);
        // For a note on beat 12 with windows 0.125 and 0.25, the trigger exists from beat 11.875
        // to 12.25.
        NotifyNote<StartBeatToken>(note, -preBeatWindow);
        NotifyNote<EndBeatToken>(note, postBeatWindow);
        NotifyNote<EndNoteToken>(note, 0.0f, _adjCooldownTime);
    }

    protected override void DequeueNote(Note note)
    {
        // Forgetting a note tears its parts down at once.
        EndNote(note);
    }

    protected override void OnChangeTempo()
    {
        base.OnChangeTempo();
        _adjWarmupTime = Conductor.RoundTimeToBeat(warmupTime);
        _adjCooldownTime = Conductor.RoundTimeToBeat(cooldownTime);
        foreach (var item in items.ValuesExt())
        {
            item.duration = adjWarmupTime;
        }
    }

    public override void NoteStatusChanged(Note note)
    {
        // This is a visual reaction only; scoring happens in EndBeat through the base method. A
        // note without a projectile still updates its indicator.
        var projectile = items.GetValueOrDefault(note);
        if (projectile != null)
        {
            projectile.NoteStatusChanged();

            if (note.isHit)
            {
                // Stop is called before the flinger takes over the Rigidbody. EnsureComponent
                // reuses a NoteFlinger already on the projectile.
                projectile.Stop();
                var flinger = projectile.gameObject.EnsureComponent<NoteFlinger>();
                // A Perfect note gets the dedicated point and time, with perfect set to true; any
                // other hit takes a random hitFlingPoints entry.
                if (note.status == Note.NoteStatus.Perfect)
                {
                    flinger.Fling(perfectFlingPoint, perfectFlingTime, true);
                }
                else
                {
                    flinger.Fling(hitFlingPoints.Random(), hitFlingTime, false);
                }
            }
        }

        indicators.GetValueOrDefault(note)?.NoteStatusChanged();
    }

    void StartNote(Note note)
    {
        // A note started already, and queued again by a tempo change or reset, keeps its parts.
        if (items.ContainsKey(note)) return;
        var projectile = PrefabPool.Spawn<NoteProjectile>(food.Random(), this, note.transform, startPoint.position, startPoint.rotation, false);
        projectile.note = note;
        projectile.duration = adjWarmupTime;
        items.Add(note, projectile);
        projectile.gameObject.SetActive(true, this);
        var newIndicator = PrefabPool.Spawn<NoteIndicator>(indicator, this, note.transform, note.transform.position, note.transform.rotation, false);
        newIndicator.note = note;
        indicators.Add(note, newIndicator);
        newIndicator.gameObject.SetActive(true, this);
        note.gameObject.SetActive(true, this);
        note.status = Note.NoteStatus.Warmup;
    }

    void StartBeat(Note note)
    {
        note.status = Note.NoteStatus.Hot;
        // The trigger follows the projectile when present, otherwise the note.
        var trans = items.GetValueOrDefault(note)?.transform ?? note.transform;
        var newTrigger = PrefabPool.Spawn<NoteTrigger>(trigger, this, trans, trans.position, trans.rotation, false);
        newTrigger.note = note;
        triggers.Add(note, newTrigger);
        newTrigger.gameObject.SetActive(true, this);
    }

    void EndBeat(Note note)
    {
        // A note that no judgement moved off Hot counts as a Miss.
        if (note.status == Note.NoteStatus.Hot) note.status = Note.NoteStatus.Miss;
        PrefabPool.Retire(triggers.Take(note), this);
        base.NoteStatusChanged(note);
    }

    void EndNote(Note note)
    {
        note.gameObject.SetActive(false, this, true);
        PrefabPool.Retire(triggers.Take(note), this);
        PrefabPool.Retire(items.Take(note), this);
        PrefabPool.Retire(indicators.Take(note), this);
    }

    class StartNoteToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteFlingMotor).StartNote(note);
        }
    }

    class StartBeatToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteFlingMotor).StartBeat(note);
        }
    }

    class EndBeatToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteFlingMotor).EndBeat(note);
        }
    }

    class EndNoteToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteFlingMotor).EndNote(note);
        }
    }
}
