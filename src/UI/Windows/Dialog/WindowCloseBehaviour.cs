/*
 * When the animator leaves the attached state, this tells the window object that its close
 * animation has finished.
 */
using UnityEngine;

namespace UI.Windows.Dialog
{
    public class WindowCloseBehaviour : StateMachineBehaviour
    {
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.gameObject.SendMessage("OnAnimationCloseComplete");
        }
    }
}
