/*
 * Shows one of two sets of scene objects depending on whether the palace reports this unique room
 * as enabled. The choice is re-applied on every update from Palace.ObserveUniqueRoom until the
 * component is destroyed. Double-clicking a disabled room of the same resource shows a translated
 * lock message, at most once per three seconds of real time.
 */
using System.Collections.Generic;
using LastHero.Network.Data;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using ExEvent;
using static ExEvent.PalaceEvents;

public class UniqueRoomBehaviour : EventBehaviour
{
	[SerializeField]
	private List<GameObject> _disabledRoomObjects;

	[SerializeField]
	private List<GameObject> _enabledRoomObjects;

	private UniqueRoomItem _resource;
	private float _lastInfo;
	private bool _enabled;

	public void Setup(UniqueRoomItem resource)
	{
		_resource = resource;
		Palace.ObserveUniqueRoom(resource)
			.Subscribe(data => SetupData(data))
			.AddTo(this);
	}

	void SetupData(RoomData data)
	{
		_enabled = data.enabled;

		foreach (var go in _disabledRoomObjects)
			go.SetActive(!data.enabled);

		foreach (var go in _enabledRoomObjects)
			go.SetActive(data.enabled);
	}

	[ExEventHandler(typeof(OnRoomDoubleClicked))]
	void OnDoubleClick(OnRoomDoubleClicked e)
	{
		// Ignores clicks that arrive before Setup, clicks on other rooms, and clicks within 3 s of
		// the last message. Because _lastInfo starts at 0, this also holds clicks back during the
		// first 3 s after startup.
		if (_resource == null
			|| e.room.ResourceId != _resource.ResourceId
			|| Time.realtimeSinceStartup - _lastInfo < 3)
			return;

		if (_enabled)
			return;

		_lastInfo = Time.realtimeSinceStartup;
		var info = Pooler.Spawn(PoolType.UniqueRoomLockInfo, transform);
		var behaviour = info.GetComponent<UniqueRoomLockInfo>();
		behaviour.Setup(TranslationManager.GetTranslation(_resource.DisabledDescKey));
	}
}
