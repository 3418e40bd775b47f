// Plays the part of Unity's player: registers the game's scenes in their plainest form, as their
// scene files would hold them, loads scene 0 and runs frames for the seconds given (20 when none),
// printing what the game logs, its beats, its notes' states and its score.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
  /// <summary>
  /// The Music object's AkEvent gets this same id, so it names the music that Main sets up with
  /// AkHost.SetMusic.
  /// </summary>
  const uint MusicEvent = 1;
  /// <summary>
  /// Created in Main before any scene is built, so that a Pin and the component given the same
  /// label share one Label object.
  /// </summary>
  static Label _playLabel, _scoreLabel;
  /// <summary>
  /// Filled only while KitchenMusic is built, so no note is printed until that builder has run.
  /// </summary>
  static readonly List<Note> _notes = new List<Note>();

  public static void Main(string[] args)
  {
    // The invariant culture makes "2.5" parse the same on any locale; an argument that is not a
    // number throws FormatException.
    float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 20f;
    _playLabel = ScriptableObject.CreateInstance<Label>();
    _scoreLabel = ScriptableObject.CreateInstance<Label>();
    // The music as the Wwise project holds it: 100 beats a minute, 4 beats a bar, a cue at beat 8.
    AkHost.SetMusic(MusicEvent, 100f, 4, ("drop", 8f));

    // Boot is added first, so it is scene 0; its DirectorLoadScene names Kitchen, whose Composer
    // lists KitchenMusic.
    Host.AddScene("Scenes/Boot", BuildBoot);
    Host.AddScene("Scenes/Kitchen", BuildKitchen);
    Host.AddScene("Scenes/KitchenMusic", BuildKitchenMusic);
    SceneManager.LoadScene(0);

    int beat = 0;
    // Holds the last status printed for each note; a note not yet in it is always printed once.
    var states = new Dictionary<Note, Note.NoteStatus>();
    for (float t = 0f; t < seconds; t += 1f / 60f)
    {
      Host.Frame();
      if (Conductor.beatCount != beat)
      {
        beat = Conductor.beatCount;
        Console.WriteLine("beat " + Conductor.debugBeatText);
      }
      foreach (var note in _notes)
      {
        if (states.TryGetValue(note, out var old) && old == note.status) continue;
        states[note] = note.status;
        Console.WriteLine(string.Format("  {0} (beat {1}): {2}", note.name, note.absoluteBeat, note.status));
        // The player's knife passes through the first chopped note while it is hot and misses
        // the next one.
        if (note.status == Note.NoteStatus.Hot && note.hitBeat == 0f)
        {
          // Only Note0 has hitBeat 0 (the hitBeats are 0, 2, 4 and 6), and this runs on the frame
          // its status turns Hot; by then a NoteTrigger must be under the note, or the [0] throws.
          var knife = note.GetComponentsInChildren<NoteTrigger>()[0].hitProbe.gameObject;
          knife.SetActive(true);
          knife.SetActive(false);
        }
      }
    }
    // Nexus.If can give null, and the score and stars then print as 0.
    var referee = Nexus.If<Referee>();
    Console.WriteLine(string.Format("score {0}, stars {1}", referee?.score ?? 0f, referee?.numStars ?? 0));
  }

  /// <summary>
  /// Active is set before parenting, so an object made inactive stays off under any parent, and the
  /// components added to it don't wake until it is switched on.
  /// </summary>
  static GameObject Add(string name, Transform parent, bool active = true)
  {
    var go = new GameObject(name);
    go.SetActive(active);
    go.transform.parent = parent;
    return go;
  }

  static void BuildBoot()
  {
    // Built inactive so that both components and sceneName are in place before it wakes.
    var boot = Add("Boot", null, false);
    boot.AddComponent<Composer>();
    boot.AddComponent<DirectorLoadScene>().sceneName = "Scenes/Kitchen";
    boot.SetActive(true);
  }

  static void BuildKitchen()
  {
    var kitchen = Add("Kitchen", null);
    kitchen.AddComponent<Composer>().scenes.Add("Scenes/KitchenMusic");
    var ready = Add("KitchenReady", kitchen.transform, false);
    ready.AddComponent<DebugEnable>().prefix = "Scene change: ";
    var onLoad = kitchen.AddComponent<EnableOnLoad>();
    onLoad.pulse = false;
    onLoad.target = ready;
  }

  static void BuildKitchenMusic()
  {
    // The probe holds its content back until the Composer begins the scene.
    var probe = Add("KitchenMusic", null, false);
    // A root of its own, not a child of the probe, which reaches it only through roots.
    var content = Add("Content", null);
    probe.AddComponent<ComposerProbe>().roots.Add(content);
    probe.SetActive(true);
    var root = content.transform;

    var music = Add("Music", root);
    music.AddComponent<AkEvent>().eventID = (int)MusicEvent;
    music.AddComponent<Pin>().label = _playLabel;

    var referee = Add("Referee", root, false).AddComponent<Referee>();
    referee.scoreMults = new List<Referee.ScoreMultipler> {
      new Referee.ScoreMultipler { ChainAmount = 0, Multiplier = 1f },
      new Referee.ScoreMultipler { ChainAmount = 2, Multiplier = 2f },
    };
    referee.scoreLabel = _scoreLabel;
    referee.starLevels = new[] { 100f, 200f, 300f };
    referee.gameObject.SetActive(true);
    var scoreText = Add("ScoreText", root);
    scoreText.AddComponent<TextMesh>();
    scoreText.AddComponent<Pin>().label = _scoreLabel;

    var shown = Add("Shown", root, false).AddComponent<NoteNullMotor>();
    shown.warmupTime = shown.cooldownTime = 1f;
    shown.gameObject.SetActive(true);
    var chopped = Add("Chopped", root, false).AddComponent<NoteChopMotor>();
    chopped.startPoint = Add("Pass", root).transform;
    // Tomato, Ring and Board have no parent, so they sit outside Content and start off; Knife and
    // Centre start off under Board.
    var food = Add("Tomato", null, false).AddComponent<NoteProjectile>();
    food.launchYCurve = new AnimationCurve();
    chopped.food.Add(food);
    chopped.indicator = Add("Ring", null, false).AddComponent<NoteIndicator>();
    chopped.trigger = Add("Board", null, false).AddComponent<NoteTrigger>();
    chopped.trigger.hitProbe = Add("Knife", chopped.trigger.transform, false).AddComponent<NoteTriggerProbe>();
    chopped.trigger.perfectProbe = Add("Centre", chopped.trigger.transform, false).AddComponent<NoteTriggerProbe>();
    chopped.gameObject.SetActive(true);

    var song = Add("Song", root).AddComponent<Song>();
    var verse = Add("Verse", song.transform, false).AddComponent<SongSegment>();
    verse.baseBeat = 4f;
    for (int i = 0; i < 4; ++i)
    {
      var note = Add("Note" + i, verse.transform).AddComponent<Note>();
      note.hitBeat = 2f * i;
      // Even notes (Note0, Note2) take the chop motor, odd ones (Note1, Note3) the NoteNullMotor.
      note.motor = i % 2 == 0 ? chopped : shown;
      _notes.Add(note);
    }
    verse.gameObject.SetActive(true);

    // Built last and kept inactive until playLabel is set; it shares _playLabel with the Pin on
    // Music.
    var play = Add("Play", root, false);
    play.AddComponent<ConductorPlay>().playLabel = _playLabel;
    play.SetActive(true);
  }
}
