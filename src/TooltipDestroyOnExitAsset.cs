/*
 * When the animator state exits, removes the tooltip panel through the nearest Overlay on the
 * animator's object or its parents, or logs a warning if there is none.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TooltipDestroyOnExitAsset : DestroyOnStateExit {
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        var overlay = animator.transform.GetComponentInParent<Overlay>();
        if (overlay != null) {
            overlay.DestroyTooltipPanel();
        } else {
            Debug.LogWarning("overlay is null");
        }
    }
}
