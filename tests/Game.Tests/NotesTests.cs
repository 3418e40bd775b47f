using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class NotesTests
{
    const uint MusicId = 40;

    public NotesTests() { Host.Reset(); }

    static T Add<T>(string name, Action<T> set = null, Transform parent = null, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        var c = go.AddComponent<T>();
        set?.Invoke(c);
        go.SetActive(active);
        return c;
    }

    static T Child<T>(Component parent, string name) where T : Component => Add<T>(name, null, parent.transform, false);

    // An inactive child, pinned when a label is given.
    static GameObject Child(Component parent, string name, Label label = null, params Type[] types)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent.transform, false);
        if (label != null) go.AddComponent<Pin>().label = label;
        foreach (var t in types) go.AddComponent(t);
        return go;
    }

    static Label NewLabel() => ScriptableObject.CreateInstance<Label>();

    // The music on a pinned AkEvent, played by a ConductorPlay as a level wires it.
    static void Play(float bpm = 120f)
    {
        AkHost.SetMusic(MusicId, bpm, 4);
        var label = ScriptableObject.CreateInstance<Label>();
        Add<AkEvent>("Music", e => { e.eventID = (int)MusicId; e.gameObject.AddComponent<Pin>().label = label; });
        Add<ConductorPlay>("Play", p => p.playLabel = label);
    }

    static Referee MakeReferee(params (int chain, float mult)[] steps) => Add<Referee>("Referee", r =>
        r.scoreMults = steps.Select(s => new Referee.ScoreMultipler { ChainAmount = s.chain, Multiplier = s.mult }).ToList());

    static Note MakeNote(NoteBaseMotor motor, float beat, Transform parent = null, NoteBaseMotor random = null) =>
        Add<Note>("Note" + beat, n =>
        {
            n.motor = motor; n.hitBeat = beat;
            if (random != null) n.randomMotor.Add(new Note.RandomMotor { motor = random, weight = 1f });
        }, parent);

    static bool RunUntil(Func<bool> done, float seconds = 8f)
    {
        for (float t = 0; t < seconds; t += 1f / 60f)
        {
            if (done()) return true;
            Host.Frame();
        }
        return done();
    }

    static NoteTrigger TriggerPrefab()
    {
        var t = Add<NoteTrigger>("Trigger", null, null, false);
        t.hitProbe = Child<NoteTriggerProbe>(t, "Hit");
        t.perfectProbe = Child<NoteTriggerProbe>(t, "Perfect");
        return t;
    }

    static NoteIndicator IndicatorPrefab()
    {
        var i = Add<NoteIndicator>("Indicator", null, null, false);
        i.onHit = Child(i, "OnHit");
        i.onPerfect = Child(i, "OnPerfect");
        i.onMiss = Child(i, "OnMiss");
        return i;
    }

    static NoteProjectile FoodPrefab() => Add<NoteProjectile>("Food", p => p.launchYCurve = new AnimationCurve(), null, false);

    static T Spawned<T>(Note note) where T : Component => note.GetComponentsInChildren<T>(true).FirstOrDefault();

    [Fact]
    public void NotesFollowTheirSegmentsBeatsAndTempo()
    {
        Play(60f);
        var motor = Add<NoteNullMotor>("Motor", m => { m.warmupTime = 1f; m.cooldownTime = 1f; });
        var outer = Add<SongSegment>("Verse", s => s.baseBeat = 2f);
        var inner = Add<SongSegment>("Bar", s => s.baseBeat = 1f, outer.transform);
        var note = MakeNote(null, 1f, inner.transform, motor);
        Assert.Equal(4f, note.absoluteBeat);
        Assert.Equal(Note.NoteStatus.Active, note.status);

        // At 60 bpm the beat comes each second; the note shows until a second (cooldown) after beat 4.
        Assert.True(RunUntil(() => Conductor.beatCount == 4));
        float beat4 = Conductor.trackPlayTime;
        Host.Run(0.9f);
        Assert.True(note.gameObject.activeSelf);
        Assert.True(RunUntil(() => !note.gameObject.activeSelf, 1f));
        Assert.InRange(Conductor.trackPlayTime - beat4, 0.95f, 1.05f);
        Assert.Equal(Note.NoteStatus.Inactive, note.status);
    }

    static NoteChopMotor Chop(Action<NoteChopMotor> set = null) => Add<NoteChopMotor>("Chop", m =>
    {
        m.food.Add(FoodPrefab()); m.trigger = TriggerPrefab(); m.indicator = IndicatorPrefab();
        m.startPoint = new GameObject("Start").transform;
        set?.Invoke(m);
    });

    static void Probe(Note note, bool perfect = false)
    {
        var trigger = Spawned<NoteTrigger>(note);
        (perfect ? trigger.perfectProbe : trigger.hitProbe).gameObject.SetActive(true);
    }

    [Fact]
    public void NotesYouHitSpawnTheirPartsAndScore()
    {
        Play();
        var referee = MakeReferee((0, 1f));
        var gesture = ScriptableObject.CreateInstance<Label>();
        var hand = Add<VelocityTracker>("Hand", v => v.gameObject.AddComponent<Pin>().label = gesture);
        var chop = Chop();
        var cook = Add<NoteCookMotor>("Cook", m => { m.trigger = TriggerPrefab(); m.indicator = IndicatorPrefab(); });
        var grab = Add<NoteGrabMotor>("Grab", m => { m.trigger = TriggerPrefab(); m.indicator = IndicatorPrefab(); });
        var fling = Add<NoteFlingMotor>("Fling", m =>
        {
            var food = FoodPrefab();
            food.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            food.gameObject.AddComponent<NoteFlinger>().gesture = gesture;
            m.food.Add(food); m.trigger = TriggerPrefab(); m.indicator = IndicatorPrefab();
            m.startPoint = new GameObject("Start").transform;
        });
        var chopped = MakeNote(chop, 4f);
        var missed = MakeNote(cook, 6f);
        var grabbed = MakeNote(grab, 8f);
        var flung = MakeNote(fling, 10f);

        Assert.True(RunUntil(() => chopped.status == Note.NoteStatus.Warmup));
        Assert.NotNull(Spawned<NoteProjectile>(chopped));
        Assert.Null(Spawned<NoteTrigger>(chopped));
        Assert.True(RunUntil(() => chopped.status == Note.NoteStatus.Hot));
        Probe(chopped);
        Assert.Equal(Note.NoteStatus.Hit, chopped.status);
        Assert.True(Spawned<NoteIndicator>(chopped).onHit.activeSelf);
        Assert.True(RunUntil(() => referee.score > 0));
        Assert.Equal(referee.HitScore, referee.score);

        Assert.True(RunUntil(() => missed.status == Note.NoteStatus.Miss));
        Assert.True(Spawned<NoteIndicator>(missed).onMiss.activeSelf);
        Assert.True(RunUntil(() => grabbed.status == Note.NoteStatus.Hot));
        Probe(grabbed);

        Assert.True(RunUntil(() => flung.status == Note.NoteStatus.Hot));
        for (int i = 0; i < 2; i++)
        {
            hand.transform.position += Vector3.forward * 0.1f;
            Host.Frame();
        }
        Probe(flung, true);
        var body = Spawned<Rigidbody>(flung);
        Assert.False(body.isKinematic);
        Assert.InRange(body.velocity.z, 5.9f, 6.1f);
        Assert.True(RunUntil(() => !flung.gameObject.activeSelf));
        Assert.Equal(3 * referee.HitScore, referee.score);
        Assert.True(body.isKinematic);
        foreach (var note in new[] { chopped, missed, grabbed, flung })
        {
            Assert.Equal(Note.NoteStatus.Inactive, note.status);
            Assert.Equal(0, note.transform.childCount);
        }
    }

    static NoteAvoidMotor Avoid(NoteProjectile food = null) => Add<NoteAvoidMotor>("Avoid", m =>
    {
        var t = Add<NoteAvoidTrigger>("AvoidTrigger", null, null, false);
        t.hitProbe = Child<EnableSyncProbe>(t, "Hit");
        t.perfectProbe = Child<EnableSyncProbe>(t, "Perfect");
        m.trigger = t; m.indicator = IndicatorPrefab();
        m.food.Add(food ?? FoodPrefab()); m.startPoint = new GameObject("Start").transform;
    });

    [Fact]
    public void NotesYouDodgeScoreUnlessTouched()
    {
        Play();
        var referee = MakeReferee((0, 1f));
        var avoid = Avoid();
        var dodged = MakeNote(avoid, 4f);
        var touched = MakeNote(avoid, 6f);

        Assert.True(RunUntil(() => dodged.status == Note.NoteStatus.Hit));
        Assert.Equal(referee.HitScore, referee.score);
        Assert.True(RunUntil(() => touched.status == Note.NoteStatus.Hot));
        Spawned<NoteAvoidTrigger>(touched).hitProbe.gameObject.SetActive(true);
        Assert.Equal(Note.NoteStatus.Miss, touched.status);
        Assert.True(Spawned<NoteIndicator>(touched).onMiss.activeSelf);
        Assert.True(RunUntil(() => !touched.gameObject.activeSelf));
        Assert.Equal(referee.HitScore, referee.score);
        Assert.Equal(0, touched.transform.childCount);
    }

    static Periphery Edges() => Add<Periphery>("Camera", p =>
    {
        p.gameObject.tag = "MainCamera";
        p.gameObject.AddComponent<Camera>();
        p.left = Child<MeshRenderer>(p, "Left");
        p.right = Child<MeshRenderer>(p, "Right");
        p.hitGradient = new Gradient();
        p.hitGradient.SetKeys(new[] { new GradientColorKey(Color.green, 0f) }, new[] { new GradientAlphaKey(1f, 0f) });
        p.chopGradient = new Gradient();
    });

    [Fact]
    public void PrefabNotesScoreFromInsideAndFlashTheEdges()
    {
        Play();
        var referee = MakeReferee((0, 1f));
        referee.log = true;
        var edges = Edges();
        Label hitL = NewLabel(), missL = NewLabel(), windowL = NewLabel(), socketL = NewLabel();
        var stage = new GameObject("Stage").transform;
        stage.position = new Vector3(10f, 0f, 1f);
        Child(stage, "Socket", socketL).SetActive(true);
        var dish = Add<NoteRef>("Dish", null, null, false);
        Child(dish, "HitZone", hitL, typeof(EnableSyncProbe), typeof(RefereeHit));
        Child(dish, "MissZone", missL, typeof(EnableSyncProbe), typeof(RefereeMiss));
        Child(dish, "Glow", windowL);
        var motor = Add<NotePrefabMotor>("Prefabs", m =>
        {
            m.prefab = dish.gameObject; m.spawnRoot = stage; m.spawnRootSocketLabel = socketL; m.beatWindowLabel = windowL;
            m.onNoteHitLabel = hitL; m.onNoteMissLabel = missL;
            m.onHit = Child(m, "HitFlash", null, typeof(DebugNoteHistory));
            m.onMiss = Child(m, "MissFlash", null, typeof(DebugNoteHistory));
        });
        var hit = MakeNote(motor, 4f);
        var missed = MakeNote(motor, 6f);

        Assert.True(RunUntil(() => hit.status == Note.NoteStatus.Warmup));
        Host.Frame();
        Assert.True(edges.right.gameObject.activeSelf);
        Assert.False(edges.left.gameObject.activeSelf);
        var block = new MaterialPropertyBlock();
        edges.right.GetPropertyBlock(block);
        Assert.Equal(Color.green, block.GetColor(Shader.PropertyToID("_Color")));

        Assert.True(RunUntil(() => hit.status == Note.NoteStatus.Hot));
        var socket = Pin.FindOne(socketL).transform;
        var spawned = socket.GetComponentsInChildren<NoteRef>(true).Single(r => r.note == hit);
        var glow = Pin.FindOne<Transform>(windowL, spawned.transform).gameObject;
        Assert.True(glow.activeSelf);
        spawned.GetComponentsInChildren<RefereeHit>(true)[0].gameObject.SetActive(true);
        Assert.Equal(referee.HitScore, referee.score);
        Assert.Contains(Host.log, l => l.StartsWith("Referee: Hit note Note4 @4"));
        var flashes = motor.onHit.GetComponent<DebugNoteHistory>().past;
        Assert.Equal(new[] { DebugNoteHistory.Other.Enable, DebugNoteHistory.Other.Disable }, flashes.Select(e => e.other));
        Assert.True(RunUntil(() => !glow.activeSelf));
        Assert.Equal(Note.NoteStatus.Active, hit.status);

        Assert.True(RunUntil(() => missed.status == Note.NoteStatus.Hot));
        spawned = socket.GetComponentsInChildren<NoteRef>(true).Single(r => r.note == missed);
        spawned.GetComponentsInChildren<RefereeMiss>(true)[0].gameObject.SetActive(true);
        Assert.Contains(Host.log, l => l == "Referee: Missed note Note6");
        Assert.Equal(2, motor.onMiss.GetComponent<DebugNoteHistory>().past.Count);
        Assert.True(RunUntil(() => !missed.gameObject.activeSelf));
        Assert.Equal(0, socket.childCount);
        Assert.False(edges.enabled);
    }
}
