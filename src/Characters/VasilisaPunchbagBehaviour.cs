/*
 * Holds the Spine skeleton of the punch bag that a fighting character animates.
 */
using Spine.Unity;
using UnityEngine;

namespace Characters
{
    public class VasilisaPunchbagBehaviour : MonoBehaviour
    {
        public SkeletonAnimation Skeleton;
    }
}
