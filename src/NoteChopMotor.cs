/*
 * Drives notes that must be struck inside a window around their beat, through four Conductor steps
 * per note. At the warmup time before the beat, it spawns a random projectile at startPoint and an
 * indicator, and marks the note Warmup. preBeatWindow beats before the beat, the note goes Hot and
 * a NoteTrigger is spawned on the projectile. postBeatWindow beats after, a note still Hot becomes
 * Miss and the result is scored, and the cooldown time after the beat all parts go back to the
 * pool.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System;

[AddComponentMenu("Uber/Note/NoteChopMotor")]
public class NoteChopMotor : NoteBaseMotor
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
        // The two windows may differ: with preBeatWindow 0.125 and postBeatWindow 0.25, a note on
        // beat 8 is Hot from beat 7.875 to 8.25.
        NotifyNote<StartBeatToken>(note, -preBeatWindow);
        NotifyNote<EndBeatToken>(note, postBeatWindow);
        NotifyNote<EndNoteToken>(note, 0.0f, _adjCooldownTime);
    }

    protected override void DequeueNote(Note note)
    {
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

    /// <summary>
    /// This only updates visuals; scoring goes through base.NoteStatusChanged, which EndBeat calls
    /// once the window closes.
    /// </summary>
    public override void NoteStatusChanged(Note note)
    {
        items.GetValueOrDefault(note)?.NoteStatusChanged();
        indicators.GetValueOrDefault(note)?.NoteStatusChanged();
    }

    void StartNote(Note note)
    {
        // A note started already, and queued again by a tempo change or reset, keeps its parts.
        if (items.ContainsKey(note)) return;
        var projectile = PrefabPool.Spawn<NoteProjectile>(food.Random(), this, note.transform, startPoint.position, startPoint.rotation, false);
        projectile.note = note;
        // The projectile's duration equals the warmup, the span from this step to the note's beat.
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
        // The trigger sits on the projectile when it exists, otherwise on the note.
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
            (motor as NoteChopMotor).StartNote(note);
        }
    }

    class StartBeatToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteChopMotor).StartBeat(note);
        }
    }

    class EndBeatToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteChopMotor).EndBeat(note);
        }
    }

    class EndNoteToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteChopMotor).EndNote(note);
        }
    }
}
