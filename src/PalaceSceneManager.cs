/*
 * Hides the loading shutter when the palace scene initializes after NetworkManager has loaded, and
 * also when the network Loaded event arrives later.
 */
using ExEvent;
using UnityEngine.SceneManagement;

/// <summary>
/// Основной класс для сцены дворца
/// </summary>
public class PalaceSceneManager : BaseSceneManager {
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
    void OnLoaded(NetworkManagerEvents.Loaded e) {
        ShutterInterstitial.HideShutter();
    }
}
