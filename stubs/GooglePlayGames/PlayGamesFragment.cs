// Stand-in for the Java Play Games fragment that PlayGames.cs reaches over the Android bridge, with the Java result objects it answers with.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GooglePlayGames
{
    /// <summary>Answers synchronously through the callback proxies it is given, from the state in
    /// PlayGamesHost. Requests made while signed out are ignored or answer a failed status.</summary>
    [JavaClass("com.google.vr.sdk.samples.playgames.PlayGamesFragment")]
    internal class PlayGamesFragment
    {
        public const int StatusSignInRequired = 4;
        public const int StateUnlocked = 0, StateRevealed = 1, StateHidden = 2;
        public const int TypeStandard = 0, TypeIncremental = 1;

        static PlayGamesFragment instance;

        AndroidJavaProxy authCallback;

        static PlayGamesFragment()
        {
            Host.onReset += () => instance = null;
        }

        public static PlayGamesFragment getInstance(JavaActivity activity)
        {
            return instance ?? (instance = new PlayGamesFragment());
        }

        /// <summary>Signs the player in and answers onAuthenticateResult(0), or a failure code
        /// when PlayGamesHost.signInFails.</summary>
        public void authenticate(AndroidJavaProxy callback)
        {
            authCallback = callback;
            retryAuth();
        }

        /// <summary>Authenticates again, answering the last authenticate's callback.</summary>
        public void retryAuth()
        {
            PlayGamesHost.signedIn = !PlayGamesHost.signInFails;
            authCallback?.Invoke("onAuthenticateResult", PlayGamesHost.signedIn ? 0 : StatusSignInRequired);
        }

        public string getPlayerID()
        {
            return PlayGamesHost.signedIn ? PlayGamesHost.playerId : null;
        }

        public string getPlayerName()
        {
            return PlayGamesHost.signedIn ? PlayGamesHost.playerName : null;
        }

        public void submitScore(string leaderboardId, int score)
        {
            if (PlayGamesHost.signedIn)
                PlayGamesHost.Submit(leaderboardId, score);
        }

        /// <summary>The first maxResults of the ranking, rank 1 first.</summary>
        public ScoresResult loadTopScores(AndroidJavaProxy callback, string leaderboardId, int span, int collection, int maxResults, bool forceLoad)
        {
            List<PlayGamesHost.Score> ranked = Ranked(leaderboardId, span, collection);
            return Answer(callback, new ScoresResult(ranked.Take(maxResults)));
        }

        /// <summary>Up to maxResults entries of the ranking centred on the player's (only the
        /// player's for 1); none when the player has no score there.</summary>
        public ScoresResult loadPlayerScores(AndroidJavaProxy callback, string leaderboardId, int span, int collection, int maxResults, bool forceLoad)
        {
            List<PlayGamesHost.Score> ranked = Ranked(leaderboardId, span, collection);
            int at = ranked.FindIndex(s => s.playerId == PlayGamesHost.playerId);
            IEnumerable<PlayGamesHost.Score> around = new PlayGamesHost.Score[0];
            if (at >= 0 && maxResults > 0)
                around = ranked.Skip(System.Math.Max(0, System.Math.Min(at - (maxResults - 1) / 2, ranked.Count - maxResults))).Take(maxResults);
            return Answer(callback, new ScoresResult(around));
        }

        public void unlockAchievement(string id)
        {
            PlayGamesHost.Achievement a = Find(id);
            if (a == null)
                return;
            a.unlocked = true;
            a.hidden = false;
            a.steps = a.totalSteps;
        }

        /// <summary>Adds steps to an incremental achievement; reaching the total unlocks it.</summary>
        public void incrementAchievement(string id, int count)
        {
            PlayGamesHost.Achievement a = Find(id);
            if (a == null || !a.incremental || a.unlocked || count <= 0)
                return;
            a.steps = System.Math.Min(a.totalSteps, a.steps + count);
            if (a.steps == a.totalSteps)
                unlockAchievement(id);
        }

        public void revealAchievement(string id)
        {
            PlayGamesHost.Achievement a = Find(id);
            if (a != null)
                a.hidden = false;
        }

        /// <summary>Every defined achievement, in the order defined.</summary>
        public AchievementsResult loadAchievements(AndroidJavaProxy callback, bool forceLoad)
        {
            var result = new AchievementsResult
            {
                status = new Status(PlayGamesHost.signedIn),
                achievements = new Buffer<Achievement>(PlayGamesHost.signedIn
                    ? PlayGamesHost.Achievements.Select(a => new Achievement(a)) : new Achievement[0]),
            };
            callback.Invoke("onResult", result);
            return result;
        }

        static List<PlayGamesHost.Score> Ranked(string leaderboardId, int span, int collection)
        {
            return PlayGamesHost.signedIn ? PlayGamesHost.Ranking(leaderboardId, span, collection) : new List<PlayGamesHost.Score>();
        }

        static ScoresResult Answer(AndroidJavaProxy callback, ScoresResult result)
        {
            callback.Invoke("onResult", result);
            return result;
        }

        static PlayGamesHost.Achievement Find(string id)
        {
            return PlayGamesHost.signedIn ? PlayGamesHost.GetAchievement(id) : null;
        }

        // The Java result objects: copies of the state when they were made.

        public class Status
        {
            /// <summary>
            /// Only success is kept here. The Status in Google Play services also carries a status
            /// code and a message, read through getStatusCode and getStatusMessage, and this one
            /// has neither.
            /// </summary>
            readonly bool success;

            public Status(bool success)
            {
                this.success = success;
            }

            public bool isSuccess()
            {
                return success;
            }
        }

        public class Buffer<T>
        {
            /// <summary>
            /// This is a plain list with nothing to free. A Google Play services data buffer holds
            /// its data until release is called on it, and this one has no release.
            /// </summary>
            readonly List<T> items;

            public Buffer(IEnumerable<T> items)
            {
                this.items = items.ToList();
            }

            public int getCount()
            {
                return items.Count;
            }

            public T get(int i)
            {
                return items[i];
            }
        }

        public class AchievementsResult
        {
            public Status status;
            public Buffer<Achievement> achievements;

            public Status getStatus() { return status; }
            public Buffer<Achievement> getAchievements() { return achievements; }
        }

        public class ScoresResult
        {
            readonly Status status = new Status(PlayGamesHost.signedIn);
            readonly Buffer<Score> scores;

            public ScoresResult(IEnumerable<PlayGamesHost.Score> scores)
            {
                this.scores = new Buffer<Score>(scores.Select(s => new Score(s)));
            }

            public Status getStatus() { return status; }
            public Buffer<Score> getScores() { return scores; }
        }

        public class Achievement
        {
            readonly PlayGamesHost.Achievement a;

            public Achievement(PlayGamesHost.Achievement a)
            {
                this.a = new PlayGamesHost.Achievement
                {
                    id = a.id, name = a.name, description = a.description,
                    totalSteps = a.totalSteps, steps = a.steps, hidden = a.hidden, unlocked = a.unlocked,
                };
            }

            public string getAchievementId() { return a.id; }
            public string getName() { return a.name; }
            public string getDescription() { return a.description; }
            public int getState() { return a.unlocked ? StateUnlocked : a.hidden ? StateHidden : StateRevealed; }
            public int getType() { return a.incremental ? TypeIncremental : TypeStandard; }
            public int getCurrentSteps() { return a.steps; }
            public int getTotalSteps() { return a.totalSteps; }
        }

        public class Score
        {
            readonly PlayGamesHost.Score s;

            public Score(PlayGamesHost.Score s)
            {
                this.s = s;
            }

            public string getScoreHolderDisplayName() { return s.playerName; }
            public long getRawScore() { return s.score; }
            public long getRank() { return s.rank; }
        }
    }
}
