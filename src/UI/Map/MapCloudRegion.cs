/*
 * A map cloud that deactivates itself once its region unlocks. The trigger is either a mission
 * group reported as passed, or, when no group is set, an opened location. The group wins if both
 * are assigned. All subscriptions go into _disposables, which is cleared on unlock and on destroy.
 */
using JetBrains.Annotations;
using Network.Data.Map;
using UniRx;
using UnityEngine;

namespace UI.Map
{
    public class MapCloudRegion : MonoBehaviour
    {
        [SerializeField] private MissionGroupItem _unlockByQuestComplete;
        [SerializeField] private LocationItem _unlockByLocationOpen;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        [UsedImplicitly]
        private void Awake()
        {
            if (_unlockByQuestComplete != null)
            {
                Missions.ObserveGroup(_unlockByQuestComplete)
                    .Subscribe(q =>
                    {
                        // Null emissions are ignored.
                        if (q == null) {return;}
                        if (q.isDisposableAndPassed)
                        {
                            gameObject.SetActive(false);
                            // Clearing disposes every subscription, so no further emissions arrive
                            // after unlocking.
                            _disposables.Clear();
                        }
                    })
                    .AddTo(_disposables);
            }
            else if (_unlockByLocationOpen != null)
            {
                Missions.ObserveQuests()
                    .Subscribe(_ => CheckLocation())
                    .AddTo(_disposables);
                // Checks once right away rather than waiting for the next quest emission.
                CheckLocation();
            }
        }

        private void CheckLocation()
        {
            // An already hidden cloud skips the lookup.
            if (!gameObject.activeSelf)
            {
                return;
            }
            if (Missions.IsLocationOpened(_unlockByLocationOpen.ResourceId))
            {
                gameObject.SetActive(false);
                _disposables.Clear();
            }
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            _disposables.Clear();
        }
    }
}
