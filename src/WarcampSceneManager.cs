/*
 * Runs the war camp scene. Initialize registers PlaceHeroes as a listener on Heroes.ReadyHeroes
 * and hides the shutter if the network has already loaded; the network Loaded event also hides it.
 * PlaceHeroes spawns one hero prefab under this object for each ready hero, and _heroesInCamp
 * remembers which hero ids are already placed so repeat signals do not duplicate them.
 */
using System.Collections.Generic;
using ExEvent;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Основной класс для сцены бивачного лагеря
/// </summary>
public class WarcampSceneManager : BaseSceneManager {
    [SerializeField] private HeroBehaviour _heroPrefab;
    private readonly HashSet<string> _heroesInCamp = new HashSet<string>();

    #region Lifecycle

    protected override void Awake() {
        base.Awake();
    }

    public override void Initialize() {
        base.Initialize();
        Heroes.ReadyHeroes.AddListener(this, _ => PlaceHeroes());

        if (LastHero.Network.NetworkManager.IsLoaded) {
            ShutterInterstitial.HideShutter();
        }
    }

    #endregion Lifecycle

    void PlaceHeroes() {
        // HashSet.Add returns false for an id already in camp, and each new hero's x position
        // equals the camp count after adding it: the first hero at 1, the second at 2.
        foreach (var hero in Heroes.GetHeroEnumerator())
            if (hero.IsReadyToMission() && _heroesInCamp.Add(hero.heroId))
                Instantiate(_heroPrefab, new Vector3(_heroesInCamp.Count, 0f), Quaternion.identity, transform).SetHero(UniformItemDatabase.GetHero(hero.resourceId));
    }

    [ExEventHandler(typeof(NetworkManagerEvents.Loaded))]
    void OnLoaded(BaseEvent e) {
        ShutterInterstitial.HideShutter();
    }
}
