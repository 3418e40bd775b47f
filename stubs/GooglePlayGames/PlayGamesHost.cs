// Host side of the Play Games stand-in: the local player, sign-in, achievements and leaderboard scores, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GooglePlayGames
{
    public static class PlayGamesHost
    {
        /// <summary>An achievement as the service holds it. Standard ones have totalSteps 0.</summary>
        public class Achievement
        {
            public string id, name, description;
            public int totalSteps, steps;
            public bool hidden, unlocked;

            public bool incremental { get { return totalSteps > 0; } }
        }

        /// <summary>A leaderboard entry with its 1-based rank.</summary>
        public class Score
        {
            public string playerId, playerName;
            public long score, rank;
        }

        class Entry
        {
            public string playerId;
            public long score;
            public DateTime when;
        }

        class Player
        {
            public string name;
            public bool friend;
        }

        public const string DefaultPlayerId = "local-player";
        public const string DefaultPlayerName = "Player";

        /// <summary>The local player that signs in.</summary>
        public static string playerId = DefaultPlayerId;
        public static string playerName = DefaultPlayerName;
        /// <summary>When set, authentication answers a failure and leaves the player signed out.</summary>
        public static bool signInFails;
        public static bool signedIn { get; internal set; }

        static readonly List<Achievement> achievements = new List<Achievement>();
        static readonly Dictionary<string, List<Entry>> boards = new Dictionary<string, List<Entry>>();
        static readonly Dictionary<string, Player> players = new Dictionary<string, Player>();

        static PlayGamesHost()
        {
            Host.onReset += Clear;
        }

        static void Clear()
        {
            playerId = DefaultPlayerId;
            playerName = DefaultPlayerName;
            signInFails = false;
            signedIn = false;
            achievements.Clear();
            boards.Clear();
            players.Clear();
        }

        /// <summary>Defines an achievement, incremental when totalSteps is above 0; it starts
        /// locked, hidden or revealed.</summary>
        public static Achievement DefineAchievement(string id, string name, string description, int totalSteps = 0, bool hidden = false)
        {
            achievements.RemoveAll(a => a.id == id);
            var a = new Achievement { id = id, name = name, description = description, totalSteps = Math.Max(0, totalSteps), hidden = hidden };
            achievements.Add(a);
            return a;
        }

        /// <summary>The achievement's live state, or null for an undefined id.</summary>
        public static Achievement GetAchievement(string id)
        {
            return achievements.FirstOrDefault(a => a.id == id);
        }

        /// <summary>Another player; friends are in the social collection.</summary>
        public static void AddPlayer(string id, string name, bool friend = false)
        {
            players[id] = new Player { name = name, friend = friend };
        }

        /// <summary>A score of any player (unknown ids are added under their id as name),
        /// submitted daysAgo days ago.</summary>
        public static void AddScore(string leaderboardId, string playerId, long score, double daysAgo = 0)
        {
            if (playerId != PlayGamesHost.playerId && !players.ContainsKey(playerId))
                AddPlayer(playerId, playerId);
            Board(leaderboardId).Add(new Entry { playerId = playerId, score = score, when = DateTime.UtcNow.AddDays(-daysAgo) });
        }

        /// <summary>The leaderboard ranked: the best score per player within the span (0 daily,
        /// 1 weekly, else all time) and collection (1 the player and friends, else everyone),
        /// highest first, earlier first on a tie.</summary>
        public static List<Score> Ranking(string leaderboardId, int span, int collection)
        {
            List<Entry> entries;
            if (!boards.TryGetValue(leaderboardId, out entries))
                return new List<Score>();
            DateTime since = span == 0 ? DateTime.UtcNow.AddDays(-1) : span == 1 ? DateTime.UtcNow.AddDays(-7) : DateTime.MinValue;
            List<Score> ranked = entries
                .Where(e => e.when >= since && (collection != 1 || e.playerId == playerId || (players.ContainsKey(e.playerId) && players[e.playerId].friend)))
                .GroupBy(e => e.playerId)
                .Select(g => g.OrderByDescending(e => e.score).First())
                .OrderByDescending(e => e.score).ThenBy(e => e.when)
                .Select(e => new Score { playerId = e.playerId, playerName = NameOf(e.playerId), score = e.score })
                .ToList();
            for (int i = 0; i < ranked.Count; i++)
                ranked[i].rank = i + 1;
            return ranked;
        }

        internal static string NameOf(string id)
        {
            Player p;
            return id == playerId ? playerName : players.TryGetValue(id, out p) ? p.name : null;
        }

        internal static IEnumerable<Achievement> Achievements { get { return achievements; } }

        internal static void Submit(string leaderboardId, long score)
        {
            Board(leaderboardId).Add(new Entry { playerId = playerId, score = score, when = DateTime.UtcNow });
        }

        static List<Entry> Board(string id)
        {
            List<Entry> entries;
            if (!boards.TryGetValue(id, out entries))
                boards[id] = entries = new List<Entry>();
            return entries;
        }
    }
}
