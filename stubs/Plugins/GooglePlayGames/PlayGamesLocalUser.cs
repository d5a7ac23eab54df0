// Stand-in for the Google Play Games plugin's PlayGamesUserProfile and PlayGamesLocalUser: the one local player, with no friends.
using System;
using Plugins;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesUserProfile : IUserProfile
    {
        protected string mId = "";
        protected string mUserName = "";

        public string id { get { return mId; } }
        public string userName { get { return mUserName; } }
        // No avatar picture here.
        public string AvatarURL { get { return ""; } }
    }

    public class PlayGamesLocalUser : PlayGamesUserProfile, ILocalUser
    {
        bool mAuthenticated;

        public bool authenticated { get { return mAuthenticated; } }
        public IUserProfile[] friends { get { return new IUserProfile[0]; } }

        // Signs in the player named by the environment (GAME_PLAYER_ID, GAME_PLAYER_NAME).
        public void Authenticate(Action<bool> callback)
        {
            bool fail = PlayGamesPlatform.TakeFailNextSignIn();
            StandInRunner.Later(0, () =>
            {
                if (!fail)
                {
                    mId = StandInRunner.PlayerId;
                    mUserName = StandInRunner.PlayerName;
                    mAuthenticated = true;
                }
                callback(!fail);
            });
        }

        public void LoadFriends(Action<bool> callback)
        {
            StandInRunner.Later(0, () => callback(mAuthenticated));
        }

        internal void SignOut()
        {
            mAuthenticated = false;
            mId = "";
            mUserName = "";
        }
    }
}
