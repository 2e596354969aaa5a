/*
 * Places optional parts of a gem explosion against the board. The horizontal part takes the board
 * centre's x and keeps its own y and z. The vertical part takes the centre's y and keeps its own x
 * and z. A part that isn't assigned is skipped.
 */
using UnityEngine;

namespace MiriZa.Match3
{
    public class GemDestroyAdjustToCenterEffect : IGemExplosionEffect
    {
        public Transform AdjustHorizontal;
        public Transform AdjustVertical;

        public override void Setup(Scriptable.GemItem effect, Vector3 worldBoardCenter)
        {
            if (AdjustHorizontal)
            {
                var position = AdjustHorizontal.position;
                AdjustHorizontal.position = new Vector3(worldBoardCenter.x, position.y,position.z);
            }
            if (AdjustVertical)
            {
                var position = AdjustVertical.position;
                AdjustVertical.position = new Vector3(position.x, worldBoardCenter.y,position.z);
            }
        }
    }
}
