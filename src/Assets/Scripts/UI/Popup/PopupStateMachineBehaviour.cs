/*
 * Sets the Animator's WaitClose bool on entering the state; PopupManager.CloseById clears it
 * again.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Popup
{
    public class PopupStateMachineBehaviour : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetBool("WaitClose", true);
        }
    }
}
