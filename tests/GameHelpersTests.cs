using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Utility;
using Xunit;
using static Ids;

// The game's own helpers that the jobs rest on.
public class GameHelpersTests
{
    [Fact]
    public void ItemIsWrittenAsItsIdAndReadBackAsTheDatabasesOwnItem()
    {
        using (var session = new Session())
        {
            session.WaitFor("PalaceScene");
            var wheat = UniformItemDatabase.GetResource(Wheat);

            var json = JsonConvert.SerializeObject(new List<ResourceItem> { wheat });

            Assert.Equal("[\"229b2ecc-e773-d1d4-698b-de7458f421f1\"]", json);
            Assert.Same(wheat, JsonConvert.DeserializeObject<List<ResourceItem>>(json)[0]);
        }
    }

    [Fact]
    public void PoolerHandsBackAReturnedObjectBeforeMakingANewOne()
    {
        using (var session = new Session())
        {
            session.WaitFor("PalaceScene");

            var first = Pooler.Spawn(PoolType.UniqueRoomLockInfo);
            Pooler.Return(PoolType.UniqueRoomLockInfo, first);
            var again = Pooler.Spawn(PoolType.UniqueRoomLockInfo);
            var second = Pooler.Spawn(PoolType.UniqueRoomLockInfo);

            Assert.Same(first, again);
            Assert.True(again.activeSelf);
            Assert.NotSame(again, second);
        }
    }

    [Fact]
    public void ValueDelegateTellsItsListenersOfChangesUntilTheirOwnerIsGone()
    {
        PlayerLoop.Reset();
        var seen = new List<int>();
        var value = new ValueDelegate<int>(1);
        var owner = new GameObject("Owner");
        value.AddListener(owner, seen.Add);

        value.Value = 1;
        value.Value = 2;
        Object.Destroy(owner);
        PlayerLoop.RunFrame(0.1f);
        value.Value = 3;

        Assert.Equal(new[] { 1, 2 }, seen);
    }
}
