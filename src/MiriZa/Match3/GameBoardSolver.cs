/*
 * Scans a grid of gems for single swaps that would line up three gems of the same Id, and keeps
 * each found move as a pair that callers can count or sample at random. ResetGems hands in a new
 * grid and restarts the scan. A coroutine then checks one row every 0.1 seconds from row 0 upward,
 * so results grow over time and IsFinished reports when every row is done. Disabling the component
 * drops all results, and enabling it starts the scan over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MiriZa.Match3
{
    public class GameBoardSolver : MonoBehaviour
    {
        /// <summary>
        /// Grid indexed [x, y]; sizeX and sizeY cache its first and second dimensions.
        /// </summary>
        private Gem[,] Gems;
        private int sizeX;
        private int sizeY;
        private Coroutine solver;
        private List<KeyValuePair<Gem, Gem>> pairs = new List<KeyValuePair<Gem, Gem>>();
        /// <summary>
        /// Index of the row last scanned: -1 means none yet, and sizeY means the scan is complete.
        /// </summary>
        private int lastRowChecked = -1;

        /// <summary>
        /// Stops the running scan before swapping grids, so no row check mixes old and new data.
        /// With null, sizeX and sizeY keep their previous values and the routine idles until a grid
        /// arrives.
        /// </summary>
        public void ResetGems(Gem[,] newGems)
        {
            StopAllCoroutines();
            Gems = newGems;
            if (newGems != null)
            {
                sizeX = newGems.GetLength(0);
                sizeY = newGems.GetLength(1);
            }
            pairs.Clear();
            lastRowChecked = -1;
            solver = StartCoroutine(SolverRoutine());
        }

        public bool IsFinished()
        {
            // Becomes true one step after the last row: for sizeY = 3, rows 0, 1 and 2 are
            // checked, then lastRowChecked moves to 3.
            return lastRowChecked >= sizeY;
        }

        public int GetPairCount()
        {
            return pairs.Count;
        }
        public KeyValuePair<Gem, Gem> GetRandomPair()
        {
            // Random.Range with int bounds excludes the upper bound, so the index stays in range;
            // an empty list yields a pair of nulls.
            return (pairs.Count > 0) ? pairs[Random.Range(0, pairs.Count)] : new KeyValuePair<Gem, Gem>(null, null);
        }


        private void OnEnable()
        {
            // Skipped when ResetGems has already started a routine.
            if (solver == null)
            {
                solver = StartCoroutine(SolverRoutine());
            }
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            solver = null;

            // Results are dropped so that a later enable rescans from row 0 against the current
            // grid.
            pairs.Clear();
            lastRowChecked = -1;
        }

        private IEnumerator SolverRoutine()
        {
            while (true)
            {
                // Idles one frame at a time until there is a grid and rows remain.
                while (Gems == null || lastRowChecked >= sizeY)
                    yield return null;

                // The increment past the last row only marks the scan finished; no row is checked.
                lastRowChecked++;
                if (lastRowChecked < sizeY)
                    CheckRow(lastRowChecked);

                yield return new WaitForSeconds(0.1f);
            }
        }

        private void CheckRow(int row)
        {
            for (int x = 0; x < sizeX; x++)
            {
                Gem gem = GetGem(x, row);
                
                // Only stable, combinable gems start a pattern; GetGem already returns null for
                // out-of-range and unstable cells.
                if (gem == null || !gem.IsCombinable )
                    continue;

                CheckHorizontal(gem, x, row);
                CheckVertical(gem, x, row);
            }
        }


        /// <summary>
        /// Tries three vertical shapes around (x, y): a matching gem above with a target slot at y
        /// + 2, the same pair with a slot at y - 1, and a matching gem at y + 2 with the slot at y
        /// + 1. Each hit adds a pair of (matching neighbour of the slot, gem in the slot).
        /// </summary>
        private void CheckVertical(Gem gem, int x, int y)
        {

            // Simple vertical w swap.
            var possibleCombination = GetGemForCombination(x, y + 1, gem.Data.Id);
            var possibleSwap = GetGemForSwap(x, y + 2);

            if (possibleCombination != null && possibleSwap != null)
            {
                // Example: Id 5 at (2,0) and (2,1), a swappable gem at (2,2) and Id 5 at (3,2)
                // give the pair ((3,2), (2,2)).
                AddCombination(GetGemForSwap(x, y + 3, gem.Data.Id), possibleSwap);
                AddCombination(GetGemForSwap(x - 1, y + 2, gem.Data.Id), possibleSwap);
                AddCombination(GetGemForSwap(x + 1, y + 2, gem.Data.Id), possibleSwap);
            }

            possibleSwap = GetGemForSwap(x, y - 1);

            // Reverse with swap
            if (possibleCombination != null && possibleSwap != null)
            {
                AddCombination(GetGemForSwap(x, y - 2, gem.Data.Id), possibleSwap);
                AddCombination(GetGemForSwap(x + 1, y - 1, gem.Data.Id), possibleSwap);
                AddCombination(GetGemForSwap(x - 1, y - 1, gem.Data.Id), possibleSwap);
            }

            // Gap case: only side neighbours of the slot are tried, because the cells above and
            // below it are the two outer gems of the line.
            possibleCombination = GetGemForCombination(x, y + 2, gem.Data.Id);
            possibleSwap = GetGemForSwap(x, y + 1);

            if (possibleCombination == null || possibleSwap == null)
                return;

            AddCombination(GetGemForSwap(x - 1, y + 1, gem.Data.Id), possibleSwap);
            AddCombination(GetGemForSwap(x + 1, y + 1, gem.Data.Id), possibleSwap);
        }

        /// <summary>
        /// Tries the same three shapes as CheckVertical with the axes exchanged: a match to the
        /// right with a slot at x + 2 or x - 1, or a gap at x + 1.
        /// </summary>
        private void CheckHorizontal(Gem gem, int x, int y)
        {
            // Simple horizontal w swap.
            var possibleCombination = GetGemForCombination(x + 1, y, gem.Data.Id);
            var possibleSwap = GetGemForSwap(x + 2, y);

            if (possibleCombination != null && possibleSwap != null)
            {
                AddCombination(GetGemForSwap(x + 3, y, gem.Data.Id), possibleSwap);
                AddCombination(GetGemForSwap(x + 2, y + 1, gem.Data.Id), possibleSwap);
                AddCombination(GetGemForSwap(x + 2, y - 1, gem.Data.Id), possibleSwap);
            }

            possibleSwap = GetGemForSwap(x - 1, y);

            // Reverse with swap
            if (possibleCombination != null && possibleSwap != null)
            {
                AddCombination(GetGemForSwap(x - 2, y, gem.Data.Id), possibleSwap);
                AddCombination(GetGemForSwap(x - 1, y + 1, gem.Data.Id), possibleSwap);
                AddCombination(GetGemForSwap(x - 1, y - 1, gem.Data.Id), possibleSwap);
            }

            possibleCombination = GetGemForCombination(x + 2, y, gem.Data.Id);
            possibleSwap = GetGemForSwap(x + 1, y);

            if (possibleCombination == null || possibleSwap == null)
                return;

            AddCombination(GetGemForSwap(x + 1, y + 1, gem.Data.Id), possibleSwap);
            AddCombination(GetGemForSwap(x + 1, y - 1, gem.Data.Id), possibleSwap);
        }

        /// <summary>
        /// Drops the pair when either side is missing; nothing checks whether the pair is already
        /// in the list.
        /// </summary>
        private void AddCombination(Gem g1, Gem g2)
        {
            if (g1 == null || g2 == null)
                return;

            pairs.Add(new KeyValuePair<Gem, Gem>(g1, g2));
        }

        /// <summary>
        /// A gem to be moved into a slot must be swappable and share the Id; its stability is not
        /// checked.
        /// </summary>
        Gem GetGemForSwap(int xcell, int ycell, int typ)
        {
            var gem = GetGemForSwap(xcell, ycell);
            if (gem == null || gem.Data.Id != typ)        
                return null;

            return gem;
        }

        /// <summary>
        /// A gem already standing in the line must be stable, have the Id and be combinable.
        /// </summary>
        Gem GetGemForCombination(int xcell, int ycell, int typ)  
        {
            var gem = GetGem(xcell, ycell);
            if (gem == null || gem.Data.Id != typ || !gem.IsCombinable )
                return null;

            return gem;
        }

        Gem GetGem(int xcell, int ycell)
        {
            if (ycell < 0 || xcell < 0 || xcell >= sizeX || ycell >= sizeY)
                return null;

            var gem = Gems[xcell, ycell];
            if (gem == null || !gem.IsStable)
                return null;

            return gem;
        }

        /// <summary>
        /// Unlike GetGem, this requires only IsSwappable, not IsStable.
        /// </summary>
        Gem GetGemForSwap(int xcell, int ycell)
        {
            if (ycell < 0 || xcell < 0 || xcell >= sizeX || ycell >= sizeY)
                return null;

            var gem = Gems[xcell, ycell];
            if (gem == null || !gem.IsSwappable)
                return null;

            return gem;
        }
    }
}
