/*
 * Shows the top ten scores and the player's own score for the selected song and difficulty, while
 * the user is logged in. Selection changes arrive through Sequencer.IWatcher, and changes to the
 * login and global/friends knobs arrive through KnobKey.IWatcher. Level and difficulty choices are
 * written back to the save knobs. LeaderboardProvider sends two Play Games requests per board and
 * counts the callbacks it is waiting for. When none are left, it calls FinishLoadingLeaderboard,
 * which rebuilds the rows from the prefab pool. A result for a board that has since been replaced
 * is dropped, and the newest requested board is loaded once the callbacks drain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Uber/UI/MainMenu/MainMenuModeLeaderboards")]
public class MainMenuModeLeaderboards: MonoBehaviour, Sequencer.IWatcher, KnobKey.IWatcher
{
	public Catalog catalog;
	public MainMenuLevelSelector levelSelector;
	public Sequencer difficulty;
	public KnobFlag knobCheat;
	public KnobFlag knobLoggedIn;
	public KnobFlag knobLeaderboardLoading;
	public KnobFlag knobLeaderboardGlobal;
	public KnobInt saveLevel;
	public KnobInt saveDifficulty;
	public Transform entryRoot;
	public GameObject entryPrefab;
	public GameObject separatorPrefab;
	public GameObject noEntries;

	/// <summary>
	/// Last level index taken from saveLevel, which RefreshAll and the global/friends toggle reload
	/// from.
	/// </summary>
	private int _activeLevelIndex;
	private LeaderboardProvider _leaderboardProvider;

	void Awake()
	{
		// Created in Awake so it exists before OnEnable's RefreshAll can reach RefreshScore.
		_leaderboardProvider = new LeaderboardProvider(this);
	}

	void Sequencer.IWatcher.StateChange(GameObject oldState, GameObject newState, object token)
	{
		// The token is the object passed to AddWatcher, so it tells the level list apart from the
		// difficulty sequencer.
		if (token == levelSelector.Unwrap()?.levels)
		{
			// A null state gives a null index, and RefreshScore then does nothing.
			int? index = newState?.transform.GetSiblingIndex();

			RefreshLevelState(index);

			if (index != null)
			{
				saveLevel.value = index.Value;
				_activeLevelIndex = saveLevel.value;
			}
		}
		else if (token == difficulty)
		{
			int? index = newState?.transform.GetSiblingIndex();

			if (index != null)
			{
				saveDifficulty.value = index.Value;
				// The new sibling index is passed as the difficulty for the level currently shown.
				RefreshScore(levelSelector.currentLevelIndex, index);
			}
		}
	}

	void KnobKey.IWatcher.KnobDelta(KnobKey key)
	{
		if (key == knobLeaderboardGlobal)
		{
			// RefreshScore's IsLoaded check compares the global flag, so switching collection
			// starts a new load for the same board.
			RefreshLevelState(_activeLevelIndex);
		}
		else if (key == knobLoggedIn)
		{ 
			// The level list is filled only while logged in, so a login change rebuilds it.
			RefreshAll();
		}
	}

	private void OnEnable()
	{
		WatchGlobal(true);
		WatchLoggedIn(true);
		RefreshAll();
	}

	void OnDisable()
	{
		WatchLoggedIn(false);
		WatchDifficulty(false);
		WatchGlobal(false);
		// Passing false unregisters from the level list but leaves its levels in place.
		ClearLevelSelector(false);
	}

	private void ClearLevelSelector(bool removeLevels)
	{
		if (levelSelector != null)
		{
			levelSelector.levels.Unwrap()?.RemoveWatcher(this);

			if (removeLevels)
			{
				levelSelector.ClearLevels();
			}
		}
	}

	private void WatchDifficulty(bool on)
	{
		if (on)
		{
			difficulty.AddWatcher(this, difficulty);
		}
		else
		{
			difficulty.Unwrap()?.RemoveWatcher(this);
		}
	}

	private void WatchGlobal(bool on)
	{
		if (on)
		{
			knobLeaderboardGlobal.AddSync(this);
		}
		else
		{
			knobLeaderboardGlobal.Unwrap()?.RemoveSync(this);
		}
	}

	private void WatchLoggedIn(bool on)
	{
		if (on)
		{
			knobLoggedIn.AddSync(this);
		}
		else
		{
			knobLoggedIn.Unwrap()?.RemoveSync(this);
		}
	}

	[ContextMenu("Refresh All")]
	private void RefreshAll()
	{
		RefreshLevels();
		RefreshLevelState(_activeLevelIndex);
	}

	private void RefreshLevels()
	{
		// This runs before the login check, so a logged-out user sees an empty selector.
		ClearLevelSelector(true);

		if (knobLoggedIn.value)
		{
			bool cheat = knobCheat.value;
			int validIndex = 0;
			_levelRecords.Clear();

			foreach (var song in catalog.songs)
			{
				// The count before AddLevel equals this song's position, so selector indices line
				// up with catalog.songs.
				int index = levelSelector.numLevels;
				// The record can be null, but it is still added so that _levelRecords indices
				// match the songs.
				var record = song.record.Unwrap<KnobJson>()?.Read(new SongRecord());

				_levelRecords.Add(record);

				bool hidden = false;

				levelSelector.AddLevel(hidden ? null : song);

				// A hidden song at the saved index moves the save to validIndex, the first index
				// past any leading hidden songs.
				if (hidden && validIndex == index)
				{
					validIndex++;
				}

				if (hidden && index == saveLevel.value)
				{
					saveLevel.value = validIndex;
				}
			}

			_activeLevelIndex = saveLevel.value;

			levelSelector.currentLevelIndex = _activeLevelIndex;
			levelSelector.difficulty = saveDifficulty.value;

			levelSelector.levels.AddWatcher(this, levelSelector.levels);

			WatchDifficulty(true);
		}
	}

	private void RefreshLevelState(int? levelIndex)
	{
		if (knobLoggedIn.value)
		{ 
			// This mode only shows scores, so playing is turned off.
			levelSelector.canPlay = false;
			RefreshScore(levelIndex, levelSelector.difficulty);
		}
	}

	private void RefreshScore(int? levelIndex, int? difficulty)
	{
		if (levelIndex != null)
		{
			SongRecord record = _levelRecords.GetValueOrDefault(levelIndex.Value);

			// A song with no record gets no leaderboard request.
			if (record == null)
			{
				return;
			}

			if (difficulty != null && difficulty >= 0)
			{
				// Each song keeps one leaderboard id per difficulty, and an empty id means there
				// is no board to load.
				string leaderboardId = catalog.songs[levelIndex.Value].leaderboards[difficulty.Value];

				if (!string.IsNullOrEmpty(leaderboardId))
				{
					// The loading flag is raised only when a request actually goes out, and
					// FinishLoadingLeaderboard clears it.
					if (!_leaderboardProvider.IsLoaded(leaderboardId, knobLeaderboardGlobal.value))
					{
						knobLeaderboardLoading.value = true;
						_leaderboardProvider.Load(leaderboardId, knobLeaderboardGlobal.value);
					}
				}
			}
		}
	}

	private void SpawnEntry(LeaderboardEntry entry, Vector3 spawnOffset)
	{
		// The offset is in entryRoot's local space and is turned into a world point here.
		GameObject entryObject = PrefabPool.Spawn(entryPrefab, this, entryRoot, entryRoot.TransformPoint(spawnOffset),
			entryRoot.rotation);
		// The prefab must have rank, name and score as its first three children.
		Transform rank = entryObject.transform.GetChild(0);
		Transform name = entryObject.transform.GetChild(1);
		Transform score = entryObject.transform.GetChild(2);

		// "N0" gives group separators and no decimals, for example 12345 becomes "12,345" under an
		// en-US culture.
		rank.GetComponent<TextMesh>().text = entry.rank.ToString("N0");
		name.GetComponent<TextMesh>().text = entry.name;
		score.GetComponent<TextMesh>().text = entry.score.ToString("N0");
	}

	private void FinishLoadingLeaderboard()
	{
		knobLeaderboardLoading.value = false;

		Vector3 offset;

		if (entryRoot.childCount > 0)
		{
			// The children are copied first, so retiring them cannot upset the indexed walk over
			// entryRoot.
			var destroyEntries = new GameObject[entryRoot.childCount];

			for (int i = 0; i < entryRoot.childCount; ++i)
			{
				destroyEntries[i] = entryRoot.GetChild(i).gameObject;
			}

			foreach (var entry in destroyEntries)
			{
				PrefabPool.Retire(entry, this);
			}
		}

		offset = Vector3.zero;

		// Slots 0 to 9 hold ranks 1 to 10, and empty slots are skipped so they leave no gap.
		for (int i = 0; i < LeaderboardProvider.LOCAL_ENTRY_INDEX; ++i)
		{
			LeaderboardEntry entry = _leaderboardProvider.leaderboard[i];

			if (!string.IsNullOrEmpty(entry.name))
			{
				SpawnEntry(entry, offset);
				// The prefab's own localPosition is the step between rows, so with (0,-0.1,0) the
				// third row sits at (0,-0.2,0).
				offset += entryPrefab.transform.localPosition;
			}
		}

		{
			LeaderboardEntry localEntry = _leaderboardProvider.leaderboard[LeaderboardProvider.LOCAL_ENTRY_INDEX];

			// The player's row is added after a separator only when the rank is past the top ten.
			// A rank inside the top ten is already listed, and a cleared rank of -1 is skipped.
			if (localEntry.rank > LeaderboardProvider.LOCAL_ENTRY_INDEX)
			{
				PrefabPool.Spawn(separatorPrefab, this, entryRoot, entryRoot.TransformPoint(offset),
					entryRoot.rotation);

				offset += separatorPrefab.transform.localPosition;
				SpawnEntry(localEntry, offset);
			}
		}

		// The "no entries" object is shown only when no row or separator was spawned.
		noEntries.SetActive(entryRoot.childCount == 0, this, false);
	}

	private List<SongRecord> _levelRecords = new List<SongRecord>();
	private HashSet<string> _fetchingLeaderboards = new HashSet<string>();

	/// <summary>
	/// One leaderboard row. Clear marks it empty with -1 ranks and scores and empty strings.
	/// </summary>
	struct LeaderboardEntry
	{
		public long rank;
		public string id;
		public string name;
		public long score;

		public void Clear()
		{
			rank = -1;
			id = "";
			name = "";
			score = -1;
		}
	}

	class LeaderboardProvider
	{
		private MainMenuModeLeaderboards _parent;
		private Dictionary<string, string> _nameLookup = new Dictionary<string, string>();

		/// <summary>
		/// Slot 10 holds the player's own score, and slots 0 to 9 hold ranks 1 to 10.
		/// </summary>
		public const int LOCAL_ENTRY_INDEX = 10;

		public LeaderboardEntry[] leaderboard = new LeaderboardEntry[11];

		/// <summary>
		/// The board now shown. An empty id and a null flag mean none.
		/// </summary>
		public string activeLeaderboard = "";
		public bool? activeGlobal = null;

		/// <summary>
		/// The board being fetched. An empty id and a null flag mean nothing is in flight.
		/// </summary>
		public string loadingLeaderboard = "";
		public bool? loadingGlobal = null;

		/// <summary>
		/// Set when a callback arrives for a board that has been replaced, so Finish loads the
		/// newest board again.
		/// </summary>
		private bool _reloadOnFinish = false;

		/// <summary>
		/// The number of callbacks still outstanding. Finish completes only when it reaches zero.
		/// </summary>
		private int _pending = 0;
		private HashSet<string> _pendingNames = new HashSet<string>();
		private HashSet<string> _loadingNames = new HashSet<string>();

		public LeaderboardProvider(MainMenuModeLeaderboards parent)
		{
			_parent = parent;
		}

		public void Load(string leaderboardId, bool global)
		{
			if (leaderboardId == loadingLeaderboard && global == loadingGlobal)
			{
				return;
			}

			// Skipped when this board is already shown and nothing else is loading.
			if (loadingLeaderboard == "" && activeLeaderboard == leaderboardId && global == activeGlobal)
			{
				return;
			}

			loadingLeaderboard = leaderboardId;
			loadingGlobal = global;

			activeLeaderboard = "";
			activeGlobal = null;

			for (int i = 0; i < leaderboard.Length; ++i)
			{
				leaderboard[i].Clear();
			}

			// While older callbacks are outstanding, only the target is recorded here. Those
			// callbacks will find it changed, set _reloadOnFinish, and Finish then calls Load
			// again.
			if (_pending != 0)
			{
				return;
			}

			int collection = global ? PlayGames.COLLECTION_PUBLIC : PlayGames.COLLECTION_SOCIAL;

			Debug.Log(string.Format("Retrieving leaderboard for {0} {1}", leaderboardId, global ? "global" : "friends"));

			// The counter is raised before each request so that Finish cannot complete between the
			// two requests.
			_pending++;

			PlayGames.Instance.LoadPlayerScores(
				scoreData => Director.Unthread(() =>
				{
					_pending--;

					try
					{
						// leaderboardId and global are captured from this call, so a mismatch
						// means a newer Load has replaced it.
						if (leaderboardId != loadingLeaderboard || global != loadingGlobal)
						{
							Debug.Log(string.Format("Abandoned player scores for {0}/{1} in favor of {2}/{3}",
								leaderboardId, global, loadingLeaderboard, loadingGlobal));

							_reloadOnFinish = true;
							return;
						}

						if (scoreData == null || scoreData.Count < 1)
						{
							Debug.Log(string.Format("Player scores for {0}/{1} empty", leaderboardId, global));
							return;
						}

						// The request asks for one entry, so the first item is the player's own
						// score.
						PlayGames.LeaderboardGPGS local = scoreData[0];

						Debug.Log(string.Format("        Local = {0} - {1} - {2}", local.rank, local.name, local.score));

						LeaderboardEntry entry = new LeaderboardEntry
						{
							rank = local.rank,
							score = local.score,
							id = local.name,
							name = local.name
						};

						leaderboard[LOCAL_ENTRY_INDEX] = entry;
					}
					finally
					{
						// Finish runs on every path, including the early returns, so the callback
						// is always counted down.
						Finish();
					}
				}), leaderboardId, PlayGames.TIME_SPAN_ALL_TIME, collection, 1);

			_pending++;

			PlayGames.Instance.LoadTopScores(scoreData => Director.Unthread(() =>
				{
					_pending--;

					try
					{
						if (leaderboardId != loadingLeaderboard || global != loadingGlobal)
						{
							Debug.Log(string.Format("Abandoned top scores for {0}/{1} in favor of {2}/{3}",
								leaderboardId, global, loadingLeaderboard, loadingGlobal));

							_reloadOnFinish = true;
							return;
						}

						if (scoreData == null || scoreData.Count < 1)
						{
							Debug.Log(string.Format("Top scores for {0}/{1} empty", leaderboardId, global));
							return;
						}

						foreach (var score in scoreData)
						{
							Debug.Log(string.Format("        {0} - {1} - {2}", score.rank, score.name, score.score));

							// Rank 1 goes to slot 0. Ranks of 11 and up are skipped, so slot 10 is
							// never overwritten.
							long index = score.rank - 1;

							if (index >= LOCAL_ENTRY_INDEX)
							{
								continue;
							}

							LeaderboardEntry entry = new LeaderboardEntry()
							{
								rank = score.rank,
								score = score.score,
								id = score.name,
								name = score.name
							};

							leaderboard[(int)index] = entry;
						}
					}
					finally
					{
						Finish();
					}
				}), leaderboardId, PlayGames.TIME_SPAN_ALL_TIME, collection, LOCAL_ENTRY_INDEX);
		}

		/// <summary>
		/// Fills an empty name from the cache. The player's slot uses the platform display name,
		/// and other ids are queued for LoadPendingNames.
		/// </summary>
		private void FixName(int index)
		{
			if (!string.IsNullOrEmpty(leaderboard[index].name))
			{
				return;
			}

			string id = leaderboard[index].id;

			if (string.IsNullOrEmpty(id))
			{
				return;
			}

			string name;

			if (_nameLookup.TryGetValue(id, out name))
			{
				leaderboard[index].name = name;
			}
			else
			{
				if (index == LOCAL_ENTRY_INDEX)
				{
					name = GooglePlayGames.PlayGamesPlatform.Instance.GetUserDisplayName();

					_nameLookup[id] = name;
					leaderboard[index].name = name;
				}
				else
				{
					_pendingNames.Add(id);
				}
			}
		}

		private void Finish()
		{
			// Name requests start before the pending check, so they can raise _pending and hold
			// back completion.
			if (_pendingNames.Count > 0)
			{
				LoadPendingNames();
			}

			if (_pending > 0)
			{
				return;
			}

			_pending = 0;

			// The target is copied before the fields are cleared, because Load compares against
			// those fields and would otherwise return early.
			string loadingLeaderboard = this.loadingLeaderboard;
			bool? loadingGlobal = this.loadingGlobal;

			this.loadingLeaderboard = "";
			this.loadingGlobal = null;

			if (_reloadOnFinish)
			{
				Debug.Log(string.Format("Applying delayed load of {0}/{1}", loadingLeaderboard, loadingGlobal));

				_reloadOnFinish = false;
				Load(loadingLeaderboard, loadingGlobal.Value);
			}
			else
			{
				activeLeaderboard = loadingLeaderboard;
				activeGlobal = loadingGlobal;

				_parent.FinishLoadingLeaderboard();
			}
		}

		private void LoadPendingNames()
		{
			var loadUsersCandidates = new List<string>(_pendingNames.Count);

			foreach (string id in _pendingNames)
			{
				// Ids already requested are skipped, so each id is fetched at most once at a time.
				if (!_loadingNames.Contains(id))
				{
					loadUsersCandidates.Add(id);
					_loadingNames.Add(id);
				}
			}

			if (loadUsersCandidates.Count > 0)
			{
				_pending++;

				GooglePlayGames.PlayGamesPlatform.Instance.LoadUsers(loadUsersCandidates.ToArray(), profiles =>
				{
					Director.Unthread(() =>
					{
						_pending--;

						foreach (var profile in profiles)
						{
							_nameLookup[profile.id] = profile.userName;
							_loadingNames.Remove(profile.id);
						}

						for (int i = 0; i < leaderboard.Length; ++i)
						{
							FixName(i);
						}

						// Finish runs only when every requested name has come back.
						if (_loadingNames.Count == 0)
						{
							Finish();
						}
					});
				});
			}
		}

		public bool IsLoaded(string leaderboard, bool global)
		{
			// True when the board is either being fetched or already shown for this collection.
			return (loadingLeaderboard == leaderboard && loadingGlobal == global) ||
				(activeLeaderboard == leaderboard && activeGlobal == global);
		}
	}
}
