/*
 * Hides the loading shutter when the map scene initializes with Missions already loaded, and again
 * when the network Loaded event arrives.
 */
using ExEvent;
using UnityEngine.SceneManagement;

/// <summary>
/// Основной класс для сцены карты
/// </summary>
public class MapSceneManager : BaseSceneManager {
    
    public override void Initialize() {
        base.Initialize();

        if (Missions.IsLoaded) {
            ShutterInterstitial.HideShutter();
        }
    }

    [ExEventHandler(typeof(NetworkManagerEvents.Loaded))]
    void NetworkLoaded(BaseEvent e) {
        ShutterInterstitial.HideShutter();
    }
}
