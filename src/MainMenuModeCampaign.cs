/*
 * Drives the level selector from the saved album in campaign mode. RefreshLevels loads the album,
 * creating one if it is empty, fills the selector with unlocked songs, and picks the active level
 * and its difficulty. RefreshLevelState runs on start and whenever the levels sequencer changes.
 * It decides whether play is allowed, shows the chooser effect or the won/lost trophy, and updates
 * the score display. Turning on the reset probe regenerates and saves the album and rebuilds
 * everything.
 */
using UnityEngine;

/** What interfaces to show when activating the game from campaign mode
 * in the main menu.
 */
[AddComponentMenu("Uber/UI/MainMenu/MainMenuModeCampaign")]
public class MainMenuModeCampaign : MonoBehaviour,
EnableSyncProbe.IWatcher,
Sequencer.IWatcher {
	public GameObject       onWin = null;
	public GameObject       onLose = null;
	[Tooltip("Effect for choosing the next level.")]
	public GameObject       chooser = null;
	public Album            album;
	public MainMenuLevelSelector levelSelector;
	public GameObject       resetButton;
	public EnableSyncProbe  onAlbumReset;
	public MainMenuLevelScore score;

	private GameObject      _activeTrophy = null;
	/// <summary>
	/// Index of the level to be played next; null once the album is finished.
	/// </summary>
	private int?            _activeLevelIndex;

	// EnableSyncProbe.IWatcher
	void EnableSyncProbe.IWatcher.ProbeDelta(EnableSyncProbe probe, bool on) {
	    if (probe == onAlbumReset && on) {
	        album.GenerateNew();
            album.Save();
            RefreshAll();
	    }
	}
	void EnableSyncProbe.IWatcher.ProbeDestroy(EnableSyncProbe probe) {}

	void Sequencer.IWatcher.StateChange(GameObject oldState, GameObject newState, object token) {
	    if (token == levelSelector.Unwrap()?.levels) {
	        RefreshLevelState(newState?.transform.GetSiblingIndex());
	    }
	}

	void OnEnable() {
	    onAlbumReset.AddSync(this);
	    RefreshAll();
	}

	void OnDisable() {
	    if (chooser)
            chooser.SetActive(false, this);
	    onAlbumReset.Unwrap()?.RemoveSync(this);
	    ClearLevelSelector(false);
	}

	private void LoadAlbum() {
	    album.Load();
	    if (album.tracks.Length == 0) {
            album.GenerateNew();
            album.Save();
	    }
	    album.Refresh();
	}

	private void ClearLevelSelector(bool removeLevels) {
	    if (levelSelector != null) {
    	    levelSelector.levels.Unwrap()?.RemoveWatcher(this);
    	    if (removeLevels)
    	        levelSelector.ClearLevels();
	    }
	    if (_activeTrophy) {
	        _activeTrophy.SetActive(false, this);
	        _activeTrophy = null;
	    }
	}

	[ContextMenu("Refresh All")]
	private void RefreshAll() {
	    RefreshLevels();
	    RefreshLevelState(_activeLevelIndex);
	}

	private void RefreshLevels() {
	    LoadAlbum();
	    ClearLevelSelector(true);

	    // Counts rated tracks, and numLevels equals the index being added, so a locked track is
	    // opened when every track before it is rated. With ratings [5, -1, -1], track 0 makes the
	    // count 1, track 1 is unlocked since 1 equals its index, and track 2 stays locked.
	    _activeLevelIndex = 0;
	    foreach (Album.Track t in album.tracks) {
	        Catalog.Song song = album.catalog.GetSong(t.song);

	        bool locked = t.record.rating < 0;
	        if (!locked)
	            _activeLevelIndex = _activeLevelIndex + 1;
	        if (_activeLevelIndex == levelSelector.numLevels)
	            locked = false;

	        levelSelector.AddLevel(locked ? null : song);
	    }

        if (album.finished == Album.FinishState.InProgress) {
            // Clamps the count to the last track, so when every track is rated but the album is
            // still in progress, the last track stays active.
            _activeLevelIndex = Mathf.Min(_activeLevelIndex.Value,
                                          album.tracks.Length - 1);
            Album.Track curTrack = album.tracks[_activeLevelIndex.Value];

            levelSelector.currentLevelIndex = _activeLevelIndex.Value;
            levelSelector.difficulty = curTrack.difficulty;
        }
        else {
            // A finished album clears both the difficulty and the active level, so RefreshAll
            // passes null and shows the trophy.
            levelSelector.difficulty = -1;
            _activeLevelIndex = null;
        }

		levelSelector.levels.AddWatcher(this, levelSelector.levels);
	}

	private void RefreshLevelState(int? levelIndex) {
	    bool albumFinished = album.finished != Album.FinishState.InProgress;
	    bool choosing = chooser.activeSelf;
	    // Play is allowed only on the active level, before the album ends, and while the chooser
	    // is off.
	    levelSelector.canPlay = levelIndex == _activeLevelIndex && !albumFinished && !choosing;
	    resetButton.SetActive(albumFinished);

	    // Update trophy for won/lost state.
	    if (levelIndex != null) {
	        if (_activeTrophy) {
	            _activeTrophy.SetActive(false, this);
	            _activeTrophy = null;
	        }
	        Album.Track track = album.tracks.GetValueOrDefault(
	            levelIndex.Value);

    	    levelSelector.difficulty = track != null ? track.difficulty : 0;

	        // Highlight the "chooser" if appropriate.
	        if (!albumFinished && !track.chosen) {
	            chooser.SetActive(true, this);
	        }
	    }
	    else {
            // The trophy is picked by outcome: Won shows onWin and any other finished state shows
            // onLose. It stays until a level index is refreshed or the selector is cleared.
            if (!_activeTrophy) {
                GameObject outcome = album.finished ==
                    Album.FinishState.Won ? onWin : onLose;
                _activeTrophy = outcome;
                if (outcome)
                outcome.SetActive(true, this);
            }
	    }

        // Update score.
        RefreshScore(levelIndex);
	}

	private void RefreshScore(int? levelIndex) {
	    float? score = null;
	    int? rating = null;
	    if (levelIndex != null) {
	        Album.Track track = album.tracks.GetValueOrDefault(
	            levelIndex.Value);
	        // A negative rating marks an unplayed track, so the score text blanks and the stars
	        // hide.
	        if (track.record.rating >= 0) {
	           score = track.record.score;
	           rating = track.record.rating;
	        }
	    }

	    this.score.SetScore(score, rating);
	}
}
