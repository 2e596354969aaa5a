// Stand-in for Google Play Games sign-in: activating changes nothing, so Social.localUser stays not signed in and the game goes anonymous.
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled { get; set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        public static void Activate()
        {
        }
    }

    public class PlayGamesLocalUser
    {
        public string id
        {
            get { return string.Empty; }
        }

        public string GetIdToken()
        {
            return null;
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder RequestIdToken()
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}
