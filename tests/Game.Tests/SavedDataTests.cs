/*
 * Checks saved state: knobs backed by PlayerPrefs and a prefs file that outlives Host.Reset, knob
 * components that set, toggle and reset on enable or disable, the album's generate, save and load,
 * song records kept by RefereeRecord, star switches, and badges that count, cap, buffer and flash.
 * Its internal helpers build catalogs, albums, referees, badges and knobs with fields wired before
 * they wake, and other test classes reuse them. Most objects are made off and switched on last,
 * and Record toggles the recorder to replay the end of a level.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SavedDataTests
{
    /// <summary>
    /// Counts each change notice from a knob it is synced to.
    /// </summary>
    public class KnobCounter : MonoBehaviour, KnobKey.IWatcher
    {
        public int deltas;
        public void KnobDelta(KnobKey key) { ++deltas; }
    }

    /// <summary>
    /// Counts OnEnable calls, i.e. how often a pin was flashed on.
    /// </summary>
    public class EnableCounter : MonoBehaviour
    {
        public int enables;
        void OnEnable() { ++enables; }
    }

    public SavedDataTests() { Host.Reset(); }

    // A knob asset as Unity loads it: its serialized fields are in place before OnEnable.
    internal static T Knob<T>(string key, bool temporary = false, System.Action<T> set = null) where T : KnobKey
    {
        // The prototype is set up first so the copy made by Instantiate has every field in place
        // when it wakes.
        var proto = ScriptableObject.CreateInstance<T>();
        proto.key = key;
        proto.temporary = temporary;
        set?.Invoke(proto);
        var k = Object.Instantiate(proto);
        // Only the copy remains; the prototype is destroyed at once.
        Object.DestroyImmediate(proto);
        k.name = key;
        return k;
    }

    internal static Label NewLabel(string name)
    {
        var l = ScriptableObject.CreateInstance<Label>();
        l.name = name;
        return l;
    }

    internal static Catalog NewCatalog(params string[] names)
    {
        var c = ScriptableObject.CreateInstance<Catalog>();
        // Each song gets a label named after it, a record knob "rec." + name, three level labels
        // such as "soup0" to "soup2", and three empty leaderboard ids.
        c.songs = names.Select(n => new Catalog.Song {
            name = NewLabel(n), record = Knob<KnobJson>("rec." + n),
            levels = new[] { NewLabel(n + "0"), NewLabel(n + "1"), NewLabel(n + "2") },
            leaderboards = new[] { "", "", "" } }).ToArray();
        return c;
    }

    internal static Album NewAlbum(Catalog catalog)
    {
        var album = new GameObject("Album").AddComponent<Album>();
        album.catalog = catalog;
        album.knob = Knob<KnobJson>("album");
        // With randomizing off, GenerateNew gives a fixed order.
        album.randomizeNewAlbum = false;
        return album;
    }

    internal static Badge NewBadge(string key, int steps, int initial = 0)
    {
        var b = ScriptableObject.CreateInstance<Badge>();
        // The badge's progress is kept in an int knob starting at initial.
        b.storage = Knob<KnobInt>(key, set: k => k.initial = initial);
        b.steps = steps;
        return b;
    }

    internal static Referee NewReferee(Album album, bool campaign, out Badgepedia badges)
    {
        var go = new GameObject("Referee");
        go.SetActive(false);
        var r = go.AddComponent<Referee>();
        r.album = album;
        r.songLabel = album.catalog.songs[0].name;
        // The referee plays level 1 of the first song, with star thresholds 100, 200 and 400.
        r.levelLabel = album.catalog.songs[0].levels[1];
        r.starLevels = new[] { 100f, 200f, 400f };
        r.knobCampaignMode = Knob<KnobFlag>("campaign");
        r.knobCampaignMode.value = campaign;
        badges = r.badges = ScriptableObject.CreateInstance<Badgepedia>();
        badges.fullStars = NewBadge("b.full", 1);
        badges.masterChef = NewBadge("b.master", 3);
        badges.battleAll = NewBadge("b.all", 9);
        badges.finishCampaign = NewBadge("b.finish", 1);
        // Switched on only after every field is set.
        go.SetActive(true);
        return r;
    }

    // A component wired on an inactive object before its Awake, then switched on (or left off).
    internal static T Place<T>(System.Action<T> set = null, bool active = true) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        set?.Invoke(c);
        go.SetActive(active);
        return c;
    }

    internal static GameObject NewRecorder() => Place<RefereeRecord>(active: false).gameObject;

    // The level ends: RefereeRecord switches on.
    internal static void Record(GameObject recorder)
    {
        // Switching off first makes each call a fresh OnEnable, even when the recorder is already
        // on.
        recorder.SetActive(false);
        recorder.SetActive(true);
    }

    [Fact]
    public void KnobSetOnEnableSavesIntThatSurvivesRestart()
    {
        // A unique temp file keeps runs from sharing saved prefs.
        string file = Path.Combine(Path.GetTempPath(), "saved-knob-" + System.Guid.NewGuid() + ".prefs");
        Host.prefsFile = file;
        Place<KnobSetOnEnable>(s => { s.knob = Knob<KnobInt>("volume"); s.intValue = 3; });

        // The reset acts as a restart: a new knob with the same key reads 3 back from the same
        // file.
        Host.Reset();
        Host.prefsFile = file;
        Assert.Equal(3, Knob<KnobInt>("volume").value);
        File.Delete(file);
    }

    [Fact]
    public void KnobsLoadInitialWriteNotifyClearAndReset()
    {
        var flag = Knob<KnobFlag>("flag", set: k => k.initial = true);
        var temp = Knob<KnobString>("temp", true, k => k.initial = "a");
        var counter = new GameObject("Watcher").AddComponent<KnobCounter>();
        // Adding the same watcher twice still gives one notice.
        flag.AddSync(counter);
        flag.AddSync(counter);
        Assert.Equal(1, counter.deltas);
        Assert.True(flag.value);
        // The value comes from initial, so the knob is not set.
        Assert.False(flag.isSet);

        flag.value = false;
        temp.value = "b";
        // Only flag is watched, so temp's change adds no notice.
        Assert.Equal(2, counter.deltas);
        Assert.Equal(0, PlayerPrefs.GetInt("flag", 7));
        // A temporary knob keeps its value out of PlayerPrefs, yet counts as set.
        Assert.False(PlayerPrefs.HasKey("temp"));
        Assert.True(temp.isSet);

        // Clear drops the saved key and goes back to initial, notifying the watcher.
        flag.Clear();
        Assert.True(flag.value);
        Assert.False(PlayerPrefs.HasKey("flag"));
        Assert.Equal(3, counter.deltas);

        var f = Knob<KnobFloat>("f");
        f.value = 2.5f;
        PlayerPrefs.SetString("other", "x");
        // A KnobResetOnEnable with no knob resets both knobs here to their initial values and
        // deletes even an unrelated saved key.
        Place<KnobResetOnEnable>();
        Assert.Equal(0f, f.value);
        Assert.Equal("a", temp.value);
        Assert.False(PlayerPrefs.HasKey("other"));
        // flag already sat at its initial value, so no new notice arrives.
        Assert.Equal(3, counter.deltas);
    }

    [Fact]
    public void KnobToggleSetOnDisableAndJson()
    {
        var flag = Knob<KnobFlag>("toggle");
        // Enabling the toggle flips the unset flag to true.
        Place<KnobToggleOnEnable>(t => t.knob = flag);
        Assert.True(flag.value);

        var set = Place<KnobSetOnEnable>(s => { s.knob = flag; s.onEnable = false; s.onDisable = true; s.flagValue = true; });
        var setter = set.gameObject;
        // onEnable is false, so switching on changes nothing.
        Assert.True(flag.value);
        setter.SetActive(false);
        Assert.False(flag.value);
        flag.value = true;
        var counter = new GameObject("Watcher").AddComponent<KnobCounter>();
        flag.AddSync(counter);
        // Scoped to one knob, the reset sends the watcher its second notice after the one from
        // AddSync and removes the saved key.
        Place<KnobResetOnEnable>(r => r.knob = flag);
        Assert.False(flag.value);
        Assert.False(PlayerPrefs.HasKey("toggle"));
        Assert.Equal(2, counter.deltas);

        var json = Knob<KnobJson>("json");
        // The same setter is reused for the JSON knob: switching on does nothing and switching off
        // writes the string.
        set.knob = json;
        set.stringValue = "{\"a\":[1,2.5]}";
        setter.SetActive(true);
        setter.SetActive(false);
        Assert.Equal("{\"a\":[1,2.5]}", PlayerPrefs.GetString("json"));
        // A fresh knob on the same key parses the saved text: the numbers become an int 1 and a
        // double 2.5 in a list inside a dictionary.
        var list = (List<object>)((Dictionary<string, object>)Knob<KnobJson>("json").value)["a"];
        Assert.Equal(new object[] { 1, 2.5 }, list);
    }

    [Fact]
    public void RefereeRecordKeepsOnlyTheBestScore()
    {
        var album = NewAlbum(NewCatalog("soup"));
        var referee = NewReferee(album, false, out _);
        var recorder = NewRecorder();

        referee.score = 500;
        // The best score is kept: 500 survives the later 300.
        Record(recorder);
        referee.score = 300;
        Record(recorder);

        var record = album.catalog.songs[0].record.Read(new SongRecord());
        // Records reach up to the played level 1; level 0 was never played and shows rating -1.
        Assert.Equal(2, record.levels.Length);
        Assert.Equal(-1, record.levels[0].rating);
        Assert.Equal(500f, record.levels[1].score);
        // 500 clears all three thresholds of 100, 200 and 400, so rating 3.
        Assert.Equal(3, record.levels[1].rating);
    }

    [Fact]
    public void RecordInCampaignFillsTheAlbumAndProgressesBadges()
    {
        var album = NewAlbum(NewCatalog("soup", "pie"));
        // Track 0 is the level the referee plays (soup, difficulty 1); track 1 (pie) already holds
        // a record.
        album.tracks = new[] {
            new Album.Track { song = album.catalog.songs[0].name, difficulty = 1 },
            new Album.Track { song = album.catalog.songs[1].name, difficulty = 0, record = new SongRecord.Level { score = 9, rating = 1 } } };
        album.Save();
        var referee = NewReferee(album, true, out var badges);
        var song = album.catalog.songs[1];
        // pie's own record is written with a 900 score at rating 3 on level 2.
        song.record.Write(new SongRecord { levels = new[] { new SongRecord.Level { score = 1, rating = 0 }, SongRecord.Level.New(), new SongRecord.Level { score = 900, rating = 3 } } });
        var recorder = NewRecorder();

        // 450 passes the 400 threshold, so this play rates three stars.
        referee.score = 450;
        Record(recorder);
        Record(recorder);

        // Clearing tracks before Load shows they come back from the saved album.
        album.tracks = null;
        album.Load();
        Assert.Equal(450f, album.tracks[0].record.score);
        Assert.Equal(Album.FinishState.Won, album.finished);
        Assert.Equal(1, badges.finishCampaign.storage.value);
        Assert.Equal(1, badges.fullStars.storage.value);
        Assert.Equal(1, badges.masterChef.storage.value);
        Assert.Equal(3, badges.battleAll.storage.value);
        // The empty leaderboard ids make recording log that no leaderboard was found.
        Assert.Contains(Host.log, l => l.Contains("Leaderboard for") && l.Contains("not found"));
    }

    [Fact]
    public void AlbumGeneratesSavesLoadsAndIsWonWhenAllRated()
    {
        var album = NewAlbum(NewCatalog("a", "b", "c"));
        album.GenerateNew();
        // Three songs fill seven tracks: songs cycle a, b, c and difficulty rises every three
        // tracks.
        Assert.Equal(new[] { "a", "b", "c", "a", "b", "c", "a" }, album.tracks.Select(t => t.song.name));
        Assert.Equal(new[] { 0, 0, 0, 1, 1, 1, 2 }, album.tracks.Select(t => t.difficulty));
        album.Save();

        // Loading replaces an empty track list with the saved seven.
        album.tracks = new Album.Track[0];
        album.Load();
        Assert.Equal(new[] { "a", "b", "c", "a", "b", "c", "a" }, album.tracks.Select(t => t.song.name));
        Assert.Equal(Album.FinishState.InProgress, album.finished);
        foreach (var t in album.tracks) t.record.rating = 2;
        // Refresh recomputes the finish state once every track has a rating.
        album.Refresh();
        Assert.Equal(Album.FinishState.Won, album.finished);
        Assert.Equal(3, album.numStars);
    }

    [Fact]
    public void AlbumLoadChecksAndStarSwitch()
    {
        var catalog = NewCatalog("a");
        Assert.Same(catalog.songs[0], catalog.GetSong("a"));
        // Songs are found by name string or by their own label.
        Assert.Same(catalog.songs[0], catalog.GetSong(catalog.songs[0].name));
        // A separate label with the same name matches no song, so labels compare by identity.
        Assert.Null(catalog.GetSong(NewLabel("a")));

        var album = NewAlbum(catalog);
        // The first entry names an unknown song and the second uses "chosen" 1 for true.
        album.knob.json = "[{\"song\":\"zzz\",\"difficulty\":2,\"rating\":1},{\"song\":\"a\",\"rating\":3,\"chosen\":1}]";
        album.Load();
        // The unknown song is logged, yet the track keeps a non-null song and its difficulty 2.
        Assert.Contains(Host.log, l => l.StartsWith("Error: Unknown song zzz"));
        Assert.NotNull(album.tracks[0].song);
        Assert.Equal(2, album.tracks[0].difficulty);
        Assert.True(album.tracks[1].chosen);
        Assert.Equal(1, album.numStars);

        var sw = new GameObject("Stars");
        sw.SetActive(false);
        // AlbumStarSwitch is internal to the game's assembly: added and wired by name, as the editor does.
        var t = typeof(Album).Assembly.GetType("AlbumStarSwitch");
        // The album field is set before the switch wakes.
        t.GetField("album").SetValue(sw.AddComponent(t), album);
        var stars = Enumerable.Range(0, 2).Select(i => { var c = new GameObject("s" + i); c.transform.parent = sw.transform; c.SetActive(false); return c; }).ToArray();
        sw.SetActive(true);
        // With one star, the child at index 1 is shown.
        Assert.True(stars[1].activeSelf);
        sw.SetActive(false);
        // Switching the switch off hides the star it showed.
        Assert.False(stars[1].activeSelf);

        // A JSON object in place of an array loads no tracks, and an empty album counts as won.
        album.knob.json = "{\"song\":\"a\"}";
        album.tracks = new Album.Track[0];
        sw.SetActive(true);
        Assert.Empty(album.tracks);
        Assert.Equal(Album.FinishState.Won, album.finished);
        // Zero stars shows child 0.
        Assert.True(stars[0].activeSelf);

        // The stars change while the switch is on: the child it switched on goes off.
        album.tracks = Enumerable.Range(0, 7).Select(i => new Album.Track { song = catalog.songs[0].name, record = new SongRecord.Level { rating = 3 } }).ToArray();
        sw.SetActive(false);
        Assert.False(stars[0].activeSelf);
        sw.SetActive(true);
        // Seven tracks rated 3 need more than two children, so the switch logs an error.
        Assert.Contains(Host.log, l => l.StartsWith("Error: Unable to process") && l.Contains("Not enough children"));
    }

    [Fact]
    public void BadgeOnEnableUnlocksCappedAndFlashesPinOnce()
    {
        var badge = NewBadge("badge", 3);
        badge.onUnlock = new[] { NewLabel("unlock") };
        var pin = new GameObject("Pin");
        pin.SetActive(false);
        // The pin is flashed once here, so count starts at 1.
        pin.AddComponent<Pin>().label = badge.onUnlock[0];
        var count = pin.AddComponent<EnableCounter>();
        pin.SetActive(true);
        pin.SetActive(false);
        // A first enable adds 2 of 3 steps: not unlocked, and the pin stays off.
        var go = Place<BadgeOnEnable>(b => { b.badge = badge; b.steps = 2; }).gameObject;
        Assert.False(pin.activeSelf);
        go.SetActive(false);
        go.SetActive(true);
        // The second enable passes 3 steps, unlocks the badge and flashes the pin.
        Assert.True(pin.activeSelf);
        pin.SetActive(false);
        go.SetActive(false);
        // A third enable keeps storage capped at 3 and does not flash the pin again, so two
        // enables in all.
        go.SetActive(true);

        Assert.True(badge.GetCurrentState().unlocked);
        Assert.Equal(3, badge.storage.value);
        Assert.Equal(2, count.enables);
    }

    [Fact]
    public void BadgeBufferHiddenStateAndTerms()
    {
        var badge = NewBadge("hidden", 5, initial: -1);
        badge.title = "ACH_T";
        badge.description = "plain";
        // The title matches a term, so the state shows the looked-up "Chopper"; the plain
        // description comes back as it is.
        I2.Loc.LocalizationManager.AddTermText("ACH_T", "Chopper");
        // Storage -1 marks the badge hidden and locked.
        var state = badge.GetCurrentState();
        Assert.True(state.hidden);
        Assert.False(state.unlocked);
        Assert.Equal("Chopper", state.name);
        Assert.Equal("plain", state.description);

        badge.buffer = true;
        // With buffer on, progress waits for Flush instead of going to storage.
        badge.Progress(2);
        // Flush writes nothing while the badge is not incremental.
        Assert.False(badge.Flush());
        Assert.Equal(-1, badge.storage.value);
        badge.incremental = true;
        // Once incremental, one Flush writes the buffered 2 and a second finds nothing left.
        Assert.True(badge.Flush());
        Assert.False(badge.Flush());
        Assert.Equal(2, badge.storage.value);
        Assert.False(badge.GetCurrentState().hidden);
    }

    [Fact]
    public void BadgeOnPerfectJudgesHitsAndMisses()
    {
        var referee = NewReferee(NewAlbum(NewCatalog("soup")), false, out _);
        referee.scoreMults = new List<Referee.ScoreMultipler> { new Referee.ScoreMultipler { Multiplier = 1 } };
        var badge = NewBadge("perfect", 5);
        var go = Place<BadgeOnPerfect>(b => { b.perfectBadge = badge; b.minHits = 2; }).gameObject;
        referee.ScoreHit(null);
        referee.ScoreHit(null);
        go.SetActive(false);
        // Two hits and no miss reach minHits 2, adding one step.
        Assert.Equal(1, badge.storage.value);

        go.SetActive(true);
        referee.ScoreHit(null);
        referee.ScoreHit(null);
        referee.ScoreMiss(null);
        go.SetActive(false);
        // A miss in this stretch gives no step.
        go.SetActive(true);
        referee.ScoreHit(null);
        go.SetActive(false);
        // One hit is below minHits, so the badge stays at one step.
        Assert.Equal(1, badge.storage.value);
    }
}
