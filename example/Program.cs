// Plays the part of Unity's player: registers the game's scenes in their plainest form, as their
// scene files would hold them, loads scene 0 and runs frames, printing what the game logs and does.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
  const uint MusicEvent = 1;
  static Label _playLabel, _scoreLabel, _multiplierLabel;

  static void Main(string[] args)
  {
    float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 20f;
    _playLabel = ScriptableObject.CreateInstance<Label>();
    _scoreLabel = ScriptableObject.CreateInstance<Label>();
    _multiplierLabel = ScriptableObject.CreateInstance<Label>();
    // The music the Wwise project holds: 120 beats a minute, 4 beats a bar, a cue at bar 3.
    AkHost.SetMusic(MusicEvent, 120f, 4, ("drop", 8f));

    Host.AddScene("Scenes/Boot", BuildBoot);
    Host.AddScene("Scenes/Kitchen", BuildKitchen);
    Host.AddScene("Scenes/KitchenMusic", BuildKitchenMusic);
    SceneManager.LoadScene(0);

    int beat = 0;
    for (float t = 0f; t < seconds; t += 1f / 60f)
    {
      Host.Frame();
      if (Conductor.beatCount != beat)
      {
        beat = Conductor.beatCount;
        Console.WriteLine("beat " + Conductor.debugBeatText);
      }
    }
    Console.WriteLine("score " + (Nexus.If<Referee>()?.score ?? 0f));
  }

  static void BuildBoot()
  {
    var boot = new GameObject("Boot");
    boot.SetActive(false);
    boot.AddComponent<Composer>();
    boot.AddComponent<DirectorLoadScene>().sceneName = "Scenes/Kitchen";
    boot.SetActive(true);
  }

  static void BuildKitchen()
  {
    var kitchen = new GameObject("Kitchen");
    kitchen.AddComponent<Composer>().scenes.Add("Scenes/KitchenMusic");
    var ready = new GameObject("KitchenReady");
    ready.SetActive(false);
    ready.AddComponent<DebugEnable>().prefix = "Scene change: ";
    ready.transform.parent = kitchen.transform;
    var onLoad = kitchen.AddComponent<EnableOnLoad>();
    onLoad.pulse = false;
    onLoad.target = ready;
  }

  static void BuildKitchenMusic()
  {
    // The probe holds its content back until the Composer begins the scene.
    var probe = new GameObject("KitchenMusic");
    probe.SetActive(false);
    var content = new GameObject("Content");
    probe.AddComponent<ComposerProbe>().roots.Add(content);
    probe.SetActive(true);

    var music = new GameObject("Music");
    music.transform.parent = content.transform;
    music.AddComponent<AkEvent>().eventID = (int)MusicEvent;
    music.AddComponent<Pin>().label = _playLabel;

    var play = new GameObject("Play");
    play.transform.parent = content.transform;
    play.AddComponent<ConductorPlay>().playLabel = _playLabel;
  }
}
