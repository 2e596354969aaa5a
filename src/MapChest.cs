/*
 * Pops a chest onto the map and removes it once an update shows its mission group is no longer in
 * progress. On enable, it sorts itself by the location's Y-based order, with the skeleton one
 * above the ray sprites. It then subscribes to the group until the chest is disabled, and shrinks
 * and destroys itself on the first update that is not in progress.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using LastHero.Network;
using Managers;
using Spine.Unity;
using UniRx;
using UnityEngine;



public class MapChest : MonoBehaviour
{
	SkeletonAnimation _skeleton;
	MapMission _mapQuest;
	MapLocationController _mapLocation;
	IDisposable observer;

	void Awake()
	{
		_skeleton = GetComponentInChildren<SkeletonAnimation>();
		_mapQuest = GetComponentInParent<MapMission>();
		_mapLocation = GetComponentInParent<MapLocationController>();
	}

	void OnEnable()
	{
		// Without a parent MapMission the chest stays idle, with no sorting, tween or
		// subscription.
		if (!_mapQuest)
		{
			return;
		}

		int order = _mapLocation.GetOrderBasedOnYAxis(_skeleton.transform);
		_skeleton.GetComponent<Renderer>().sortingOrder = order + 1;

		var rayGroup = GetComponentsInChildren<RotatorAndScaler>();
		foreach (var o in rayGroup)
		{
			o.GetComponent<SpriteRenderer>().sortingOrder = order;
		}

		transform.localScale = Vector3.zero;
		transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);

		observer = Missions.ObserveGroup(_mapQuest.GetGroupResource()).TakeUntilDisable(this).Subscribe(
			data =>
			{
				if (data.IsInProgress)
				{
					return;
				}

				// Disposed before shrinking so later updates cannot start a second destroy tween.
				if (observer != null)
				{
					observer.Dispose();
					observer = null;
				}

			    transform.DOScale(0, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
			    {
			        Destroy(gameObject);
			    });
			});
	}
}
