using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace LastHero.Network
{
    public class AccountManager : MonoBehaviour
    {
        private Action<SocialNetwork, string, string> _success;
        private Action<SocialNetwork, string> _fail;

        private bool _isAuthed;
        private bool _isFailed;

        private SocialNetwork _lastNetwork;
        private string _lastId;
        private string _lastToken;

        public void AuthenticateDefault(Action<SocialNetwork, string, string> success, Action<SocialNetwork, string> fail)
        {
            _success = success;
            _fail = fail;

#if !UNITY_EDITOR
            if (_isAuthed && !string.IsNullOrEmpty(_lastId))
                Success();
            else
                AuthAndroid();
#else
            if (_isAuthed && !string.IsNullOrEmpty(_lastId))
                Success();
            else
                AuthEditor();
#endif
        }

        private void AuthAndroid()
        {
            if (SettingsManager.LastLoginWasAnon)
            {
                AuthAndroidAnonymously();
                return;
            }

            if (!IsPlayServicesAvailable())
            {
                AuthAndroidAnonymously();
                return;
            }

            {
                PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().RequestIdToken().Build();
                PlayGamesPlatform.InitializeInstance(config);
                PlayGamesPlatform.DebugLogEnabled = true;
                PlayGamesPlatform.Activate();

                Social.localUser.Authenticate(success =>
                {
                    if (!success)
                    {
                        Debug.LogError("Failed auth in google play, fallback to anonymous");
                        AuthAndroidAnonymously();
                        return;
                    }

                    _lastNetwork = SocialNetwork.GP;

                    try
                    {
                        _lastId = ((PlayGamesLocalUser)Social.localUser).id;
                        _lastToken = ((PlayGamesLocalUser)Social.localUser).GetIdToken();
                    }
                    catch (Exception e)
                    {
                        _lastId = null;
                        Debug.LogError("Error while auth GP");
                        Debug.LogException(e);
                    }

                    if (string.IsNullOrEmpty(_lastToken) || string.IsNullOrEmpty(_lastId))
                    {
                        AuthAndroidAnonymously();
                    }
                    else
                    {
                        SettingsManager.GooglePlayId = _lastId;
                        Success();
                    }
                });
            }
        }

        private bool IsPlayServicesAvailable()
        {
            int availability = -1;
            try
            {
                AndroidJavaClass apiClass = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
                AndroidJavaObject api = apiClass.CallStatic<AndroidJavaObject>("getInstance");
                var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                availability = api.Call<int>("isGooglePlayServicesAvailable", activity);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (availability != 0)
            {
                var wasAuth = !string.IsNullOrEmpty(SettingsManager.GooglePlayId);
                Debug.LogException(new Exception("GooglePlayGames check failed with value == " + availability + ", wasauth == " + wasAuth));
            }

            return availability == 0;
        }

        private void AuthAndroidAnonymously()
        {
            _lastToken = "empty";
            if (!string.IsNullOrEmpty(SettingsManager.GooglePlayId))
            {
                _lastNetwork = SocialNetwork.GP;
                _lastId = SettingsManager.GooglePlayId;
            }
            else
            {
                _lastNetwork = SocialNetwork.GP_ANON;
                _lastId = SettingsManager.UniqueDeviceId;
            }

            SettingsManager.LastLoginWasAnon = true;
            Success();
        }

        private void AuthEditor()
        {
            _lastToken = "empty";
            _lastId = SystemInfo.deviceUniqueIdentifier;
            _lastNetwork = SocialNetwork.EDITOR;

            Success();
        }

        private void Success()
        {
            _isAuthed = true;

            if (_success == null)
                return;

            _success(_lastNetwork, _lastId, _lastToken);

            ExEvent.AccountManagerEvents.Authorized.Call();

            _success = null;
        }
    }
}
