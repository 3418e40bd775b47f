/*
 * Checks sign-in through the Director, DirectorLogin's login and logout, the PlayGames singleton,
 * leaderboards and achievements, all against PlayGamesHost, whose switches and data decide what
 * the service returns. Each test resets Host, builds a Director with SavedDataTests helpers and
 * runs two frames, which is how long sign-in takes to finish. Scores reach a leaderboard through a
 * Referee and a RefereeRecord as at the end of a level.
 */
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class PlayGamesTests
{
    public PlayGamesTests() { Host.Reset(); }

    /// <summary>
    /// loggingIn is a temporary flag starting true; loggedIn is a saved flag.
    /// </summary>
    static Director NewDirector()
    {
        return SavedDataTests.Place<Director>(d => {
            d.loggedIn = SavedDataTests.Knob<KnobFlag>("loggedIn");
            d.loggingIn = SavedDataTests.Knob<KnobFlag>("loggingIn", true); });
    }

    // DirectorLogin is internal to the game's assembly: added and wired by name, as the editor does.
    static void EnableLogin(bool logout)
    {
        var go = new GameObject("Login");
        go.SetActive(false);
        var t = typeof(Director).Assembly.GetType("DirectorLogin");
        // logout is set while the object is off, so the component wakes with it.
        t.GetField("logout").SetValue(go.AddComponent(t), logout);
        go.SetActive(true);
    }

    static string Show(List<PlayGames.LeaderboardGPGS> board)
    {
        // Joins entries as rank:name:score, e.g. "1:Rival:700;2:Player:500".
        return string.Join(";", board.Select(e => e.rank + ":" + e.name + ":" + e.score));
    }

    [Fact]
    public void DirectorBeginSignsIn()
    {
        var d = NewDirector();
        Assert.True(d.loggingIn.value);
        // Sign-in completes over two frames.
        Host.Frame();
        Host.Frame();
        Assert.True(d.loggedIn.value);
        Assert.False(d.loggingIn.value);
        Assert.Equal("Player", PlayGames.Instance.GetPlayerName());
    }

    [Fact]
    public void SignInFailureLogoutAndSecondInstance()
    {
        // Reading Instance before any PlayGames exists gives null and logs an error.
        Assert.True(PlayGames.Instance == null);
        Assert.Contains(Host.log, l => l.StartsWith("Error: No PlayGames instance found"));

        // A failed sign-in clears loggingIn and leaves loggedIn false.
        PlayGamesHost.signInFails = true;
        var d = NewDirector();
        Host.Frame();
        Host.Frame();
        Assert.False(d.loggedIn.value);
        Assert.False(d.loggingIn.value);

        PlayGamesHost.signInFails = false;
        // Logging in and then out leaves the host signed in, yet the director's flag ends false.
        EnableLogin(false);
        EnableLogin(true);
        Host.Frame();
        Host.Frame();
        Assert.True(PlayGamesHost.signedIn);
        Assert.False(d.loggedIn.value);

        var first = PlayGames.Instance;
        var other = new GameObject("Other");
        // A second PlayGames is destroyed as soon as it is added, and the first stays the
        // Instance.
        other.AddComponent<PlayGames>();
        Assert.True(other.GetComponent<PlayGames>() == null);
        Assert.Same(first, PlayGames.Instance);
        Assert.Contains(Host.log, l => l.StartsWith("Error: There must be only one"));
    }

    [Fact]
    public void RecordedScoreComesBackRanked()
    {
        NewDirector();
        Host.Frame();
        Host.Frame();
        var album = SavedDataTests.NewAlbum(SavedDataTests.NewCatalog("soup"));
        // Index 1 matches NewReferee, which plays level 1 of the first song.
        album.catalog.songs[0].leaderboards[1] = "board";
        var referee = SavedDataTests.NewReferee(album, false, out _);
        PlayGamesHost.AddPlayer("rival", "Rival");
        // The rival's 700 ranks above the player's recorded 500.
        PlayGamesHost.AddScore("board", "rival", 700);
        referee.score = 500;
        SavedDataTests.Record(SavedDataTests.NewRecorder());

        List<PlayGames.LeaderboardGPGS> top = null, mine = null;
        PlayGames.Instance.LoadTopScores(s => top = s, "board", PlayGames.TIME_SPAN_ALL_TIME, PlayGames.COLLECTION_PUBLIC, 10);
        // The player's own query returns just the player's entry, ranked first.
        PlayGames.Instance.LoadPlayerScores(s => mine = s, "board", PlayGames.TIME_SPAN_DAILY, PlayGames.COLLECTION_SOCIAL, 1);
        Assert.Equal("1:Rival:700;2:Player:500", Show(top));
        Assert.Equal("1:Player:500", Show(mine));
    }

    [Fact]
    public void AchievementsUnlockIncrementRevealAndLoad()
    {
        NewDirector();
        Host.Frame();
        Host.Frame();
        PlayGamesHost.DefineAchievement("std", "Standard", "one");
        PlayGamesHost.DefineAchievement("inc", "Counted", "five", 5);
        PlayGamesHost.DefineAchievement("secret", "Secret", "hid", hidden: true);
        var pg = PlayGames.Instance;
        pg.UnlockAchievement("std");
        // Two increments of 2 give 4 of 5 steps, so "inc" stays locked.
        pg.IncrementAchievement("inc", 2);
        pg.IncrementAchievement("inc", 2);
        // Revealing clears hidden without unlocking: 0 of 1 steps.
        pg.RevealAchievement("secret");

        List<PlayGames.AchievementGPGS> got = null;
        pg.LoadAchievements(a => got = a, true);
        Assert.Equal(new[] { "std", "inc", "secret" }, got.Select(a => a.id));
        Assert.Equal(new[] { true, false, false }, got.Select(a => a.unlocked));
        Assert.Equal(new[] { false, true, false }, got.Select(a => a.incremental));
        Assert.Equal(new[] { 1, 4, 0 }, got.Select(a => a.steps));
        Assert.Equal(new[] { 1, 5, 1 }, got.Select(a => a.totalSteps));
        Assert.DoesNotContain(got, a => a.hidden);
        Assert.Equal("Counted", got[1].name);

        PlayGamesHost.signInFails = true;
        // After a failed retry, loading achievements never calls back and logs the failure.
        pg.RetrySignIn();
        got = null;
        pg.LoadAchievements(a => got = a, true);
        Assert.Null(got);
        Assert.Contains(Host.log, l => l == "PlayGames:LoadAchievementsCallback(): success = False");
    }
}
