/*
 * Returns its object to Match3Pooler once TimeToDestroy seconds have passed since the last enable,
 * so each reuse from the pool restarts the countdown.
 */
using UnityEngine;

namespace MiriZa.Match3
{
    public class EffectTimer : MonoBehaviour
    {
        public float TimeToDestroy = 1;
        
        private float destroyTime;
        
        private void OnEnable ()
        {
            destroyTime = Time.time + TimeToDestroy;
        }

        private void Update ()
        {
            if (destroyTime < Time.time)
            {
                Match3Pooler.Return(gameObject);
            }
        }
    }
}
