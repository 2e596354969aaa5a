/*
 * Shows a blocking message with one action button in response to network and account failure
 * events. Each handler activates the window, sets the translated text and replaces the button's
 * listeners, so only the latest failure's action runs. That action quits the application, restarts
 * the game or opens the store page. Awake centres the window and hides it until one of these
 * events arrives.
 */
using ExEvent;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows {
    public class MaintenanceWindow : EventBehaviour {
        static MaintenanceWindow Instance;

        [SerializeField] TextMeshProUGUI _text;
        [SerializeField] BasicButtonBehaviour _button;

        const string PLAY_MARKET_LINK = "market://details?id=com.example.game";
        const string APPLE_APP_ID = "APPLE_APP_ID_PLACEHOLDER";

        protected override void Awake()
        {
            base.Awake();

            Instance = this;
            GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            gameObject.SetActive(false);
        }

        void ShowUpdate()
        {
            gameObject.SetActive(true);
            _text.text = TranslationManager.GetTranslation("maintenance.updaterequired");
            // RemoveAllListeners drops the runtime listener added for an earlier message, so one
            // press never runs two actions.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() => {
                Application.OpenURL(PLAY_MARKET_LINK);
            });
        }

        void CriticalErrorWithRestart()
        {
            gameObject.SetActive(true);
            _text.text = TranslationManager.GetTranslation("maintenance.criticalerror");
            _button.onClick.RemoveAllListeners();
            // The restart method is bound to the GameManager instance that exists when this
            // message is shown.
            _button.onClick.AddListener(CrossSceneSingleton<GameManager>.Instance.InitiateRestart);
        }

        [ExEventHandler(typeof(NetworkManagerEvents.UpdateRequiredError))]
        void OnUpdateRequired(BaseEvent e)
        {
            ShowUpdate();
        }

        [ExEventHandler(typeof(NetworkManagerEvents.MaintenanceError))]
        void OnMaintenance(BaseEvent e)
        {
            gameObject.SetActive(true);
            _text.text = TranslationManager.GetTranslation("maintenance.servermaintenance");
            _button.onClick.RemoveAllListeners();
            // Server maintenance offers no retry; the button only quits the application.
            _button.onClick.AddListener(Application.Quit);
        }

        [ExEventHandler(typeof(NetworkManagerEvents.ConnectionError))]
        void OnDisconnected(BaseEvent e)
        {
            gameObject.SetActive(true);
            // A lost connection and a social auth error both end in the restart option.
            _text.text = TranslationManager.GetTranslation("maintenance.nonetworkconnection");
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(CrossSceneSingleton<GameManager>.Instance.InitiateRestart);
        }

        [ExEventHandler(typeof(NetworkManagerEvents.AuthError))]
        void OnSocialAuthError(BaseEvent e)
        {
            gameObject.SetActive(true);
            _text.text = TranslationManager.GetTranslation("maintenance.socialerror");
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(CrossSceneSingleton<GameManager>.Instance.InitiateRestart);
        }

        [ExEventHandler(typeof(NetworkManagerEvents.RequestError))]
        void OnCriticalError(NetworkManagerEvents.RequestError e)
        {
            // Only HTTP codes of 500 and above show the error; lower request error codes are
            // ignored here.
            if (e.HttpCode >= 500)
                CriticalErrorWithRestart();
        }

        [ExEventHandler(typeof(NetworkManagerEvents.TokenError))]
        void OnTokenError(BaseEvent e)
        {
            // A token failure always leads to the restart message, whatever its cause.
            CriticalErrorWithRestart();
        }

        [ExEventHandler(typeof(AccountManagerEvents.GameCenterAuthError))]
        void OnGamecenterFailed(BaseEvent e)
        {
            //User not authenticated to gamecenter
            gameObject.SetActive(true);
            _text.text = TranslationManager.GetTranslation("maintenance.gamecenterauth");
            _button.onClick.RemoveAllListeners();
            // As with maintenance, this case only offers quitting.
            _button.onClick.AddListener(Application.Quit);
        }

    }
}
