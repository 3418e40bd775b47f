/*
 * Runs the same four-step cycle per note with no projectile. At the warmup time before the beat,
 * an indicator is spawned and the note set to Warmup. Within beatWindow beats either side of the
 * beat, a NoteTrigger sits on the note itself while it is Hot. A note still Hot as the window
 * closes becomes Miss and is scored, and the cooldown time after the beat the trigger and
 * indicator are retired.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Uber/Note/NoteCookMotor")]
public class NoteCookMotor : NoteBaseMotor
{
    public float beatWindow = 0.125f;
    public float warmupTime = 1.0f;
    public float cooldownTime = 1.0f;
    public NoteTrigger trigger;
    public NoteIndicator indicator;

    private Dictionary<Note, NoteTrigger> triggers = new Dictionary<Note, NoteTrigger>();
    private Dictionary<Note, NoteIndicator> indicators = new Dictionary<Note, NoteIndicator>();

    /// <summary>
    /// Both stay 0 until OnChangeTempo first sets them, and EnqueueNote reads whatever they hold.
    /// </summary>
    private float _adjWarmupTime;
    private float _adjCooldownTime;

    public float adjWarmupTime { get { return _adjWarmupTime; } }
    public float adjCooldownTime { get { return _adjCooldownTime; } }

    protected override void EnqueueNote(Note note)
    {
        // For a note on beat 4 with beatWindow 0.125, StartBeat is asked for beat 3.875 and
        // EndBeat for 4.125; the two time offsets are measured from beat 4.
        NotifyNote<StartNoteToken>(note, 0.0f, -_adjWarmupTime);
        NotifyNote<StartBeatToken>(note, -beatWindow);
        NotifyNote<EndBeatToken>(note, beatWindow);
        NotifyNote<EndNoteToken>(note, 0.0f, _adjCooldownTime);
    }

    protected override void DequeueNote(Note note)
    {
        // Forgetting a note retires its parts immediately.
        EndNote(note);
    }

    protected override void OnChangeTempo()
    {
        base.OnChangeTempo();
        _adjWarmupTime = Conductor.RoundTimeToBeat(warmupTime);
        _adjCooldownTime = Conductor.RoundTimeToBeat(cooldownTime);
    }

    /// <summary>
    /// Only the indicator reacts here; scoring waits for EndBeat.
    /// </summary>
    public override void NoteStatusChanged(Note note)
    {
        indicators.GetValueOrDefault(note)?.NoteStatusChanged();
    }

    void StartNote(Note note)
    {
        // A note started already, and queued again by a tempo change or reset, keeps its parts.
        if (indicators.ContainsKey(note)) return;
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
        var trans = note.transform;
        var newTrigger = PrefabPool.Spawn<NoteTrigger>(trigger, this, trans, trans.position, trans.rotation, false);
        newTrigger.note = note;
        triggers.Add(note, newTrigger);
        newTrigger.gameObject.SetActive(true, this);
    }

    void EndBeat(Note note)
    {
        // Still Hot means nothing judged the note during the window, so it counts as a miss.
        if (note.status == Note.NoteStatus.Hot) note.status = Note.NoteStatus.Miss;
        PrefabPool.Retire(triggers.Take(note), this);
        base.NoteStatusChanged(note);
    }

    void EndNote(Note note)
    {
        note.gameObject.SetActive(false, this, true);
        PrefabPool.Retire(triggers.Take(note), this);
        PrefabPool.Retire(indicators.Take(note), this);
    }

    class StartNoteToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteCookMotor).StartNote(note);
        }
    }

    class StartBeatToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteCookMotor).StartBeat(note);
        }
    }

    class EndBeatToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteCookMotor).EndBeat(note);
        }
    }

    class EndNoteToken : Token
    {
        public override void Notify(NoteBaseMotor motor)
        {
            (motor as NoteCookMotor).EndNote(note);
        }
    }
}
