using ExEvent;
using UnityEngine.SceneManagement;

/// <summary>
/// Основной класс для сцены бивачного лагеря
/// </summary>
public class WarcampSceneManager : BaseSceneManager {
    #region Lifecycle

    protected override void Awake() {
        base.Awake();
    }

    public override void Initialize() {
        base.Initialize();

        if (LastHero.Network.NetworkManager.IsLoaded) {
            ShutterInterstitial.HideShutter();
        }
    }

    #endregion Lifecycle

    [ExEventHandler(typeof(NetworkManagerEvents.Loaded))]
    void OnLoaded(BaseEvent e) {
        ShutterInterstitial.HideShutter();
    }
}
