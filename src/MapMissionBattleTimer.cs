/*
 * Countdown badge for a running mission under a MapMission. On enable it scales in, subscribes to
 * its group's mission data until disabled, and sets up the video button. Each second it refreshes
 * the time left, the crystal speedup price, whether the wallet can pay, and the video button. Once
 * the mission is not running or already complete, it drops the subscription, scales out and
 * destroys itself. Button clicks send speedup requests with empty callbacks.
 */
using System;
using DG.Tweening;
using Spine.Unity;
using UniRx;
using UnityEngine;

public class MapMissionBattleTimer : MonoBehaviour
{
    [SerializeField]
    private WorldButtonBehaviour _crystalButton;

    [SerializeField]
    private WorldButtonBehaviour _videoButton;

    private SkeletonAnimation _skeleton;
    private TMPro.TextMeshPro _text;

    private MapLocationController _mapLocation;
    private MapMission _mapMission;
    private Network.Data.Map.MissionData _data;

    private float _timer;
    private IDisposable observer;

    private void Awake()
    {
        _mapMission = GetComponentInParent<MapMission>();
        _mapLocation = GetComponentInParent<MapLocationController>();

        _skeleton = GetComponentInChildren<SkeletonAnimation>();
        _text = GetComponentInChildren<TMPro.TextMeshPro>();

        // The listener reads _data when clicked, so it uses the latest observed mission.
        _crystalButton.onClick.AddListener(() =>
        {
            LastHero.Network.NetworkManager.Api.SpeedupMission(_data.groupId, data =>
            {

            }, (code, msg) =>
            {

            });
        });

        _videoButton.onClick.AddListener(() =>
        {
            if (Managers.ADSManager.CanSpeedupMission())
            {
                Managers.ADSManager.SpeedupMission(_mapMission.GetGroupResource(),
                    () =>
                    {

                    });
            }
        });
    }

    private void OnEnable()
    {
        // Looked up again because OnDisable clears it; without a parent mission nothing is set up.
        _mapMission = GetComponentInParent<MapMission>();
        if (!_mapMission)
            return;

        transform.localScale = Vector3.zero;
        transform.DOScale(1f, 0.5f)
            .SetEase(Ease.OutBack);

        // TakeUntilDisable ends the stream on disable; observer is kept so CheckNecessity can end
        // it sooner.
        observer = Missions
            .ObserveGroup(_mapMission.GetGroupResource())
            .TakeUntilDisable(this)
            .Subscribe(data =>
            {
                _data = data;
                CheckNecessity();
            });

        // Forced so the button state is applied even if it already looks right.
        RefreshVideoButton(true);
    }

    void RefreshVideoButton(bool force)
    {
        // Shown only with more than 120 seconds left and an ad speedup available; e.g. 100 seconds
        // left hides it.
        bool secondsBigEnough = _data.SecondsTillComplete() > 120;
        bool shownNow = secondsBigEnough && Managers.ADSManager.CanSpeedupMission();

        // Unforced calls act only when the visibility has to flip.
        if (!force && shownNow == _videoButton.gameObject.activeSelf)
            return;

        _videoButton.gameObject.SetActive(shownNow);
        if (shownNow)
        {
            _videoButton.SetText("-" + TimeUtils.SecondsToMinutesShort(Managers.ADSManager.Data.missionReward));
        }
    }

    private void OnDisable()
    {
        _mapMission = null;
        _data = null;
    }

    private void CheckNecessity()
    {
        // A null observer means hiding has already started, so the shrink and destroy run only
        // once.
        if (_data == null || observer == null)
            return;

        // The badge stays while the mission is running and not yet complete.
        if (_data.IsInProgress && !_data.IsCompleted)
            return;

        observer.Dispose();
        observer = null;

        transform.DOScale(0f, 0.5f)
            .SetEase(Ease.InBack)
            .OnComplete(() =>
            {
                Destroy(gameObject);
            });
    }

    private void Update()
    {
        if (_data == null)
            return;

        _timer -= Time.unscaledDeltaTime;

        if (_timer > 0f)
            return;

        _timer = 1f;

        RefreshVideoButton(false);

        var seconds = _data.SecondsTillComplete();

        // Price comes from the palace speedup formula for the seconds left; the button works only
        // if the wallet holds enough.
        var value = UniformItemDatabase.GetPalace().SpeedupTimeFormula.CalcForCurrencyOutput(seconds);
        _crystalButton.SetPrice(value);
        _crystalButton.interactable = Wallet.Enough(value);

        _text.text = TimeUtils.SecondsToString(seconds);
        CheckNecessity();
    }
}
