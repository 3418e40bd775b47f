/*
 * Keeps a list of songs aligned with the level radio's children and keeps the scene in step with
 * it. SetLevel fills a slot with a song's icon or a locked placeholder, selecting a level drives
 * the levels sequencer, and the sequencer's state-change callback respawns the avatar and title
 * for the shown song. Difficulty is mirrored between the difficulty radio and its sequencer.
 * Turning on the load probe changes scene to the current song's level for the chosen difficulty.
 * Watchers are registered in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using System.Collections.Generic;

/** Level selector implementation.  This works by selecting with an
 * external UIRadio.  The UIRadio should select a level and
 * animate it in a configurable fashion.  The selector exposes a
 * couple ways to specify levels: first, specify the hotspot
 * that should be activated to make the level good for play.  The children
 * of the activated hotspot will be spawned whenever the displayed
 * level changes.  A couple levels of indirection...
 */
[AddComponentMenu("Uber/UI/MainMenu/MainMenuLevelSelector")]
public class MainMenuLevelSelector : MonoBehaviour, EnableSyncProbe.IWatcher, Sequencer.IWatcher {
    public GameObject           loadIndicator;
    public GameObject           loadGate;
    public Transform            levelAvatarRoot;
    public Transform            levelTitleRoot;
    public EnableSyncProbe      onLevelLoad;
    public Sequencer            levels;
    public UIRadio              levelRadio;
    public GameObject           lockedLevelPrefab;
    public Label                lockedLevel;
    public Sequencer            difficultySettings;
    public UIRadio              difficultyRadio;
    public GameObject           playButton;

    /// <summary>
    /// Indexed like the level radio's children; a null entry marks a locked slot.
    /// </summary>
    private List<Catalog.Song>  _songs = new List<Catalog.Song>();
    /// <summary>
    /// Icon spawned under each radio child, retired when the slot is replaced or cleared.
    /// </summary>
    private List<GameObject>    _levelChildren = new List<GameObject>();
    private GameObject          _activeAvatar;
    private GameObject          _activeTitle;
    private Label               _currentLevelName;

    /// <summary>
    /// Null when the radio has no selection (an index below zero). Setting it selects the matching
    /// radio option and moves the levels sequencer to the child with the same index, or to no state
    /// for null.
    /// </summary>
    public int? currentLevelIndex {
        get {
			int i = levelRadio.currentOptionIndex;
			return i < 0 ? null : (int?) i;
        }
		set {
		    levelRadio.SelectOption(value ?? -1);
		    GameObject go = value == null ? null :
		        levels.transform.GetChild(value.Value).gameObject;
			levels.Goto(go, this);
		}
    }

	public bool canPlay {
		get {
			return playButton.activeSelf;
		}
		set {
			playButton.SetActive(value, this);
		}
	}

	public int numLevels {
		get {
			return _songs.Count;
		}
	}

	/// <summary>
	/// Setting an index outside the sequencer's children, such as -1, selects it on the radio and
	/// puts the difficulty sequencer in no state; an unchanged value does nothing.
	/// </summary>
	public int difficulty {
		get {
			return difficultyRadio.currentOptionIndex;
		}
		set {
			if (value != difficultyRadio.currentOptionIndex) {
                difficultyRadio.SelectOption(value);
                Transform diff = value < 0 || value >= difficultySettings.transform.childCount
                    ? null : difficultySettings.transform.GetChild(value);
                difficultySettings.Goto(diff?.gameObject, this);
			}
		}
	}

    public void ClearLevels() {
        _songs.Clear();
        foreach (GameObject go in levelRadio.gameObject.Children())
            go.SetActive(false, this);
        foreach (GameObject go in _levelChildren)
            PrefabPool.Retire(go, this);
        _levelChildren.Clear();
        currentLevelIndex = null;
    }

    public void AddLevel(Catalog.Song song) {
        // Appends at the next free slot; once the radio has no more children, SetLevel logs an
        // error and adds nothing.
        int levelIndex = _songs.Count;
        SetLevel(levelIndex, song);
    }

