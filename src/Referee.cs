/*
 * Keeps score for a play session. Each hit adds a base score scaled by the current multiplier,
 * chained hits climb the scoreMults tiers, and a miss drops back to tier zero. Score and
 * multiplier text are pushed to labelled objects, and watchers hear about hits, misses and changes
 * in the on-fire state. GetStar hands out one star result at a time for the current score. Record
 * stores the final score and rating, advances badges once badge state has loaded, and submits to a
 * leaderboard.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Uber/Nexus/Referee")]
public class Referee : Nexus.Client<Referee>, Badge.IProgressWatcher
{
	public System.Collections.Generic.List<ScoreMultipler> scoreMults;

	/// <summary>
	/// Counts every threshold met, in any order: levels {1000, 5000, 3000} with a score of 3500
	/// give 2.
	/// </summary>
	public int numStars {
		get {
			int cnt = 0;
			foreach( float s in starLevels ) {
				if( score >= s ) ++cnt;
			}
			return cnt;
		}
	}

	public float score = 0f;

	/// <summary>
	/// Returns to tier 0 with a multiplier of 1, then refreshes both displays. This tells on-fire
	/// watchers the state is false if it had been true.
	/// </summary>
	public void Reset ()
	{
		_stars.Clear ();
		score = 0f;
		currentMult = 1f;
		currentMultIndex = 0;
		currentChain = 0;
		PushScore();
		PushMultiplier();
	}

	public Label scoreLabel;
	public Label multiplierLabel;
	public float OnFireMultiplier = 5f;
	public Label songLabel;
	public Label levelLabel;
	public Album album;
	public KnobFlag knobCampaignMode;

	public void ScorePerfect (Note note)
	{
		ScoreHit (note);
	}
	public void ScoreHit (Note note)
	{
		ScoreHit (note, HitScore, true, true);
	}
	public void ScoreHit (Note note, float add, bool multiplier, bool chain)
	{
		if( log ) Debug.Log( string.Format( "Referee: Hit note {0} @{1} (score: {2}, multipler: {3}, chain: {4})", note?.name ?? "(null)", note?.absoluteBeat, add, multiplier, chain ), note );
		bool gain = false;
		// Every hit discards the queued stars so the next GetStar reflects the new score.
		_stars.Clear ();
		if (chain) {
			++currentChain;
			// At most one tier is gained per hit, when the chain reaches the next tier's
			// ChainAmount. For example, with ChainAmounts 0, 10 and 20, the tenth chained hit
			// moves to index 1. Tier 0's own values are never read on the way up.
			if( currentMultIndex + 1 < scoreMults.Count && currentChain >= scoreMults[currentMultIndex+1].ChainAmount ) {
				++currentMultIndex;
				ScoreMultipler scm = scoreMults[currentMultIndex];
				currentMult = scm.Multiplier;
				if( log ) Debug.Log( string.Format( "Referee:   Chain up +{0} -> x{1} @ {2}", currentChain, currentMult, currentMultIndex ), this );
				foreach( var p in Pin.Find(scm.onGain) ) p.gameObject.SetActive( true, this );
				gain = true;
			}
		}
		if( multiplier ) {
			// The scaled amount is both what is added and what watchers receive: a HitScore of 100
			// at x3 adds 300.
			add *= currentMult;
		}
		score += add;
		if( log ) Debug.Log( string.Format( "Referee:   Score = {0}", score ), this );
		PushScore ();
		// The multiplier text and the on-fire check refresh only when the tier changed.
		if(gain) PushMultiplier ();

		foreach( var w in _scoreWatchers ) {
			w.notify.OnHit( note, add, multiplier, chain );
		}



	}

	public void ScoreMiss (Note note)
	{
		if( log ) Debug.Log( string.Format( "Referee: Missed note {0}", note?.name ), note );
		foreach( var w in _scoreWatchers ) {
			w.notify.OnMiss( note );
		}
		_stars.Clear();
		// onLose pins fire only when a tier above 0 is lost.
		if (currentMultIndex != 0) {
			foreach( var p in Pin.Find(scoreMults [currentMultIndex].onLose) ) p.gameObject.SetActive( true, this );
		}
		currentMult = 1f;
		currentMultIndex = 0;
		currentChain = 0;
		PushMultiplier();
	}

	public void AddScoreWatcher<T> (T watcher, object token = null) where T: UnityEngine.Object, IScoreWatcher
	{
		_scoreWatchers.Add( watcher, watcher, token );
	}

	public void RemoveScoreWatcher<T> (T watcher) where T: UnityEngine.Object, IScoreWatcher
	{
		_scoreWatchers.Remove( watcher );
	}


	public float[] starLevels = new float[0];

	/// <summary>
	/// Refills an empty queue with one bool per star level, recording whether that level is met,
	/// reordered by Randomize. Results are then dequeued one per call. With levels {1000, 3000,
	/// 5000} and a score of 3500, the queue holds two trues and one false.
	/// </summary>
	public bool GetStar ()
	{
		if( _stars.Count == 0 ) {
			//pick some stars
			if( starLevels.Length == 0 )
				return false;

			if( _starBuffer.Length != starLevels.Length ) {
				_starBuffer = new bool[starLevels.Length];
			}
			for( int i = 0; i < starLevels.Length; ++i ) {
				_starBuffer[i] = score >= starLevels[i];
			}
			_starBuffer.Randomize();
			_stars.Clear();
			foreach( bool b in _starBuffer )
				_stars.Enqueue( b );
		}
		return _stars.Dequeue ();
	}



	#region Badges

	void Badge.IProgressWatcher.Finish (Badge badge, int steps, Badge.ProgressResult result)
	{
		Debug.Log( string.Format( "Badge '{0}' progress +{1} = {2}", badge, steps, result ), this );
	}

	#endregion

	public float HitScore = 100f;
	public Badgepedia badges = null;

	public bool log = false;


	#region Records / Leaderboards / Achievements

	public void Record ()
	{
		if( album == null ) return;
		// Unlike numStars, this stops at the first level not met: with levels {1000, 3000, 5000}
		// and a score of 3500, rating is 2.
		int rating = 0;
		while( rating < starLevels.Length && score >= starLevels[rating] )
			++rating;

		var catsong = album.catalog.GetSong( songLabel );
		// The difficulty index is the position of levelLabel in the catalog song's levels.
		var diffix = System.Array.IndexOf( catsong.levels, levelLabel );

		// In campaign mode, the matching track's record is overwritten with this score, whether or
		// not it is higher.
		if( knobCampaignMode.value ) {
			album.Load();
			foreach( var track in album.tracks ) {
				if( track.song == songLabel && track.difficulty == diffix ) {
					track.record.score = score;
					track.record.rating = rating;
					break;
				}
			}
			album.Save();
			if( album.finished == Album.FinishState.Won ) {
				badges.finishCampaign.Progress( 1, this );
			}
		}

		var record = catsong.record.Read<SongRecord>( new SongRecord() );
		// EnsureLevel runs before indexing at diffix, and the stored best is replaced only by a
		// strictly higher score.
		record.EnsureLevel( diffix );
		if( score > record.levels[diffix].score ) {
			record.levels[diffix] = new SongRecord.Level { score = score, rating = rating };
			catsong.record.Write( record );
		}

		//Need to process *all* badges, since this can cover multiple songs.
		if( _badgesReady ) {
			if( rating == starLevels.Length ) {
				badges.fullStars.Progress( 1, this );
			}
			// Badge totals are recounted from every stored song record, and only the difference
			// from each badge's saved steps is applied. For example, a count of 4 against 3 saved
			// steps adds 1, so repeated calls do not count twice.
			int cMax = starLevels.Length;
			int cMasterChef = 0;
			int cBattleAll = 0;
			foreach( var song in album.catalog.songs ) {
				int levelMax = song.levels.Length - 1;
				var sr = song.record.Read( new SongRecord() );
				for( int i = 0; i < sr.levels.Length; ++i ) {
					// masterChef counts levels at or beyond the song's last level with a full
					// rating; battleAll counts every level with a rating of 0 or more.
					if( sr.levels[i].rating >= cMax && i >= levelMax ) {
						++cMasterChef;
					}
					if( sr.levels[i].rating >= 0 ) {
						++cBattleAll;
					}
				}
			}
			var masterChefState = badges.masterChef.GetCurrentState();
			var masterChefStep = cMasterChef - masterChefState.steps;
			if( masterChefStep > 0 ) {
				badges.masterChef.Progress( masterChefStep, this );
			}

			var battleAllState = badges.battleAll.GetCurrentState();
			var battleAllSteps = cBattleAll - battleAllState.steps;
			if( battleAllSteps > 0 ) {
				badges.battleAll.Progress( battleAllSteps, this );
			}
		}

		//Leaderboards
		var leaderboard = catsong.leaderboards[diffix];
		if( !string.IsNullOrEmpty( leaderboard ) ) {
			Debug.Log( string.Format( "Writing {0} to leaderboard {1}", score, leaderboard ), this );
			// The score is truncated to an int for submission.
			PlayGames.Instance.SubmitScore( leaderboard, (int)score );
		}
		else Debug.Log( string.Format("Leaderboard for {0}[{1}] not found", catsong, diffix), this);

	}

	public bool isOnFire {
		get { return _isOnFire; }
	}
	public void WatchOnFire<T> (T watcher) where T: UnityEngine.Behaviour, IOnFireWatcher
	{
		// A watcher is told the current state immediately, but only when Add reports true.
		if( _onFireWatchers.Add( watcher, watcher ) ) watcher.OnFireChanged( _isOnFire );
	}
	public void UnWatchOnFire<T> (T watcher) where T: UnityEngine.Behaviour, IOnFireWatcher
	{
		_onFireWatchers.Remove( watcher );
	}

	#endregion

	#region unity messages

	protected override void Begin ()
	{
		base.Begin ();
		// Until the LoadAllState callback runs, Record skips all badge progress.
		Badge.LoadAllState( () => _badgesReady = true );
		Reset ();
	}
	#endregion

	#region push displays

	private void PushScore ()
	{
		// A reset score of zero is shown too.
		if( score >= 0f ) {
			string s = Mathf.RoundToInt( score ).ToString ();
			foreach( var p in Pin.Find(scoreLabel) ) {
				var txt = p.GetComponent<TypogenicText>();
				if( txt != null ) txt.text = s;
				var tm = p.GetComponent<TextMesh>();
				if( tm != null ) tm.text = s;
			}
		}
	}
	private void PushMultiplier ()
	{
		if( Pin.Any( multiplierLabel ) ) {
			string s;
			// Multiplier text appears only above x1, rounded to a whole number, so 3.4 shows x3.
			if( currentMult > 1f ) {
				s = "x" + Mathf.RoundToInt( currentMult ).ToString();
			}
			else s = "";
			foreach( var p in Pin.Find(multiplierLabel) ) {
				var tm = p.GetComponent<TextMesh>();
				if( tm != null ) tm.text = s;
			}
		}

		// On fire means at or above OnFireMultiplier; watchers hear only of changes.
		bool onFire = currentMult >= OnFireMultiplier;
		if( onFire != _isOnFire ) {
			_isOnFire = onFire;
			foreach( var w in _onFireWatchers ) w.notify.OnFireChanged( onFire );
		}
	}

	#endregion


	private int currentMultIndex = 0;
	private float currentMult = 1f;
	private int currentChain = 0;

	private bool[] _starBuffer = new bool[0];
	private System.Collections.Generic.Queue<bool> _stars = new System.Collections.Generic.Queue<bool>(3);

	[System.Serializable]
	public struct ScoreMultipler
	{
		public int ChainAmount;
		public float Multiplier;
		public Label onGain;
		public Label onLose;
	}



	public interface IScoreWatcher
	{
		void OnHit (Note note, float add, bool multiplier, bool chain);
		void OnMiss (Note note);
	}

	private NotifyList<IScoreWatcher> _scoreWatchers = new NotifyList<IScoreWatcher>();

	private bool _isOnFire = false;

	public interface IOnFireWatcher
	{
		void OnFireChanged (bool onFire);
	}
	private NotifyList<IOnFireWatcher> _onFireWatchers = new NotifyList<IOnFireWatcher>();

	private bool _badgesReady = false;
}
