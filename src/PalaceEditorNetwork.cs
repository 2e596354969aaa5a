/*
 * Server-backed editor. It builds the palace once the network layer has loaded, sends buy and move
 * requests through NetworkManager.Api, and applies each reply to the cell map and the scene
 * through the base-class helpers.
 */
using LastHero;
using LastHero.Network;
using LastHero.Network.Data;
using UniRx.Async;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class PalaceEditorNetwork : PalaceEditor {

    bool palaceSetupFinished = false;

    void Start() {
        // Covers the case where loading finished before Start; otherwise OnLoaded does the build.
        if (NetworkManager.IsLoaded) {
            RefreshDataAndBuildPalace();
        }
    }

    protected override void BuyRoomAt(IVector2 pos) {
        // The experience before the request is captured so the reply's palace exp gives the gain.
        // For example, 120 before and 150 after shows +30.
        long oldExp = Palace.Data.Value.exp;
        NetworkManager.Api.BuyRoom(pos, _nextRoom, data => {
            long expDiff = data.palace.exp - oldExp;

            AddSingleRoom(data.room, expDiff);

            NetworkManager.Api.RefreshMood();
        });
    }

    protected override void MoveRoomTo(string roomId, IVector2 to) {
        NetworkManager.Api.MoveRoom(roomId, to, (old, new_) => {
            MoveSingleRoom(old, new_);
        });
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.NetworkManagerEvents.Loaded))]
    void OnLoaded(ExEvent.NetworkManagerEvents.Loaded e) {
        RefreshDataAndBuildPalace();
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.DebugEvents.OnReset))]
    void OnDebugReset(ExEvent.BaseEvent e) {
        Debug.LogWarning("Resetting account");

        Palace.Reset();
        PalaceBehaviour.Instance.Clear();
        Visitors.Clear();
        busyCells.Clear();
        palaceSetupFinished = false;
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.PalaceEvents.PalaceConstructorDataUpdated))]
    public void OnPalaceUpdated(ExEvent.PalaceEvents.PalaceConstructorDataUpdated e) {
        // Reacts only in simple buy mode, and only once all buttons are gone after a purchase. It
        // then offers the next room, or ends editing if no room is available.
        if (!isEditingPalace ||
            _nextRoom == null ||
            !_nextRoom.isSimple) {
            return;
        }

        if (buttons.Count != 0) {
            return;
        }

        if (e.Data.nextRoomAvailable) {
            StartEditBuyRoom();
        } else {
            StopEdit();
        }
    }
}
