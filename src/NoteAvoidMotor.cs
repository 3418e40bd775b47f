/*
 * Plays out notes whose window must be survived, through four Conductor steps per note. About the
 * warmup time before the note's beat, it spawns a random projectile at startPoint and an
 * indicator, and sets the note to Warmup. beatWindow beats before the beat, the note goes Hot and
 * a NoteAvoidTrigger rides on the projectile. beatWindow beats after the beat, a note still Hot
 * becomes Hit and is scored, and the cooldown time after the beat every part is retired.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[AddComponentMenu("Uber/Note/NoteAvoidMotor")]
public class NoteAvoidMotor : NoteBaseMotor
{
    public List<NoteProjectile> food = new List<NoteProjectile>();
    public float beatWindow = 0.125f;
    public float warmupTime = 1.0f;
    public float cooldownTime = 1.0f;
    public NoteAvoidTrigger trigger;
    public NoteIndicator indicator;
    public Transform startPoint;

    /// <summary>
    /// These maps tie each note to its live pool objects. The guard in StartNote keeps a re-queued
    /// note from adding a second projectile and indicator, which Dictionary.Add would reject.
    /// </summary>
    private Dictionary<Note, NoteAvoidTrigger> triggers = new Dictionary<Note, NoteAvoidTrigger>();
    private Dictionary<Note, NoteIndicator> indicators = new Dictionary<Note, NoteIndicator>();
    private Dictionary<Note, NoteProjectile> items = new Dictionary<Note, NoteProjectile>();

    /// <summary>
    /// Both stay 0 until OnChangeTempo first sets them, and EnqueueNote reads whatever they hold at
    /// that moment.
    /// </summary>
    private float _adjWarmupTime;
    private float _adjCooldownTime;

    public float adjWarmupTime { get { return _adjWarmupTime; } }
    public float adjCooldownTime { get { return _adjCooldownTime; } }

    protected override void EnqueueNote(Note note)
    {
        // Warmup and cooldown are time offsets around the note's beat, while the windows are beat
        // offsets. For a note on beat 16 with beatWindow 0.125, the trigger exists from beat
        // 15.875 to 16.125.
        NotifyNote<StartNoteToken>(note, 0.0f, -_adjWarmupTime);
        NotifyNote<StartBeatToken>(note, -beatWindow);
        NotifyNote<EndBeatToken>(note, beatWindow);
        NotifyNote<EndNoteToken>(note, 0.0f, _adjCooldownTime);
    }

    protected override void DequeueNote(Note note)
    {
        // Forgetting a note tears its parts down at once instead of waiting for the EndNote step.
        EndNote(note);
    }

    protected override void OnChangeTempo()
    {
        base.OnChangeTempo();
        _adjWarmupTime = Conductor.RoundTimeToBeat(warmupTime);
        _adjCooldownTime = Conductor.RoundTimeToBeat(cooldownTime);
        // Projectiles already spawned are given the new warmup as their duration.
        foreach (var item in items.ValuesExt())
        {
            item.duration = adjWarmupTime;
        }
    }

    public override void NoteStatusChanged(Note note)
    {
        items.GetValueOrDefault(note)?.NoteStatusChanged();
        indicators.GetValueOrDefault(note)?.NoteStatusChanged();
    }

    void StartNote(Note note)
    {
        // A note started already, and queued again by a tempo change or reset, keeps its parts.
        if (items.ContainsKey(note)) return;
        // The projectile is parented to the note but starts at startPoint. Its duration is the
        // warmup, the span between StartNote and the note's beat.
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
        // The trigger sits on the projectile when one exists, and falls back to the note itself.
        var trans = items.GetValueOrDefault(note)?.transform ?? note.transform;
        var newTrigger = PrefabPool.Spawn<NoteAvoidTrigger>(trigger, this, trans, trans.position, trans.rotation, false);
        newTrigger.note = note;
        triggers.Add(note, newTrigger);
        newTrigger.gameObject.SetActive(true, this);
    }

    void EndBeat(Note note)
    {
        // Here passing untouched through the window is the success case. A note still Hot, not
        // moved to Miss by the trigger, turns Hit before being scored.
        if (note.status == Note.NoteStatus.Hot) note.status = Note.NoteStatus.Hit;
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
            (motor as NoteAvoidMotor).StartNote(note);
        }
    }

    class StartBeatToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteAvoidMotor).StartBeat(note);
        }
    }

    class EndBeatToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteAvoidMotor).EndBeat(note);
        }
    }

    class EndNoteToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteAvoidMotor).EndNote(note);
        }
    }
}
