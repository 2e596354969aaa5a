/*
 * Offline editor variant. On Awake it fills the cell map from a random sample of cells, and on
 * Start it builds the palace. RebuildPalace resets the palace and repeats the generation.
 */
using System.Collections.Generic;
using LastHero.Network.Data;
using UniRx.Async;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class PalaceEditorLocal : PalaceEditor {
    protected override void Awake() {
        base.Awake();

        GenerateData();
    }

    void Start() {
        BuildPalace();
    }

    void GenerateData() {
        for (int y = -1; y <= 1; ++y) {
            for (int x = 1; x <= 2; ++x) {
                // Each of the six cells, x 1..2 and y -1..1, is kept with a one-in-two chance,
                // because the int overload of Random.Range excludes its upper bound.
                if (Random.Range(0, 2) == 0) {
                    continue;
                }

                AddRoomToCaches(GenerateRoom(x, y));
            }
        }
    }

    protected override void BuyRoomAt(IVector2 pos) {
    }

    RoomData GenerateRoom(int x, int y) {
        return null;
    }

    HashSet<DecorationItemData> GenerateDoor(string roomid) {
        return null;
    }

    public void RebuildPalace() {
        ClearCaches();
        Palace.Reset();
        PalaceBehaviour.Instance.Clear();
        GenerateData();
        BuildPalace();
    }
}
