/*
 * Ends a finished effect by either deactivating its object or handing it back to Match3Pooler, as
 * DisableOnFinish selects.
 */
using UnityEngine;

namespace MiriZa.Match3
{
    public class EffectOnFinish : MonoBehaviour
    {
        [Tooltip("Disable or return to pooler")]
        public bool DisableOnFinish = true;

        public void OnFinish()
        {
            if (DisableOnFinish)
            {
                gameObject.SetActive(false);
            }
            else
            {
	            Match3Pooler.Return(gameObject);
            }
        }
    }
}
