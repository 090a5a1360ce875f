/*
 * Fades a full-screen mask image in for character intros when the intro tutorial has cinema mode
 * on, and fades it back out on request. Start checks the tutorial, pushes the mask back on z and
 * calls ShowMask. ShowMask and HideMask both run AnimateMask, which drives the image alpha from an
 * animation curve over animationDuration seconds. The tutorial read in Start decides whether a
 * hide ends with an extra wait.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CinematicUtil : MonoBehaviour {
    public IntroTutorial introTutorial;
    public GameObject charactersHightlightCamera;
    public GameObject fullScreenMask;
    public AnimationCurve animationCurve;
    private Image opacityMaskImage;

    /// <summary>
    /// Set on a 0–255 scale in the Inspector, then rescaled to Color's 0–1 alpha by ShowMask.
    /// </summary>
    [Range(0f, 255f)] public float targetAlphaMask = 110;
    [Range(.1f, 4f)] public float animationDuration = 1.6f;

    /// <summary>
    /// Read only at the end of a hide, to decide on the four-second wait.
    /// </summary>
    Tutorials levelTutorial;

    private void Reset() {
        targetAlphaMask = 110;
        animationDuration = 1.6f;
    }

    private void Start() {
        if (introTutorial == null) {
            Debug.LogError("CinematicUtil: introTutorial is null");
            return;
        } else if (introTutorial.enableCinemaMode) {
            levelTutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);

            if (IntroTutorial.IsCharacterIntro()) {
                Vector3 tmpPos = fullScreenMask.transform.localPosition;
                tmpPos.z = 800;
                fullScreenMask.transform.localPosition = tmpPos;
                ShowMask();
            }
        }
    }

    private void ShowMask() {
        // Rescales to 0–1, e.g. 110 / 255 ≈ 0.431.
        targetAlphaMask /= 255;

        if (fullScreenMask != null) {
            opacityMaskImage = fullScreenMask.GetComponent<Image>();
        }  else {
            Debug.LogError("CinematicUtil: opacityMask is null");
        }

        if (opacityMaskImage != null) {
            fullScreenMask.SetActive(true);
            StartCoroutine(AnimateMask(true));
        } else {
            Debug.LogError("CinematicUtil: opacityMaskImage is null");
        }
    }

    public void HideMask() {
        // Only starts a fade-out while cinema mode is on and the mask is still showing.
        if (introTutorial.enableCinemaMode && fullScreenMask != null && fullScreenMask.activeSelf) {
            StartCoroutine(AnimateMask(false));
        }
    }

    private IEnumerator AnimateMask(bool showingMask) {
        float accum = 0;
        float curveEvaluation = 0;
        // Multiplying elapsed time by this gives normalized time, e.g. 0.8 s into 1.6 s evaluates
        // the curve at 0.5.
        float durationPercent = 1 / animationDuration;

        Color tmpColor = opacityMaskImage.color;

        while (accum < animationDuration) {
            accum += Time.deltaTime;
            if (showingMask) {
                curveEvaluation = animationCurve.Evaluate(accum * durationPercent) * targetAlphaMask;
            } else {
                // A fade-out reads the same curve in reverse, so the alpha falls from
                // targetAlphaMask toward zero.
                curveEvaluation = (1 - animationCurve.Evaluate(accum * durationPercent)) * targetAlphaMask;
            }

            tmpColor.a = curveEvaluation;
            opacityMaskImage.color = tmpColor;

            yield return null;
        }

        // Snaps to the exact end alpha, because the last frame's time step may stop short of the
        // curve's end or pass it.
        if (showingMask) {
            tmpColor.a = targetAlphaMask;
        } else {
            tmpColor.a = 0;
        }

        opacityMaskImage.color = tmpColor;

        if (!showingMask) {
            // Turns the mask off once it is fully transparent.
            fullScreenMask.SetActive(false);

            if (levelTutorial == Tutorials.INTRO && !introTutorial.skipButtonClicked) {
                yield return new WaitForSeconds(4);
            }
        }
    }
}
