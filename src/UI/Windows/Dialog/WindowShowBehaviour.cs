/*
 * When the animator leaves the attached state, this tells the window object that its show
 * animation has finished.
 */
using UnityEngine;

namespace UI.Windows.Dialog
{
    public class WindowShowBehaviour : StateMachineBehaviour
    {
        public override void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            animator.gameObject.SendMessage("OnAnimationShowComplete");
        }
    }
}
