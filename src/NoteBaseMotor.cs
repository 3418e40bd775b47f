/*
 * Base for note motors: it keeps registered notes by instance id and turns each one into steps
 * scheduled on the Conductor, which it gets from Nexus. Register stores a note and calls
 * EnqueueNote, and when a step fires, Beat runs it only if its note is still registered. A tempo
 * change cancels all of this motor's steps, lets the subclass recompute its timings, then queues
 * every note again. A Conductor reset queues them again without cancelling.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[AddComponentMenu("")]
public class NoteBaseMotor : MonoBehaviour, Conductor.IWatcher
{
    public bool relativeBeats = false;
    public bool keepPast = false;

    protected Dictionary<int, Note> notes = new Dictionary<int, Note>(64);
    private Conductor _conductor = null;

    protected abstract class Token
    {
        public Note note;

        public abstract void Notify(NoteBaseMotor motor);
    }

    /// <summary>
    /// Step objects are pooled per concrete type in a static map shared by every motor. GetToken
    /// reuses a pooled one or makes a new one.
    /// </summary>
    private static Dictionary<Type, List<Token>> _tokens = new Dictionary<Type, List<Token>>();

    private T GetToken<T>(Note note) where T : Token, new()
    {
        T token = _tokens.Ensure(typeof(T)).PopOrDefault() as T;
        if (token == null)
        {
            token = new T();
        }
        token.note = note;
        return token;
    }

    private void ReleaseToken<T>(T token) where T : Token
    {
        _tokens.Ensure(typeof(T)).Add(token);
    }

    protected void NotifyNote<T>(Note note, float beatOffset, float timeOffset = 0.0f) where T : Token, new()
    {
        // With relativeBeats, a note's beat counts from the Conductor's beat count at queue time.
        // At beatCount 32, absoluteBeat 4 and offset -0.125, the step is asked for beat 35.875.
        if (relativeBeats) beatOffset += Conductor.beatCount;
        var token = GetToken<T>(note);
        var scheduled = _conductor.WatchOnBeat(this, this, note.absoluteBeat + beatOffset, timeOffset, token);
        // When WatchOnBeat returns false, keepPast runs the step immediately, so a late note still
        // passes through it.
        if (!scheduled && keepPast)
        {
            token.Notify(this);
        }
    }

    public virtual void Register(Note note)
    {
        _conductor = _conductor ?? Nexus.Get<Conductor>();
        notes[note.GetInstanceID()] = note;
        EnqueueNote(note);
    }

    public virtual void Forget(Note note)
    {
        // The subclass tears down first, while the note is still in notes.
        DequeueNote(note);
        notes.Remove(note.GetInstanceID());
    }

    public virtual void NoteStatusChanged(Note note)
    {
        // Only Hit, Perfect and Miss reach the Referee, if one is present; other statuses score
        // nothing.
        switch (note.status)
        {
        case Note.NoteStatus.Hit:
            Nexus.If<Referee>()?.ScoreHit(note);
            break;

        case Note.NoteStatus.Perfect:
            Nexus.If<Referee>()?.ScorePerfect(note);
            break;

        case Note.NoteStatus.Miss:
            Nexus.If<Referee>()?.ScoreMiss(note);
            break;
        }
    }

    protected virtual void EnqueueNote(Note note)
    {
    }

    protected virtual void DequeueNote(Note note)
    {
    }

    void OnEnable()
    {
        _conductor = _conductor ?? Nexus.Get<Conductor>();
        _conductor.WatchOnChangeTempo(this, this);
    }

    void OnDisable()
    {
        if (_conductor != null)
        {
            _conductor.CancelOnBeat(this);
            _conductor.CancelOnChangeTempo(this);
        }
    }

    void EnqueueNotes()
    {
        _conductor = _conductor ?? Nexus.Get<Conductor>();

        foreach (var note in notes.ValuesExt())
        {
            if (note != null)
            {
                EnqueueNote(note);
            }
        }
    }

    protected virtual void OnChangeTempo()
    {
    }

    void Conductor.IWatcher.Reset()
    {
        EnqueueNotes();
    }

    void Conductor.IWatcher.Beat(object token)
    {
        var step = token as Token;
        // Steps still queued for a note that was forgotten since are dropped.
        if (notes.ContainsKey(step.note.GetInstanceID()))
            step.Notify(this);
    }

    void Conductor.IWatcher.Bar(object token)
    {
    }

    void Conductor.IWatcher.UserCue(string cue, object token)
    {
    }

    void Conductor.IWatcher.ChangeTempo()
    {
        _conductor.CancelOnBeat(this);
        OnChangeTempo();
        EnqueueNotes();
    }
}
