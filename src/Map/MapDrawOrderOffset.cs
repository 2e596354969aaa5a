/*
 * Component that only carries a public integer, OrderOffset.
 */
using UnityEngine;

namespace Map
{
    public class MapDrawOrderOffset : MonoBehaviour
    {
        public int OrderOffset;
    }
}
