/*
 * Keeps the worker characters for a room: idle ones in _workersInDaRoom and busy ones in
 * _workersWorking. Palace updates top the total up towards the palace worker count. WorkerRequired
 * moves a worker onto a workbench, and WorkerReleased returns it to idle or makes it disappear if
 * four are already idle. The count is only ever raised, never lowered.
 */
using System.Collections.Generic;
using Characters;
using ExEvent;
using static ExEvent.PalaceEvents;
using static ExEvent.WorkbenchEvents;
using LastHero.Network;
using UnityEngine;

public class WorkersRoomBehaviour : RoomBehaviour
{
	/// <summary>
	/// Caps idle workers only; working ones are not limited here.
	/// </summary>
	private const int _workersLimit = 4;
	List<VisitorBehaviour> _workersInDaRoom = new List<VisitorBehaviour>();
	List<VisitorBehaviour> _workersWorking = new List<VisitorBehaviour>();

	void Start()
	{
		if (NetworkManager.IsLoaded)
			AdjustWorkersCount(Palace.GetPalace().workers);
	}

	void AdjustWorkersCount(int palaceWorkers)
	{
		var currentCount = _workersInDaRoom.Count + _workersWorking.Count;
		if (currentCount >= palaceWorkers)
			return;

		var need = palaceWorkers - currentCount;
		// Once four are idle, CreateOneFreeWorker returns an existing worker without adding one.
		// Example: a palace count of 6 with none present creates 4, and the last two calls add
		// nothing.
		for (var i = 0; i < need; i++)
			CreateOneFreeWorker();
	}

	VisitorBehaviour CreateOneFreeWorker()
	{
		if (_workersInDaRoom.Count >= _workersLimit)
			return _workersInDaRoom[0];

		var prefab = PalaceBehaviour.Instance.WorkerPrefab;
		var root = PalaceBehaviour.Instance.CharactersRoot;
		// New workers spawn off-screen under the shared characters root.
		var go = Instantiate(prefab, new Vector3(-100, -100, 0), Quaternion.identity, root);
		var worker = go.GetComponent<VisitorBehaviour>();
		_workersInDaRoom.Add(worker);
		worker.SetFreeWorker(this);
		return worker;
	}

	void AssignWorkerToWorkbench(WorkbenchBehaviour workbench)
	{
		// If the room has no idle worker, a new one is created first, so one is always available
		// to move.
		var characterBehaviour = _workersInDaRoom.Count > 0 ? _workersInDaRoom[0] : CreateOneFreeWorker();
		_workersInDaRoom.Remove(characterBehaviour);
		_workersWorking.Add(characterBehaviour);

		characterBehaviour.BindWorkerToWorkbench(workbench);
		workbench.SetWorker(characterBehaviour);
		// Tops up again after the move, so idle workers are refilled towards the palace count.
		AdjustWorkersCount(Palace.GetPalace().workers);
	}

	void ReleaseWorker(VisitorBehaviour character)
	{
		_workersWorking.Remove(character);
		if (_workersInDaRoom.Count >= _workersLimit)
		{
			character.Disappear();
		}
		else
		{
			_workersInDaRoom.Add(character);
			character.ReleaseWorker(this);
		}
	}

	[ExEventHandler(typeof(PalaceDataUpdated))]
	void OnPalaceUpdated(PalaceDataUpdated e)
	{
		AdjustWorkersCount(e.Palace.workers);
	}

	[ExEventHandler(typeof(WorkerRequired))]
	void OnWorkerRequested(WorkerRequired e)
	{
		AssignWorkerToWorkbench(e.Workbench);
	}

	[ExEventHandler(typeof(WorkerReleased))]
	void OnWorkerReleased(WorkerReleased e)
	{
		ReleaseWorker(e.Character);
	}
}