    public void SetLevel(int levelIndex, Catalog.Song song) {
		Transform levelRoot = levelRadio.transform;
		if (levelIndex >= levelRoot.childCount) {
            Debug.LogError(string.Format(
                "Too many levels requested in level selector {0}.  (Attempted to add song {1}",
				        name, song.name.name), this);
		    return;
		}

        // Create a new level according to the various properties.
		Transform spot = levelRoot.GetChild(levelIndex);
		VRHotspot hs = spot.GetComponent<VRHotspot>();
		if (hs == null) {
    		Debug.LogError(string.Format(
    		    "Level index {0} (child of {1}) does not have a hotspot!",
    		    levelIndex, levelRadio.name), this);
    		return;
		}
		spot.gameObject.SetActive(true, this);
        // A null song locks the slot: its hotspot is disabled, its locked indicator pin is shown,
        // and the locked prefab is spawned instead of the song icon.
        bool locked = song == null;
        hs.enabled = !locked;
		Pin lockedIndicator = Pin.FindOne<Pin>(lockedLevel, spot);
		if (lockedIndicator != null)
		    lockedIndicator.gameObject.SetActive(locked, this);

		// Replace existing icons with new.
		while (levelIndex >= _levelChildren.Count)
		    _levelChildren.Add(null);
		GameObject existing = _levelChildren[levelIndex];
		if (existing != null) {
		    PrefabPool.Retire(ref existing, this);
        }
		GameObject icon = locked ? lockedLevelPrefab : song.mainMenu.icon;
        _levelChildren[levelIndex] = PrefabPool.Spawn(icon, this, spot, spot.position, spot.rotation);

        while (levelIndex >= _songs.Count)
            _songs.Add(null);
        _songs[levelIndex] = song;
		// Only the shown level refreshes its avatar and title; other slots just change their icon.
		if (levelIndex == currentLevelIndex)
			RefreshLevelState(levelIndex);
    }

    public Catalog.Song GetLevel(int levelIndex) {
	    return _songs.GetValueOrDefault(levelIndex);
	}

    void EnableSyncProbe.IWatcher.ProbeDelta(EnableSyncProbe probe, bool on) {
        if (probe == onLevelLoad && on) {
            LoadLevel();
        }
    }

    void EnableSyncProbe.IWatcher.ProbeDestroy(EnableSyncProbe probe) {}

	void Sequencer.IWatcher.StateChange(GameObject oldState, GameObject newState, object token) {
	    if (token == levels) {
	        // The token filters to the watcher added for the levels sequencer; the new state's
	        // sibling index is the level index, or null when there is no state.
	        RefreshLevelState(newState?.transform.GetSiblingIndex());
	    }
	}

	void OnEnable() {
		onLevelLoad.AddSync(this);
        levels.AddWatcher(this, levels);
	}

	void OnDisable() {
		onLevelLoad.Unwrap()?.RemoveSync(this);
		levels.Unwrap()?.RemoveWatcher(this);
	}

	/// <summary>
	/// Always retires the previous avatar and title; new ones are spawned only when the slot holds
	/// a song, so a locked or missing slot leaves both roots empty.
	/// </summary>
	private void RefreshLevelState(int? index) {
		Catalog.Song level = index == null ? null :
		    _songs.GetValueOrDefault(index.Value);
		PrefabPool.Retire(ref _activeAvatar, this);
		PrefabPool.Retire(ref _activeTitle, this);

		if (level != null) {
			_activeAvatar = PrefabPool.Spawn(level.mainMenu.avatar, this,
			                                levelAvatarRoot,
			                                levelAvatarRoot.position,
			                                levelAvatarRoot.rotation);
			_activeTitle = PrefabPool.Spawn(level.mainMenu.title, this,
			                                levelTitleRoot,
			                                levelTitleRoot.position,
			                                levelTitleRoot.rotation);
		}
	}

	private void LoadLevel() {
		if (currentLevelIndex == null)
			return;

		// Load a copy of the level.
		Catalog.Song song = _songs[currentLevelIndex.Value];

		PrefabPool.Spawn(song.mainMenu.loadEffect, this, levelAvatarRoot, levelAvatarRoot.position, levelAvatarRoot.rotation);

		// Load a level.
		int diff = difficultyRadio.currentOptionIndex;
		Label level = song.levels[diff];
		Director d = Nexus.Get<Director>();
		// The scene change goes through the director with the load indicator and gate; a refusal
		// only logs a warning.
		if (!d.ChangeSceneByName(level.name, this, loadIndicator, loadGate))
			Debug.LogWarning(string.Format("Failed changing scene to {0}", level.name), this);
	}
}
