using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/* A script for facilitating a connection with Play Games via the Android native library functionality.
	*/
public class PlayGames : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Java class of the plugin fragment; each callback proxy appends $Name to reach one of its
	/// nested interfaces.
	/// </summary>
	const string PlayGamesFragment = "com.google.vr.sdk.samples.playgames.PlayGamesFragment";

	public AndroidJavaObject playGamesFragment;
	private AuthCallback myAuthCallback;
	private static string[] permissionNames;

	/// <summary>
	/// Keeps the first instance as the singleton; a later duplicate destroys only this component
	/// and skips plugin setup.
	/// </summary>
	void Awake()
	{
		// First we check if there are any other instances conflicting

		if (instance == null)
		{
			instance = this;
		}
		if (instance != this)
		{
			Debug.LogError("There must be only one VRPermissions object in a scene.");
			// Destroy this duplicate instance.
			DestroyImmediate(this);
			return;
		}

		AndroidJavaClass fragmentClass = new AndroidJavaClass(PlayGamesFragment);
		Debug.Log("PlayGames:Awake() get PlayGamesFragment " + fragmentClass);

		// The fragment is fetched once through its static getInstance, given the current Unity
		// activity.
		playGamesFragment = fragmentClass.CallStatic<AndroidJavaObject>("getInstance", GetActivity());
		Debug.Log("PlayGames:Awake() getInstance " + playGamesFragment);

		// The callback proxies are made once here and reused for every request of their kind.
		myAuthCallback = new AuthCallback();
		loadAchievementsCallback = new LoadAchievementsCallback();
		loadTopScoresCallback = new LoadTopScoresCallback();
		loadPlayerScoresCallback = new LoadPlayerScoresCallback();
	}

	//This function is a helper for getting the current window context
	public static AndroidJavaObject GetActivity()
	{
		// Reads UnityPlayer.currentActivity; the class handle is disposed, the returned activity
		// is left to the caller.
		AndroidJavaObject activity;
		Debug.Log("PlayGames:GetActivity()");
		using (var unityPlayer = new AndroidJavaClass(PACKAGE_UNITY_PLAYER))
		{
			activity = unityPlayer.GetStatic<AndroidJavaObject>(METHOD_CURRENT_ACTIVITY);
		}
		return activity;
	}
	public static PlayGames Instance
	{
		get
		{
			// Logs an error but still returns null while no instance has run Awake.
			if (instance == null)
			{
				Debug.LogError("No PlayGames instance found.  Ensure one exists in the scene, or call PlayGames.Create() at startup to generate one.\nIf one does exist but hasn't called Awake() yet, then this error is due to order-of-initialization.\nIn that case, consider moving your first reference to PlayGames.Instance to a later point in time.\nIf exiting the scene, this indicates that the PlayGames object has already been destroyed.");
			}
			return instance;
		}
	}
	private static PlayGames instance = null;
	private static PlayGames playGamesObject = null;

	// A static create function for initializing the android plugin fragment
	public static void Create()
	{
		// Adds a new object only when none is registered or found in the scene; its Awake then
		// sets the instance.
		if (instance == null && FindObjectOfType<PlayGames>() == null)
		{
			Debug.Log("Creating PlayGames object");
			new GameObject("PlayGames", typeof(PlayGames));
		}
	}
	public static PlayGames getInstance()
	{
		return playGamesObject;

	}

	//---------------------------
	// Functions for authenitcating the login and keeping track of the state
	static System.Action<bool> SignInCallback = null;

	public void SignIn(System.Action<bool> callback)
	{
		// Only one sign-in callback is kept, so a second call before the result replaces the
		// first. It must be non-null, since the result invokes it unchecked.
		SignInCallback = callback;
		Debug.Log("PlayGames:SignIn() calling authenticate");
		playGamesFragment.Call("authenticate", myAuthCallback);
	}

	public static AndroidJavaObject permissionsFragment = null;

	/// <summary>
	/// -1 until the first authentication result arrives.
	/// </summary>
	private static int authStatusCode = -1;

	//called when the plugin completes authentication
	class AuthCallback : AndroidJavaProxy
	{
		/// <summary>
		/// Implements the fragment's nested AuthenticateCallback interface; Java calls
		/// onAuthenticateResult by name.
		/// </summary>
		internal AuthCallback() : base(PlayGamesFragment + "$AuthenticateCallback")
		{
		}
		void onAuthenticateResult(int statusCode)
		{
			authStatusCode = statusCode;
			Debug.Log("PlayGames:AuthCallback() status code:" + authStatusCode);
			// Only 0 counts as success; every other code reports failure.
			if (PlayGames.authStatusCode == 0) //entire login process was success
			{
				SignInCallback(true);
			}
			else //it failed somehow
			{
				SignInCallback(false);
			}
		}

	}

	// Retries sign in on the UI thread of the current activity
	public void RetrySignIn()
	{
		// Looks the activity up again and posts retryAuth to its UI thread; nothing is posted when
		// the lookup throws or there is no window.
		AndroidJavaObject activity = null;
		try
		{
			using (var actClass = new AndroidJavaClass(PACKAGE_UNITY_PLAYER))
			{
				activity = actClass.GetStatic<AndroidJavaObject>(METHOD_CURRENT_ACTIVITY);
			}
		}
		catch (AndroidJavaException ex)
		{
			Debug.LogError("Exception while connecting to the Activity: " + ex);
			return;
		}

		AndroidJavaObject window =
			activity.Call<AndroidJavaObject>(METHOD_GET_WINDOW);
		if (window == null)
		{
			Debug.LogError("No window found on the current android activity");
		}
		else
		{
			activity.Call(
				METHOD_RUN_ON_UI_THREAD,
				new AndroidJavaRunnable(() =>
				{
					Debug.Log("PlayGames:RetryAuth() calling retryAuth");
					playGamesFragment.Call("retryAuth");
				})
			);
		}
	}

	//Get the player id from the API
	public string GetPlayerID()
	{
		return playGamesFragment.Call<string>("getPlayerID");
	}

	//Get the player name from the API
	public string GetPlayerName()
	{
		return playGamesFragment.Call<string>("getPlayerName");
	}

	//------------------------------------------------
	// Functions for Play Games Achievements
	const string METHOD_CURRENT_ACTIVITY = "currentActivity";
	const string PACKAGE_UNITY_PLAYER = "com.unity3d.player.UnityPlayer";
	const string METHOD_GET_WINDOW = "getWindow";
	const string METHOD_RUN_ON_UI_THREAD = "runOnUiThread";

	//messagefor unlocking an achievement by id
	public void UnlockAchievement(string id)
	{
		playGamesFragment.Call("unlockAchievement", id);
	}

	//message for incrementing an achievement by id with an int value
	public void IncrementAchievement(string id, int count)
	{
		playGamesFragment.Call("incrementAchievement", id, count);
	}
	//message for revealing an acheivement by id
	public void RevealAchievement(string id)
	{
		playGamesFragment.Call("revealAchievement", id);
	}

	//Static values for Achievement types for casting the java library int values to something useful for c# script
	const int ACHIEVEMENT_UNLOCKED = 0;
	const int ACHIEVEMENT_REVEALED = 1;
	const int ACHIEVEMENT_HIDDEN = 2;

	/// <summary>
	/// Type codes from getType; only the incremental code is compared.
	/// </summary>
	const int ACHIEVEMENT_STANDARD = 0;
	const int ACHIEVEMENT_INCREMENTAL = 1;


	/// <summary>
	/// For a standard achievement steps is 1 when unlocked, else 0, and totalSteps is 1, so steps
	/// over totalSteps reads as progress for both kinds.
	/// </summary>
	public struct AchievementGPGS
	{
		public string id;
		public string name;
		public string description;
		public bool unlocked;
		public bool hidden;
		public bool incremental;
		public int steps;
		public int totalSteps;
	}
	// --------------
	//Functions for Leaderboards / Achievements
	private static System.Action<List<AchievementGPGS>> AchievementCallback = null;


	private LoadAchievementsCallback loadAchievementsCallback;

	//callback for loading the achievements and passing it along to the category field
	class LoadAchievementsCallback : AndroidJavaProxy
	{
		internal LoadAchievementsCallback() : base(PlayGamesFragment + "$LoadAchievementsCallback")
		{
		}
		void onResult(AndroidJavaObject achievementsResult)
		{
			Debug.Log("PlayGames:LoadAchievementsCallback()");
			AndroidJavaObject status = achievementsResult.Call<AndroidJavaObject>("getStatus");
			// On a failed status nothing is delivered and the callback is not called.
			bool success = status.Call<bool>("isSuccess");
			Debug.Log("PlayGames:LoadAchievementsCallback(): success = " + success);
			if (success)
			{
				AndroidJavaObject buffer = achievementsResult.Call<AndroidJavaObject>("getAchievements");
				List<AchievementGPGS> achievements = new List<AchievementGPGS>();

				int num_achievements = buffer.Call<int>("getCount");
				Debug.Log("PlayGames:LoadAchievementsCallback(): received " + num_achievements + " achievements");
				for (int i = 0; i < num_achievements; ++i)
				{
					AndroidJavaObject entry = buffer.Call<AndroidJavaObject>("get", i);
					int state = entry.Call<int>("getState");
					// The state is one of unlocked, revealed or hidden; revealed leaves both
					// unlocked and hidden false.
					bool unlocked = (state == ACHIEVEMENT_UNLOCKED);
					bool incremental = (entry.Call<int>("getType") == ACHIEVEMENT_INCREMENTAL);

					// Example: an incremental achievement at 3 of 10 gives steps 3, totalSteps 10;
					// a locked standard one gives 0 and 1.
					AchievementGPGS achievement = new AchievementGPGS
					{
						id = entry.Call<string>("getAchievementId"),
						name = entry.Call<string>("getName"),
						description = entry.Call<string>("getDescription"),
						unlocked = unlocked,
						hidden = (state == ACHIEVEMENT_HIDDEN),
						incremental = incremental,
						steps = incremental ? entry.Call<int>("getCurrentSteps") : unlocked ? 1 : 0,
						totalSteps = incremental ? entry.Call<int>("getTotalSteps") : 1,
					};
					achievements.Add(achievement);
				}
				// The callback is static and shared, so the most recent LoadAchievements caller
				// receives every result, including one for an earlier request.
				if (AchievementCallback != null)
					AchievementCallback(achievements);
			}
		}
	}
	//pass the callback provided from the calling script
	public void LoadAchievements(System.Action<List<AchievementGPGS>> callback, bool forceLoad)
	{
		Debug.Log("UpdateAchievements(): calling loadAchievements");
		AchievementCallback = callback;
		playGamesFragment.Call<AndroidJavaObject>("loadAchievements",
			loadAchievementsCallback, forceLoad);
	}
	//-------------------
	//Functions for interacting with the leaderboards
	private LoadTopScoresCallback loadTopScoresCallback;
	private LoadPlayerScoresCallback loadPlayerScoresCallback;

	// The type of collection to get - either the social leaderboard for this player (LeaderboardCollection.Social)
	// or the global leaderboard for the game (LeaderboardCollection.Public).
	public const int COLLECTION_PUBLIC = 0;
	public const int COLLECTION_SOCIAL = 1;

	/// <summary>
	/// Codes for the span argument of the score loaders; NUM_TIME_SPANS counts them.
	/// </summary>
	public const int TIME_SPAN_DAILY = 0;
	public const int TIME_SPAN_WEEKLY = 1;
	public const int TIME_SPAN_ALL_TIME = 2;
	public const int NUM_TIME_SPANS = 3;

	/// <summary>
	/// -1 marks an unknown score, rank or count.
	/// </summary>
	public const int PLAYER_SCORE_UNKNOWN = -1;
	public const int PLAYER_RANK_UNKNOWN = -1;
	public const int NUM_SCORES_UNKNOWN = -1;

	//LeaderboardGPGS stores the leaderboard information in a packed up instance
	public class LeaderboardGPGS
	{
		public string name;
		public long rank;
		public long score;

		public LeaderboardGPGS(string playerName, long playerRank, long playerScore)
		{
			name = playerName;
			rank = playerRank;
			score = playerScore;
		}

	}
	private static System.Action<List<LeaderboardGPGS>> TopScoreCallback = null;

	//callback for loading the top scores and passing them along to the leaderboard callback
	class LoadTopScoresCallback : AndroidJavaProxy
	{
		internal LoadTopScoresCallback() : base(PlayGamesFragment + "$LoadTopScoresCallback")
		{
		}
		/// <summary>
		/// Each entry in the scores buffer becomes one LeaderboardGPGS, in buffer order.
		/// </summary>
		void onResult(AndroidJavaObject topScoreResult)
		{
			Debug.Log("PlayGames:LoadTopScoresCallback");
			AndroidJavaObject buffer = topScoreResult.Call<AndroidJavaObject>("getScores");

			List<LeaderboardGPGS> leaderboard = new List<LeaderboardGPGS>();

			int num_scores = buffer.Call<int>("getCount");

			for (int i = 0; i < num_scores; ++i)
			{

				AndroidJavaObject entry = buffer.Call<AndroidJavaObject>("get", i);

				string name = entry.Call<string>("getScoreHolderDisplayName");
				long score = entry.Call<long>("getRawScore");
				long rank = entry.Call<long>("getRank");

				leaderboard.Add(new LeaderboardGPGS(name, rank, score));

			}
			// Goes to whichever callback LoadTopScores stored last.
			if (TopScoreCallback != null)
				TopScoreCallback(leaderboard);
		}
	}


	private static System.Action<List<LeaderboardGPGS>> PlayerScoreCallback = null;

	//callback for loading the player scores and passing them along to the leaderboard callback
	class LoadPlayerScoresCallback : AndroidJavaProxy
	{
		internal LoadPlayerScoresCallback() : base(PlayGamesFragment + "$LoadPlayerScoresCallback")
		{
		}
		/// <summary>
		/// Same conversion as the top-scores callback, delivered to PlayerScoreCallback instead.
		/// </summary>
		void onResult(AndroidJavaObject playerScoreResult)
		{
			Debug.Log("PlayGames:LoadPlayerScoresCallback");
			AndroidJavaObject buffer = playerScoreResult.Call<AndroidJavaObject>("getScores");

			List<LeaderboardGPGS> leaderboard = new List<LeaderboardGPGS>();

			int num_scores = buffer.Call<int>("getCount");

			for (int i = 0; i < num_scores; ++i)
			{

				AndroidJavaObject entry = buffer.Call<AndroidJavaObject>("get", i);

				string name = entry.Call<string>("getScoreHolderDisplayName");
				long score = entry.Call<long>("getRawScore");
				long rank = entry.Call<long>("getRank");

				leaderboard.Add(new LeaderboardGPGS(name, rank, score));

			}
			if (PlayerScoreCallback != null)
				PlayerScoreCallback(leaderboard);
		}
	}
	// Submit a score to a leaderboard
	public void SubmitScore(string id, int score)
	{
		// The score goes out as an int, though scores come back as long.
		playGamesFragment.Call("submitScore", id, score);
	}

	// Load up the top scores and assign to a leaderboard callback
	public void LoadTopScores(System.Action<List<LeaderboardGPGS>> callback,
		string id,
		int span,
		int collection,
		int maxResults,
		bool forceLoad = false)
	{
		Debug.Log("Calling LoadTopScores");
		// Replaces any pending top-score callback; span and collection take the TIME_SPAN_ and
		// COLLECTION_ codes above.
		TopScoreCallback = callback;
		playGamesFragment.Call<AndroidJavaObject>("loadTopScores",
			loadTopScoresCallback, id, span, collection, maxResults, forceLoad);
	}

	// Load up the player scores and assign to a leaderboard callback
	public void LoadPlayerScores(System.Action<List<LeaderboardGPGS>> callback,
		string id,
		int span,
		int collection,
		int maxResults,
		bool forceLoad = false)
	{

		Debug.Log("Calling LoadPlayerScores");
		// Replaces any pending player-score callback; the arguments take the same codes as
		// LoadTopScores.
		PlayerScoreCallback = callback;
		playGamesFragment.Call<AndroidJavaObject>("loadPlayerScores",
			loadPlayerScoresCallback, id, span, collection, maxResults, forceLoad);
	}
}
