/*
 * Shows the enemy model of a mission group's current variant and scales it in or out with mission
 * state. Awake clears existing children, reads the group from the parent MapMission, subscribes to
 * mission data until destroyed, and starts hidden at scale zero. Each data update swaps the enemy
 * prefab when the variant's enemy changes and sets its draw order. Once a second the model shows
 * only when the mission is neither running nor cooling down; passed one-time missions are hidden
 * and then left alone.
 */
using System;
using UniRx;
using UnityEngine;
using DG.Tweening;

public class MapMissionEnemyVisualisation : MonoBehaviour
{
    private GameObject _enemyInstance;
    private EnemyItem _lastEnemy;
    private MapMission _parentQuest;

    private float _timer;

    private MissionGroupItem _groupResource;
    private Network.Data.Map.MissionData _missionData;

    private bool _isShown;

    private void Awake()
    {
        // Clears whatever sits under this object in the scene before any enemy is spawned.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }


        _parentQuest = GetComponentInParent<MapMission>();
        _groupResource = _parentQuest.GetGroupResource();

        Missions
            .ObserveGroup(_groupResource)
            .TakeUntilDestroy(this)
            .Subscribe(Setup);

        transform.localScale = Vector3.zero;
        _isShown = false;
    }

    private void Update()
    {
        if (_missionData == null || _missionData.isDisposableAndPassed)
            return;

        _timer -= Time.unscaledDeltaTime;

        if (_timer > 0f)
            return;

        _timer = 1f;

        if (_missionData.IsInProgress)
        {
            HideAnimation();
        }
        else
        {
            if (!_missionData.IsInCooldown)
                ShowAnimation();
            else
                HideAnimation();
        }
    }

    private void Setup(Network.Data.Map.MissionData data)
    {
        if (data == null)
            return;

        StopAllCoroutines();

        _missionData = data;
        var variant = _groupResource.GetVariant(data.variantId);

        // A null enemy always enters here so any old instance is removed; the same enemy keeps its
        // instance.
        if (variant.Enemy == null || _lastEnemy != variant.Enemy)
        {
            if (_enemyInstance != null)
                Destroy(_enemyInstance);

            _lastEnemy = variant.Enemy;

            if (_lastEnemy != null && _lastEnemy.Prefab != null)
            {
                _enemyInstance = Instantiate(_lastEnemy.Prefab, transform);
                _enemyInstance.transform.localPosition = Vector3.zero;
                _enemyInstance.transform.localScale = Vector3.one;

                SetVisualiationDrawOrder();

                // GetComponentInParent also checks this object; with no SortingGroup found, the
                // next line throws.
                var sg = GetComponentInParent<UnityEngine.Rendering.SortingGroup>();

                sg.enabled = false;
                sg.enabled = true;
            }
        }

        if (_missionData.IsInCooldown || _missionData.isDisposableAndPassed)
        {
            HideAnimation();
        }
    }

    /// <summary>
    /// Sorts by this object's height within its map location; does nothing without a sorting group
    /// here or a location above.
    /// </summary>
    private void SetVisualiationDrawOrder()
    {
        var sortingGroup = GetComponent<UnityEngine.Rendering.SortingGroup>();
        if (sortingGroup == null)
            return;

        var mapLocation = GetComponentInParent<MapLocationController>();
        if (mapLocation == null)
            return;

        mapLocation.SetOrderBasedOnYAxis(sortingGroup.transform, sortingGroup);
    }

    private void ShowAnimation()
    {
        // _isShown stops the tween from restarting on every one-second tick.
        if (_isShown)
            return;

        // DOComplete(true) finishes any running scale tween first, so a show and a hide never
        // overlap.
        transform.DOComplete(true);

        transform
            .DOScale(1f, 0.5f)
            .SetEase(Ease.OutBack);

        _isShown = true;
    }

    private void HideAnimation()
    {
        if (!_isShown)
            return;

        transform.DOComplete(true);

        transform
           .DOScale(0f, 0.5f)
           .SetEase(Ease.InBack);

        _isShown = false;
    }
}
