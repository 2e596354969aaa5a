using System.IO;
using System.Linq;
using MiriZa.Match3.LevelConfiguration;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class Match3LevelFormatTests
{
    const string Level = @"{""Packs"":{""1"":{""Levels"":{""3"":{
        ""Size"":{""x"":2,""y"":2},""GemsVariants"":4,""Moves"":10,""Score"":1000,""FirstStar"":0.3,""SecondStar"":0.6,
        ""LevelGoals"":[{""Type"":0,""SerializedId"":2,""Count"":5}],
        ""CellInfos"":[[1,0,0,0,1],[1,0,0,3,2],[1,2,1,0,0],[1,0,0,0,3]]}}}}}";

    [Fact]
    public void CellsAreReadAsIntArraysByColumnAndWrittenBackTheSame()
    {
        var level = JsonConvert.DeserializeObject<NewConfig>(Level).Packs[1].Levels[3];

        Assert.True(level.GetCellInfo(0, 0).IsSpawnCell);
        Assert.True(level.GetCellInfo(0, 1).IsBottomCell);
        Assert.Equal(3, level.GetCellInfo(0, 1).GemId);
        Assert.Equal(2, level.GetCellInfo(1, 0).CellEffectId);
        Assert.Equal(1, level.GetCellInfo(1, 0).NegativeId);
        Assert.True(level.GetCellInfo(1, 1).IsSpawnCell && level.GetCellInfo(1, 1).IsBottomCell);
        Assert.Equal(GoalType.Gem, level.LevelGoals[0].Type);

        Assert.Equal("[[1,0,0,0,1],[1,0,0,3,2],[1,2,1,0,0],[1,0,0,0,3]]", JsonConvert.SerializeObject(level.CellInfos));
    }

    [Fact]
    public void StarsFollowTheScoreFractions()
    {
        var level = JsonConvert.DeserializeObject<NewConfig>(Level).Packs[1].Levels[3];

        Assert.Equal(0, level.GetStarsCount(299));
        Assert.Equal(1, level.GetStarsCount(300));
        Assert.Equal(2, level.GetStarsCount(600));
        Assert.Equal(3, level.GetStarsCount(1000));
    }

    // Match3SceneManager draws one of levels 1 to 16 of pack 1.
    [Fact]
    public void TheShippedConfigHoldsEveryLevelThePackOneDrawCanPickWithACellPerSquare()
    {
        var text = File.ReadAllText(Path.Combine(PlayerLoop.ResourcesPath, "Match3Config", "NewConfig.json"));
        var levels = JsonConvert.DeserializeObject<NewConfig>(text).Packs[1].Levels;

        Assert.Equal(Enumerable.Range(1, 16), levels.Keys.OrderBy(k => k));
        Assert.All(levels.Values, level => Assert.Equal(level.Size.x * level.Size.y, level.CellInfos.Count(c => c.Raw.Length == CellInfo.SIZE)));
    }
}
