/*
 * Fills the level selector with every catalog song and shows the saved score and rating for the
 * chosen song and difficulty. Level and difficulty changes arrive through Sequencer.IWatcher and
 * are written back to the save knobs. RefreshLevels registers the watchers, and OnDisable removes
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Uber/UI/MainMenu/MainMenuModeSkirmish")]
public class MainMenuModeSkirmish : MonoBehaviour, Sequencer.IWatcher
{
	public Catalog catalog;
	public MainMenuLevelSelector levelSelector;
	public Sequencer difficulty;
	public MainMenuLevelScore score;
	public KnobFlag knobCheat;
	public KnobInt saveLevel;
	public KnobInt saveDifficulty;

	/// <summary>
	/// One record per catalog song, in catalog order, possibly null, indexed by selector position.
	/// </summary>
	private List<SongRecord> _levelRecords = new List<SongRecord>();
	private int _activeLevelIndex;

	void Sequencer.IWatcher.StateChange(GameObject oldState, GameObject newState, object token)
	{
		if (token == levelSelector.Unwrap()?.levels)
		{
			int? index = newState?.transform.GetSiblingIndex();

			// A level can be played only while one is selected.
			RefreshLevelState(index);

			if (index != null)
			{
				saveLevel.value = index.Value;
			}
		}
		else if (token == difficulty)
		{
			// The score is refreshed from the selector's difficulty value, and then the new index
			// is saved.
			RefreshScore(levelSelector.currentLevelIndex);

			int? index = newState?.transform.GetSiblingIndex();

			if (index != null)
			{
				saveDifficulty.value = index.Value;
			}
		}
	}

	private void OnEnable()
	{
		RefreshAll();
	}

	void OnDisable()
	{
		WatchDifficulty(false);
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

	[ContextMenu("Refresh All")]
	private void RefreshAll()
	{
		RefreshLevels();
		RefreshLevelState(_activeLevelIndex);
	}

	private void RefreshLevels()
	{
		bool cheat = knobCheat.value;
		int validIndex = 0;
		ClearLevelSelector(true);
		_levelRecords.Clear();

		foreach (var song in catalog.songs)
		{
			// The count before AddLevel is this song's index in the selector.
			int index = levelSelector.numLevels;
			var record = song.record.Unwrap<KnobJson>()?.Read(new SongRecord());

			_levelRecords.Add(record);

			bool hidden = false;

			levelSelector.AddLevel(hidden ? null : song);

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

	private void RefreshLevelState(int? levelIndex)
	{
		levelSelector.canPlay = (levelIndex != null);
		RefreshScore(levelIndex);
	}

	private void RefreshScore(int? levelIndex)
	{
		float? scoreValue = null;
		int? ratingValue = null;

		if (levelIndex != null)
		{
			SongRecord record = _levelRecords.GetValueOrDefault(levelIndex.Value);

			if (record == null)
			{
				score.SetScore(null, null);
				return;
			}

			int difficulty = levelSelector.difficulty;
			// The difficulty must fall inside record.levels, so a short record shows no score.
			bool validDifficulty = difficulty >= 0 && record.levels.Length > difficulty;

			if (record != null & validDifficulty)
			{
				ratingValue = record.levels[difficulty].rating;

				// A negative rating, -1 from Level.New, means no result, so both values stay null.
				if (ratingValue >= 0)
				{
					scoreValue = record.levels[difficulty].score;
				}
				else
				{
					ratingValue = null;
				}
			}
		}

		// Without a selected level or a valid result, both values are passed as null.
		score.SetScore(scoreValue, ratingValue);
	}
}
