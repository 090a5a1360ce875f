/*
 * Offers public steps for the first-level swipe tutorial. They toggle the overlay text, ball, mask
 * and drawer, fire a dummy shot from the cannon, and move the goal renderers and their particles
 * onto a given sorting layer. Start records an analytics tutorial step when the sequence begins.
 */
using UnityEngine;

public class IntroSecuence : MonoBehaviour {

    public GameObject blackText;
    public GameObject ball;
    public GameObject handCursor;
    public GameObject mask;
    public GameObject arrow;
    public AnimationCurve arrowposByaspect;

	void Start () {
        Singleton<AnalyticsManager>.Instance.CompleteTutorialStep("1_level1_swipe_tutorial_displayed");
	}

    /// <summary>
    /// Goals without a Renderer are skipped. For each goal that has one, the first
    /// ParticleSystemRenderer found on it or its children gets the same layer and order, so the
    /// particles draw alongside the goal.
    /// </summary>
    public void ModifyLayers(string layer, int sortingOrder) {
        Renderer renderer = null;
        
        foreach (GameObject goal in GameController.instance.goals) {
            renderer = goal.GetComponent<Renderer>();
            if(renderer != null) {
                renderer.sortingLayerName = layer;
                renderer.sortingOrder = sortingOrder;
                ParticleSystemRenderer particles = renderer.GetComponentInChildren<ParticleSystemRenderer>();
                if(particles != null) {
                    particles.sortingLayerName = layer;
                    particles.sortingOrder = sortingOrder;
                }
            }
        }
    }

    public void HideOpacity() {
        blackText.SetActive(false);
    }

    public void ShowOpacity() {
        blackText.SetActive(true);
    }

    public void ShowBall() {
        ball.SetActive(true);
    }

    /// <summary>
    /// Removes both the hand cursor object and this object's TutorialTap component.
    /// </summary>
    public void RemoveHandCursorOnShoot() {
        Destroy(handCursor);
        Destroy(GetComponent<TutorialTap>());
    }

    public void Shoot() {
        GameController.instance.cannon.ShootDummyBall();
    }

    public void ShowDrawer() {
        GameController.instance.cannon.drawer.EnableDrawerRenderer();
    }

    public void HighlightGoals() {
        GameController.instance.introTutorial.GetComponent<LandscapeTutorialsManager>().HighlightGoalsIntroTutorial();
    }

    public void Mask() {
        // Each call flips the mask's active state.
        mask.SetActive(!mask.activeSelf);
    }

    public void MoveArrow() {

        // Shifts the arrow along local x by the curve's value at the main camera's aspect ratio.
        // The shift adds up on every call.
        arrow.transform.localPosition += new Vector3(arrowposByaspect.Evaluate(Camera.main.aspect), 0, 0);
    }

}
