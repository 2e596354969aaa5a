/*
 * Describes levels. NewConfig maps pack ids to packs, and each pack maps level ids to LevelInfo.
 * LevelInfo holds the grid size, moves, score target, star thresholds, goals, feature flags and a
 * flat array of per-cell data. CollectDataFromBoard fills that array from a board's cells.
 * GetStarsCount turns a score into 0 to 3 stars, using FirstStar and SecondStar as fractions of
 * Score.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace MiriZa.Match3.LevelConfiguration
{
    public class NewConfig
    {
        public Dictionary<int,NewPack> Packs;
    }
    public class NewPack
    {
        public Dictionary<int, LevelInfo> Levels;
    }

    [System.Serializable]
    public class LevelInfo
    {
        public int PackId;
        public int LevelId;
        public IVector2 Size;
        public int GemsVariants;

        public int Moves;
        public int Score;
        public List<GoalInfo> LevelGoals = new List<GoalInfo>();

        public float FirstStar;
        public float SecondStar;

        public bool BombEnabled;
        public bool LightningEnabled;
        public float SocketChance;

        public  CellInfo[] CellInfos;

        public void ConvertToNewFormat()
        {
           
        }

        public List<GoalInfo> GenerateDefaultGoals()
        {
            
            // The default goal is a score goal set at the one-star threshold. Example: Score 10000
            // and FirstStar 0.3 give Count 3000, with the fraction cut off by the int cast.
            return new List<GoalInfo>()
            {
                new GoalInfo()
                {
                    Type = GoalType.Score,
                    SerializedId = 0,
                    Count = (int) (Score * FirstStar)
                }
            };
        }

        public CellInfo GetCellInfo(int x, int y)
        {
            return CellInfos[Encode(x, y)];
            
        }


        /// <summary>
        /// Each column is stored in one run. Example: with Size.y 9, cell (2, 4) is at index 2 * 9
        /// + 4 = 22.
        /// </summary>
        private int Encode(int x, int y)
        {
            return x*Size.y + y;
        }



        public void CollectDataFromBoard(IBoard board)
        {
            var totalCellCount = Size.x * Size.y;

            CellInfos = new CellInfo[Size.x * Size.y];

     

            // The board is rescanned first, so the data comes from the Cell objects now in the
            // scene, and GetCell reads the rebuilt grid.
            board.RescanForCells();

            for (var x = 0; x < Size.x; x++)
            {
                for (var y = 0; y < Size.y; y++)
                {
                    var cellIndex = Encode(x, y);
                    // Every position in the grid must hold a Cell, since its fields are read
                    // straight away.
                    var cell = board.GetCell(x, y);
                    // Raw is sized to SIZE before the property setters write into it.
                    var info = new CellInfo {Raw = new int[CellInfo.SIZE]};
                    info.CellId = cell.SerializedCellId;
                    info.CellEffectId = cell.SerializedCellEffectId;
                    info.NegativeId = cell.SerializedNegativeId;
                    info.GemId = cell.SerializedGemId;
                    info.IsSpawnCell = cell.IsSpawnCell;
                    info.IsBottomCell = cell.IsBottomCell;
                    CellInfos[cellIndex] = info;
                }
            }
        }

        /// <summary>
        /// Example: Score 10000, FirstStar 0.3 and SecondStar 0.6 give 0 stars for 2999, 1 for
        /// 3000, 2 for 6000 and 3 for 10000 or more.
        /// </summary>
        public int GetStarsCount(long score)
        {
            if (score < Score * FirstStar)
                return 0;
            if (score < Score * SecondStar)
                return 1;
            if (score < Score)
                return 2;
            return 3;
        }
    }
}
