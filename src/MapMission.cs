/*
 * Map marker for one mission group that reacts to mission data and taps. It subscribes to updates
 * for its group resource and keeps the latest data. Once a second it shows a battle prefab while
 * the mission runs, or the chest once complete. A tap opens the mission window when the mission is
 * not running, or collects a completed mission through the network API and then shows the chest
 * reward.
 */
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(BoxCollider2D))]
public class MapMission : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private MissionGroupItem _groupResource;

    private MapController _mapController;
    private Network.Data.Map.MissionData _missionData;

    private GameObject _progressInstance;
    private GameObject _chestInstance;

    private float _timer;
    private bool _collecting;

    private void Awake()
    {
        _mapController = GetComponentInParent<MapController>();

        // AddTo ends the subscription when this object is destroyed.
        Missions
            .ObserveGroup(_groupResource)
            .Subscribe(Setup)
            .AddTo(this);
    }

    private void Setup(Network.Data.Map.MissionData data)
    {
        if (data == null)
            return;

        if (data.isDisposableAndPassed)
        {
            // On the first data received, a passed one-time mission removes the marker; later, it
            // only disables colliders so taps stop.
            if (_missionData == null)
            {
                Destroy(gameObject);
                return;
            }

            foreach (var collider in GetComponentsInChildren<Collider2D>())
                collider.enabled = false;
        }

        _missionData = data;
    }

    private void Update()
    {
        if (_missionData == null)
            return;

        // Unscaled time keeps the once-a-second check running when timeScale is 0.
        _timer -= Time.unscaledDeltaTime;

        if (_timer > 0f)
            return;

        _timer = 1f;

        if (_missionData.IsInProgress)
        {
            if (_missionData.IsCompleted)
                ShowChest();
            else
                ShowBattle();
        }
    }

    private void ShowBattle()
    {
        // Created at most once per marker; nothing here removes it again.
        if (_progressInstance != null)
            return;

        _progressInstance = Instantiate(_mapController.QuestInProgressPrefab, transform);
        _progressInstance.transform.position = transform.position;
    }

    private void ShowChest()
    {
        if (_chestInstance != null)
            return;

        var chest = UniformItemDatabase.GetChest(_missionData.chestId);

        _chestInstance = Instantiate(chest.Prefab, transform);
        _chestInstance.transform.position = transform.position;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_missionData == null)
            return;

        if (_missionData.IsInCooldown)
            return;

        // The window check and the collect check are independent, so one tap can do both.
        if (!_missionData.IsInProgress)
            MissionWindow.Instance.Show(_groupResource, _missionData);

        if (_missionData.IsCompleted)
        {
            // _collecting blocks repeat taps until the request answers, whether it succeeds or
            // fails.
            if (_collecting)
                return;

            // The chest is looked up before the request so the callback can use it.
            var chestdata = UniformItemDatabase.GetChest(_missionData.chestId);
            _collecting = true;

            LastHero.Network.NetworkManager.Api.CollectMission(_missionData.groupId, reward =>
            {
                _collecting = false;
                ChestOpenWindow.Show(chestdata, reward.chestReward, _missionData);

                // Boss and stone groups refresh the mission list; groups that unlock a room also
                // refresh the palace constructor.
                if (_groupResource.IsBoss || _groupResource.IsStone)
                {
                    LastHero.Network.NetworkManager.Api.RefreshMissions(null);
                }

                if (_groupResource.UnlockRoom != null)
                {
                    LastHero.Network.NetworkManager.Api.GetPalaceConstructor(null);
                }
            }, (code, error) =>
            {
                _collecting = false;
                // Any error code is shown as the storage-limit message, after
                // Wallet.FakeTriggerItemCount is called.
                Wallet.FakeTriggerItemCount();
                UI.Windows.MessageWindow.Show(TranslationManager.GetTranslation("message.storagelimit"));
            });
        }
    }

    public MissionGroupItem GetGroupResource()
    {
        return _groupResource;
    }
}
