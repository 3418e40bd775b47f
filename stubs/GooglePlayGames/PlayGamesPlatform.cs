// Stand-in for the Google Play Games plugin's PlayGamesPlatform, answering from the same state as the fragment (PlayGamesHost).
using System;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        PlayGamesPlatform()
        {
        }

        /// <summary>The signed-in player's name, empty while signed out.</summary>
        public string GetUserDisplayName()
        {
            return PlayGamesHost.signedIn ? PlayGamesHost.playerName : "";
        }

        /// <summary>Profiles of the known players among the ids (none while signed out), given to
        /// the callback at once.</summary>
        public void LoadUsers(string[] userIds, Action<IUserProfile[]> callback)
        {
            IUserProfile[] profiles = !PlayGamesHost.signedIn ? new IUserProfile[0] : userIds
                .Where(id => id != null && PlayGamesHost.NameOf(id) != null)
                .Select(id => (IUserProfile)new UserProfile(id, PlayGamesHost.NameOf(id)))
                .ToArray();
            callback(profiles);
        }

        class UserProfile : IUserProfile
        {
            public UserProfile(string id, string userName)
            {
                this.id = id;
                this.userName = userName;
            }

            public string id { get; }
            public string userName { get; }
        }
    }
}
