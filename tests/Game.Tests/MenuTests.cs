/*
 * Tests for the main menu components: the level selector, the campaign with its album and chef
 * chooser, the skirmish score display, leaderboards served by PlayGamesHost, the badge list and
 * the UIBackground backdrop. The helpers assemble each component's object tree while the object is
 * inactive and then restore its active state, so the component's enable logic sees a complete
 * setup. Knob keys match the PlayerPrefs entries the tests seed before building and read
 * afterwards. Song gives each catalog entry its own inactive prefabs and, per difficulty d, a
 * scene label "Levels/"+name+d and a leaderboard id "lb"+name+d.
 */
using System;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Counts how many times its object is enabled. This is how tick and ding activations are
    /// measured.
    /// </summary>
    class Flashes : MonoBehaviour { public int count; void OnEnable() => count++; }

    /// <summary>
    /// One label shared by each song icon's "Choosing" child and by the chooser. The tests check
    /// that child to see whether a roll is showing.
    /// </summary>
    readonly Label _choosing;

    public MenuTests()
    {
        Host.Reset();
        _choosing = Named<Label>("Choosing");
    }

    /// <summary>
    /// Components are added while the object is off, so their enable logic runs only once
    /// everything is in place. Setting transform.parent keeps the world position.
    /// </summary>
    static GameObject Go(string name, Transform parent = null, bool active = true, params Type[] types)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent) go.transform.parent = parent;
        foreach (var t in types)
            go.AddComponent(t);
        go.SetActive(active);
        return go;
    }

    static GameObject Off(string name) => Go(name, null, false);

    /// <summary>
    /// Remembers the active state, adds and initializes the component while the object is off, then
    /// restores that state. An active object is therefore enabled with init already applied.
    /// </summary>
    static T Add<T>(GameObject go, Action<T> init) where T : Component
    {
        bool active = go.activeSelf;
        go.SetActive(false);
        var c = go.AddComponent<T>();
        init(c);
        go.SetActive(active);
        return c;
    }

    static T Named<T>(string name) where T : ScriptableObject
    {
        var so = ScriptableObject.CreateInstance<T>();
        so.name = name;
        return so;
    }

    static T Knob<T>(string key) where T : KnobKey
    {
        var k = Named<T>(key);
        k.key = key;
        k.Reset();
        return k;
    }

    /// <summary>
    /// For example, Song("B") gives the scene label "Levels/B1" and the leaderboard id "lbB1" for d
    /// = 1, as registered in the first test.
    /// </summary>
    Catalog.Song Song(string n)
    {
        var icon = Off("Icon" + n);
        Add<Pin>(Go("Choosing", icon.transform, false), p => p.label = _choosing);
        var s = new Catalog.Song { name = Named<Label>(n), record = Knob<KnobJson>("rec." + n), mainMenu = new MainMenu.SongConfig {
            icon = icon, avatar = Off("Avatar" + n), title = Off("Title" + n), loadEffect = Off("Load" + n) } };
        // This assumes levels and leaderboards already hold three slots each.
        for (int d = 0; d < 3; d++)
            (s.levels[d], s.leaderboards[d]) = (Named<Label>("Levels/" + n + d), "lb" + n + d);
        return s;
    }

    static Catalog Catalog(params Catalog.Song[] songs)
    {
        var c = ScriptableObject.CreateInstance<Catalog>();
        c.songs = songs;
        return c;
    }

    /// <summary>
    /// Each radio slot has a VRHotspot and a "Lock" child pinned with the Locked label. Levels and
    /// Difficulty become Sequencers, with one state per level and per difficulty. Activating the
    /// inactive onLevelLoad probe asks for the level to load.
    /// </summary>
    static MainMenuLevelSelector Selector(int slots)
    {
        var locked = Named<Label>("Locked");
        var radio = Go("LevelRadio").AddComponent<UIRadio>();
        var levels = Go("Levels");
        for (int i = 0; i < slots; i++)
        {
            var slot = Go("Slot" + i, radio.transform, true, typeof(VRHotspot));
            Add<Pin>(Go("Lock", slot.transform), p => p.label = locked);
            Go("Level" + i, levels.transform);
        }
        var diffs = Go("Difficulty");
        var diffRadio = Go("DifficultyRadio").AddComponent<UIRadio>();
        for (int d = 0; d < 3; d++)
            { Go("D" + d, diffs.transform); Go("R" + d, diffRadio.transform); }
        return Add<MainMenuLevelSelector>(Go("Selector"), s => {
            s.levelRadio = radio; s.levels = levels.AddComponent<Sequencer>(); s.lockedLevel = locked;
            s.difficultySettings = diffs.AddComponent<Sequencer>(); s.difficultyRadio = diffRadio;
            s.playButton = Go("Play"); s.levelAvatarRoot = Go("Avatar").transform; s.levelTitleRoot = Go("Title").transform;
            s.onLevelLoad = Off("OnLoad").AddComponent<EnableSyncProbe>(); s.lockedLevelPrefab = Off("LockedIcon");
        });
    }

    /// <summary>
    /// Three yes-stars and three no-stars sit under separate roots. Stars reads only the yes row.
    /// </summary>
    static MainMenuLevelScore Score()
    {
        var go = Go("Score");
        var yes = Go("Yes", go.transform);
        var no = Go("No", go.transform);
        for (int i = 0; i < 3; i++)
            { Go("Y" + i, yes.transform); Go("N" + i, no.transform); }
        return Add<MainMenuLevelScore>(go, s => {
            s.score = Go("Text", go.transform).AddComponent<TextMesh>(); s.yesStars = yes.transform; s.noStars = no.transform;
        });
    }

    static MainMenuModeSkirmish Skirmish(MainMenuLevelSelector sel, Catalog cat, MainMenuLevelScore score)
    {
        return Add<MainMenuModeSkirmish>(Go("Skirmish"), m => {
            m.catalog = cat; m.levelSelector = sel; m.difficulty = sel.difficultySettings; m.score = score;
            m.knobCheat = Knob<KnobFlag>("cheat"); m.saveLevel = Knob<KnobInt>("skirmish.level"); m.saveDifficulty = Knob<KnobInt>("skirmish.difficulty");
        });
    }

    /// <summary>
    /// The delay curve is a constant 0.5 and randomizeNewAlbum is off. The chooser starts inactive,
    /// and tick and ding are inactive objects whose enables are counted.
    /// </summary>
    MainMenuModeCampaign Campaign(MainMenuLevelSelector sel, Catalog cat, float duration = 2)
    {
        var album = Add<Album>(Go("Album"), a => { a.knob = Knob<KnobJson>("album"); a.catalog = cat; a.randomizeNewAlbum = false; });
        var chooser = Add<MainMenuChefChooser>(Off("Chooser"), c => {
            c.duration = duration; c.delay = AnimationCurve.Linear(0, 0.5f, 1, 0.5f); c.choosing = _choosing;
            c.tick = Go("Tick", null, false, typeof(Flashes)); c.ding = Go("Ding", null, false, typeof(Flashes));
            c.catalog = cat; c.levelSelector = sel; c.album = album;
        });
        return Add<MainMenuModeCampaign>(Go("Campaign"), m => {
            m.album = album; m.levelSelector = sel; m.chooser = chooser.gameObject; m.score = Score();
            m.onWin = Off("Win"); m.onLose = Off("Lose"); m.resetButton = Off("ResetButton");
            m.onAlbumReset = Off("AlbumReset").AddComponent<EnableSyncProbe>();
        });
    }

    /// <summary>
    /// The entry prefab has Rank, Name and Score text children and a local y of −1. Global mode
    /// starts on.
    /// </summary>
    static MainMenuModeLeaderboards Leaderboards(MainMenuLevelSelector sel, Catalog cat)
    {
        var dir = Add<Director>(Go("Director"), d => (d.loggedIn, d.loggingIn) = (Knob<KnobFlag>("loggedIn"), Knob<KnobFlag>("loggingIn")));
        var row = Off("Entry");
        row.transform.localPosition = new Vector3(0, -1, 0);
        foreach (var part in new[] { "Rank", "Name", "Score" })
            Go(part, row.transform).AddComponent<TextMesh>();
        return Add<MainMenuModeLeaderboards>(Go("Leaderboards"), m => {
            m.catalog = cat; m.levelSelector = sel; m.difficulty = sel.difficultySettings; m.knobCheat = Knob<KnobFlag>("cheat");
            m.knobLoggedIn = dir.loggedIn; m.knobLeaderboardLoading = Knob<KnobFlag>("lb.loading"); m.knobLeaderboardGlobal = Knob<KnobFlag>("lb.global");
            m.knobLeaderboardGlobal.value = true; m.saveLevel = Knob<KnobInt>("lb.level"); m.saveDifficulty = Knob<KnobInt>("lb.difficulty");
            m.entryRoot = Go("Entries").transform; m.entryPrefab = row; m.separatorPrefab = Off("Separator");
            m.noEntries = Go("NoEntries");
        });
    }

    static string Kids(Transform t) => string.Join(",", Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).name));

    static Transform Slot(MainMenuLevelSelector sel, int i) => sel.levelRadio.transform.GetChild(i);

    /// <summary>
    /// Returns "" while the yes row is hidden, and otherwise one character per yes-star, '*' when
    /// active. For example, two lit stars give "**-".
    /// </summary>
    static string Stars(MainMenuLevelScore s) => !s.yesStars.gameObject.activeSelf ? "" : new string(
        Enumerable.Range(0, 3).Select(i => s.yesStars.GetChild(i).gameObject.activeSelf ? '*' : '-').ToArray());

    /// <summary>
    /// A row with fewer than three children is the separator and is shown as "--".
    /// </summary>
    static string[] Rows(MainMenuModeLeaderboards lb) => Enumerable.Range(0, lb.entryRoot.childCount).Select(i => lb.entryRoot.GetChild(i))
        .Select(r => r.childCount < 3 ? "--" : string.Join(" ", Enumerable.Range(0, 3).Select(j => r.GetChild(j).GetComponent<TextMesh>().text))).ToArray();

    static int Count(string text) => Host.log.Count(l => l.StartsWith(text));

    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"{expected} != {actual}");

    [Fact]
    public void LevelSelectorShowsTheSelectedSongAndLoadsItsLevel()
    {
        // The saved level 1 and difficulty 1 select song B on difficulty 1, whose scene is
        // "Levels/B1".
        Host.AddScene("Levels/B1", () => Go("KitchenB1").AddComponent<Composer>());
        PlayerPrefs.SetInt("skirmish.level", 1);
        PlayerPrefs.SetInt("skirmish.difficulty", 1);
        var sel = Selector(3);
        Skirmish(sel, Catalog(Song("A"), Song("B"), Song("C")), Score());

        Assert.Equal("Lock,IconA(Clone)", Kids(Slot(sel, 0)));
        // The slot's Lock child stays off because the level is open.
        Assert.False(Slot(sel, 0).GetChild(0).gameObject.activeSelf);
        Assert.Equal("AvatarB(Clone)", Kids(sel.levelAvatarRoot));
        Assert.Equal("TitleB(Clone)", Kids(sel.levelTitleRoot));

        sel.onLevelLoad.gameObject.SetActive(true);
        // The load request adds B's load effect beside the avatar, and the scene is loaded within
        // 0.5 s.
        Assert.Equal("AvatarB(Clone),LoadB(Clone)", Kids(sel.levelAvatarRoot));
        Host.Run(0.5f);
        Assert.True(SceneManager.GetSceneByName("Levels/B1").isLoaded);
    }

    [Fact]
    public void LevelSelectorRefusesSlotsPastTheRadioOrWithoutAHotspot()
    {
        var songs = new[] { Song("A"), Song("B"), Song("C") };
        var sel = Selector(2);
        var full = Selector(2);
        // DestroyImmediate removes the hotspot right away, before the levels are added.
        UnityEngine.Object.DestroyImmediate(Slot(sel, 1).GetComponent<VRHotspot>());
        foreach (var s in songs)
        {
            sel.AddLevel(s);
            full.AddLevel(s);
        }
        // In sel, both B and C try slot 1, which has no hotspot, giving two errors, and only A is
        // added. In full, C is the third song for two slots, so it fails once.
        Assert.Equal(2, Count("Error: Level index 1 (child of LevelRadio) does not have a hotspot!"));
        Assert.Equal(1, sel.numLevels);
        Assert.Equal("Lock", Kids(Slot(sel, 1)));
        Assert.Equal(1, Count("Error: Too many levels requested in level selector Selector.  (Attempted to add song C"));
        Assert.Equal(2, full.numLevels);
    }

    [Fact]
    public void LevelLoadNeedsASelectionAndOneSceneChangeAtATime()
    {
        Host.AddScene("Levels/A0", () => Go("KitchenA0").AddComponent<Composer>());
        var sel = Selector(1);
        Skirmish(sel, Catalog(Song("A")), Score());
        var load = sel.onLevelLoad.gameObject;

        // With no level selected, the first load request changes no scene.
        sel.currentLevelIndex = null;
        load.SetActive(true);
        load.SetActive(false);
        sel.currentLevelIndex = 0;
        Assert.Equal("AvatarA(Clone)", Kids(sel.levelAvatarRoot));
        load.SetActive(true);
        load.SetActive(false);
        load.SetActive(true);
        // Load, unload, load while the first change is pending: exactly one warning is logged, and
        // the scene still loads.
        Assert.Equal(1, Count("Warning: Failed changing scene to Levels/A0"));
        Host.Run(0.5f);
        Assert.True(SceneManager.GetSceneByName("Levels/A0").isLoaded);
    }

    [Fact]
    public void FreshCampaignOpensOnlyTheFirstTrackAndRollsItsChef()
    {
        // The seed fixes the chef roll.
        UnityEngine.Random.InitState(7);
        var sel = Selector(7);
        var campaign = Campaign(sel, Catalog(Song("A"), Song("B"), Song("C")));
        var chooser = campaign.chooser.GetComponent<MainMenuChefChooser>();

        // Of seven slots, only the first one's hotspot is enabled.
        Assert.Equal("+------", string.Concat(Enumerable.Range(0, 7).Select(i => Slot(sel, i).GetComponent<VRHotspot>().enabled ? "+" : "-")));
        // Slot 6 has no song, so it gets the locked icon with its Lock on.
        Assert.Equal("Lock,LockedIcon(Clone)", Kids(Slot(sel, 6)));
        Assert.True(Slot(sel, 6).GetChild(0).gameObject.activeSelf);
        Assert.Equal(0, sel.currentLevelIndex);
        Assert.True(chooser.gameObject.activeSelf);
        Assert.False(sel.canPlay);
        // During the roll, slot 0 shows something other than the final icon A, with its Choosing
        // child on.
        Assert.NotEqual("Lock,IconA(Clone)", Kids(Slot(sel, 0)));
        Assert.True(Slot(sel, 0).GetChild(1).GetChild(0).gameObject.activeSelf);

        // Switched off and on again mid-run, it still ends on the real song.
        Host.Run(0.5f);
        chooser.gameObject.SetActive(false);
        chooser.gameObject.SetActive(true);
        Host.Run(3);
        Assert.False(chooser.gameObject.activeSelf);
        // The roll ticks several times and dings once, then leaves A in place, closes the chooser
        // and saves the choice. Album.Load re-reads the saved tracks.
        Assert.True(chooser.tick.GetComponent<Flashes>().count > 2);
        Assert.Equal(1, chooser.ding.GetComponent<Flashes>().count);
        Assert.Equal("Lock,IconA(Clone)", Kids(Slot(sel, 0)));
        Assert.False(Slot(sel, 0).GetChild(1).GetChild(0).gameObject.activeSelf);
        Assert.True(sel.canPlay);
        campaign.album.Load();
        Assert.True(campaign.album.tracks[0].chosen);
    }

    [Fact]
    public void CampaignOpensThePlayedTracksAndShowsTheTrophyUntilReset()
    {
        var cat = Catalog(Song("A"), Song("B"), Song("C"));
        // The doubled braces emit literal braces. For example, Track("A",0,"") gives
        // {"song":"A","difficulty":0,"chosen":1}, and played appends the score and rating fields.
        string Track(string song, int diff, string played) => $"{{\"song\":\"{song}\",\"difficulty\":{diff},\"chosen\":1{played}}}";
        PlayerPrefs.SetString("album", "[" + Track("A", 0, ",\"score\":500,\"rating\":2") + "," + Track("B", 1, ",\"score\":90,\"rating\":0") + ","
            + string.Join(",", Enumerable.Range(0, 5).Select(i => Track("C", 2, ""))) + "]");
        var sel = Selector(7);
        var campaign = Campaign(sel, cat);

        // The album has A (rated), B (rated 0) and five unplayed C tracks. The campaign opens on
        // level 2 at difficulty 2, already chosen, so no roll is needed.
        Assert.Equal(2, sel.currentLevelIndex);
        Assert.Equal(2, sel.difficulty);
        Assert.True(sel.canPlay);
        Assert.False(campaign.chooser.activeSelf);
        Assert.Equal("Lock,LockedIcon(Clone)", Kids(Slot(sel, 3)));

        sel.currentLevelIndex = 0;
        // Track A was already played, so it cannot be replayed. Its saved score 500 and rating 2
        // are shown.
        Assert.False(sel.canPlay);
        Assert.Equal(0, sel.difficulty);
        Assert.Equal("500", campaign.score.score.text);
        Assert.Equal("**-", Stars(campaign.score));

        foreach (var t in campaign.album.tracks)
            t.record.rating = 1;
        campaign.album.Save();
        campaign.gameObject.SetActive(false);
        // With every track rated 1 and saved, re-enabling shows the win and reset button and
        // selects nothing.
        campaign.gameObject.SetActive(true);
        Assert.True(campaign.onWin.activeSelf);
        Assert.True(campaign.resetButton.activeSelf);
        Assert.Null(sel.currentLevelIndex);
        Assert.False(sel.canPlay);

        // Resetting the album returns the campaign to a fresh start: level 0, later slots closed
        // and the chooser rolling.
        campaign.onAlbumReset.gameObject.SetActive(true);
        Assert.False(campaign.onWin.activeSelf);
        Assert.False(campaign.resetButton.activeSelf);
        Assert.Equal(0, sel.currentLevelIndex);
        Assert.False(Slot(sel, 1).GetComponent<VRHotspot>().enabled);
        Assert.True(campaign.chooser.activeSelf);
    }

    [Fact]
    public void ChefRollKeepsOneTickChainWhenTheMenuIsLeftAndReopened()
    {
        var sel = Selector(7);
        // The duration is 10 s, so the roll is still running across the off/on.
        var campaign = Campaign(sel, Catalog(Song("A"), Song("B"), Song("C")), duration: 10);
        var ticks = campaign.chooser.GetComponent<MainMenuChefChooser>().tick.GetComponent<Flashes>();
        Host.Run(0.1f);

        campaign.gameObject.SetActive(false);
        campaign.gameObject.SetActive(true);
        Assert.True(campaign.chooser.activeSelf);
        ticks.count = 0;
        Host.Run(1.8f);
        // With a constant 0.5 s delay, 1.8 s allows three ticks. Two parallel chains would count
        // about twice as many.
        Assert.Equal(3, ticks.count);
    }

    [Fact]
    public void SkirmishListsTheCatalogAndShowsTheSavedRecord()
    {
        PlayerPrefs.SetInt("skirmish.level", 1);
        PlayerPrefs.SetInt("skirmish.difficulty", 2);
        var b = Song("B");
        // The record holds one entry per difficulty: difficulty 0 scored 100 with rating 1,
        // difficulty 1 is empty, and difficulty 2 scored 12345 with rating 2.
        b.record.json = "[{\"score\":100,\"rating\":1},{},{\"score\":12345,\"rating\":2}]";
        var sel = Selector(3);
        var score = Score();
        Skirmish(sel, Catalog(Song("A"), b, Song("C")), score);

        Assert.Equal(3, sel.numLevels);
        Assert.True(sel.canPlay);
        // The saved level 1 is B and difficulty 2 is its third entry. The score is shown with a
        // group separator.
        Assert.Equal("12,345", score.score.text);
        Assert.Equal("**-", Stars(score));

        sel.difficulty = 0;
        Assert.Equal("100", score.score.text);
        Assert.Equal("*--", Stars(score));
        // Changing the difficulty writes the new value back to the skirmish.difficulty pref.
        Assert.Equal(0, PlayerPrefs.GetInt("skirmish.difficulty"));

        sel.currentLevelIndex = 2;
        Assert.Equal(2, PlayerPrefs.GetInt("skirmish.level"));
        // Song C has no record, so the text is empty and the stars are hidden.
        Assert.Equal("", score.score.text);
        Assert.Equal("", Stars(score));
    }

    [Fact]
    public void LeaderboardsListTheTopScoresInRankOrder()
    {
        PlayGamesHost.AddScore("lbA0", "ann", 500);
        PlayGamesHost.AddScore("lbA0", "bob", 900);
        var lb = Leaderboards(Selector(2), Catalog(Song("A"), Song("B")));
        // The scores arrive only after a frame has run, so nothing is listed yet.
        Assert.Empty(Rows(lb));

        Host.Run(0.1f);
        Assert.Equal(new[] { "1 bob 900", "2 ann 500" }, Rows(lb));
        // The second row sits at world y −1.
        Assert.Equal(-1f, lb.entryRoot.GetChild(1).position.y);
        Assert.False(lb.knobLeaderboardLoading.value);
        Assert.False(lb.noEntries.activeSelf);
    }

    [Fact]
    public void LeaderboardsShowThePlayerBelowTheTopTenAfterASeparator()
    {
        // Eleven players score 1000 to 1010, and the local player scores 5, placing 12th.
        for (int i = 0; i < 11; i++)
            PlayGamesHost.AddScore("lbA0", "p" + i, 1000 + i);
        PlayGamesHost.AddScore("lbA0", PlayGamesHost.playerId, 5);
        var lb = Leaderboards(Selector(1), Catalog(Song("A")));
        Host.Run(0.1f);

        var rows = Rows(lb);
        Assert.Equal(12, rows.Length);
        // The top ten run from p10 down to p1. p0 at rank 11 is left out, and a separator comes
        // before the local player's row.
        Assert.Equal(new[] { "1 p10 1,010", "10 p1 1,001", "--", "12 Player 5" }, new[] { rows[0], rows[9], rows[10], rows[11] });
    }

    [Fact]
    public void LeaderboardsFollowTheLastRequestMadeWhileLoading()
    {
        PlayGamesHost.AddPlayer("cat", "Cat", friend: true);
        PlayGamesHost.AddScore("lbB0", "cat", 300);
        PlayGamesHost.AddScore("lbB0", "dan", 800);
        var sel = Selector(2);
        var lb = Leaderboards(sel, Catalog(Song("A"), Song("B")));
        Host.Run(0.1f);
        // Song A's board lbA0 has no scores, so the empty notice shows.
        Assert.Empty(Rows(lb));
        Assert.True(lb.noEntries.activeSelf);

        sel.currentLevelIndex = 1;
        lb.knobLeaderboardGlobal.value = false;
        // Both changes are made while loading. After one frame, only the friend-filtered board for
        // song B is listed: Cat, without the non-friend dan.
        Assert.True(lb.knobLeaderboardLoading.value);
        Host.Frame();
        Assert.Equal(new[] { "1 Cat 300" }, Rows(lb));
        Assert.False(lb.noEntries.activeSelf);
        Assert.False(lb.knobLeaderboardLoading.value);
    }

    static MainMenuBadgeItem BadgeItem(string title, int steps, int stored, bool incremental = false)
    {
        var badge = Named<Badge>(title);
        (badge.title, badge.description, badge.steps, badge.incremental) = (title, title + " badge", steps, incremental);
        badge.storage = Knob<KnobInt>("badge." + title);
        badge.storage.value = stored;
        var go = Go(title);
        TypogenicText Text(string n) => Go(n, go.transform).AddComponent<TypogenicText>();
        return Add<MainMenuBadgeItem>(go, it => (it.badge, it.title, it.description, it.progress, it.hidden, it.unlocked, it.locked) =
            (badge, Text("Title"), Text("Description"), Text("Progress"), Go("Hidden", go.transform), Go("Unlocked", go.transform), Go("Locked", go.transform)));
    }

    /// <summary>
    /// Title, description and progress text, then H, U or L for whichever of the hidden, unlocked
    /// and locked markers are active.
    /// </summary>
    static string Shown(MainMenuBadgeItem it) => $"{it.title.text}|{it.description.text}|{it.progress.text}|"
        + (it.hidden.activeSelf ? "H" : "") + (it.unlocked.activeSelf ? "U" : "") + (it.locked.activeSelf ? "L" : "");

    [Fact]
    public void BadgesMenuShowsEachBadgesState()
    {
        var items = new[] { BadgeItem("Chef", 1, 1), BadgeItem("Cook", 10, 3, incremental: true), BadgeItem("Secret", 1, -1) };
        var menu = Add<MainMenuModeBadges>(Go("Badges"), m => { m.badgeItems = items; m.loading = Go("Loading"); });

        Assert.False(menu.loading.activeSelf);
        Assert.Equal("Chef|Chef badge||U", Shown(items[0]));
        Assert.Equal("Cook|Cook badge|3/10|L", Shown(items[1]));
        // A stored value of −1 shows the badge as hidden, with a placeholder title and no
        // description.
        Assert.Equal("????|||H", Shown(items[2]));

        menu.gameObject.SetActive(false);
        // Progress made while the menu is off shows up when it is re-enabled: 3 + 2 gives 5/10.
        items[1].badge.Progress(2);
        menu.gameObject.SetActive(true);
        Assert.Equal("Cook|Cook badge|5/10|L", Shown(items[1]));
    }

    [Fact]
    public void TextBackdropCoversTheTextAndRefitsOneFrameLater()
    {
        Nexus.Get<Director>();
        var text = Go("Text", null, true, typeof(MeshRenderer));
        var typo = text.AddComponent<TypogenicText>();
        text.transform.position = new Vector3(1, 2, 3);
        var back = Go("Backdrop").transform;
        var ui = Add<UIBackground>(Go("UI"), u => { u.foreground = text; u.background = back; u.gutter = new Vector4(0.5f, 0.25f, 0.5f, 0.25f); });

        // Each size is the text's extent plus both gutters: 1 + 0.5 + 0.5 = 2 wide and 1 + 0.25 +
        // 0.25 = 1.5 high. The backdrop sits 0.01 behind the text.
        Assert.Equal((2f, 1.5f), (back.localScale.x, back.localScale.y));
        Near(new Vector3(1, 2, 2.99f), back.position);

        text.transform.position = new Vector3(0, 0, 5);
        Host.Frame();
        Near(new Vector3(0, 0, 4.99f), back.position);
        // After a frame, the backdrop follows the moved text and the text has been rebuilt twice.
        Assert.Equal(2, typo.rebuildCount);

        text.transform.position = new Vector3(9, 9, 9);
        Host.Run(0.1f);
        // A later move is not followed by itself, even over several frames.
        Near(new Vector3(0, 0, 4.99f), back.position);

        text.transform.localScale = new Vector3(2, 2, 1);
        ui.Refresh();
        // Refresh refits to the text at scale 2: 2 + 1 = 3 and 2 + 0.5 = 2.5.
        Assert.Equal((3f, 2.5f), (back.localScale.x, back.localScale.y));
    }
}
