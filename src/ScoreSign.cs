/*
 * Floating score label. Initialize sets its text, color, glow and size from the score, then starts
 * a coroutine that fades and raises it over animationDuration. The object is destroyed when that
 * time runs out.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class ScoreSign : MonoBehaviour
{

    public TextMeshPro textMeshPro;
    public AnimationCurve colorCurve;
    public AnimationCurve scaleCurve;
    public AnimationCurve positionCurve;
    public float minScore;
    public float maxScore;
    public float verticalDisplacement;
    public float shortVerticalDisplacement;
    public float animationDuration;

    public void Initialize(int score, bool isSpecialShot, bool isGoal, Color color, bool inCannon) {

        textMeshPro.text = score.ToString();

        Color textColor = color;
        textColor.a = 0f;
        // Special shots and goals replace the given color with fixed colors at full alpha;
        // otherwise the given color starts fully transparent.
        if (isSpecialShot)
            textColor = new Color(114f / 256, 255f / 256, 112f / 256);
        else if (isGoal)
            textColor = new Color(230f / 256, 115f / 256, 0f);

        textMeshPro.color = textColor;
        // The glow uses the same color at a quarter of full opacity.
        textColor.a = 0.25f;
        textMeshPro.GetComponent<MeshRenderer>().material.SetColor("_GlowColor", textColor);
        // The score is normalized between minScore and maxScore: with 100 and 1100, a score of 600
        // samples the scale curve at 0.5.
        transform.localScale = Vector3.one * scaleCurve.Evaluate((score - minScore) / (maxScore - minScore));
        // Scores shown in the cannon rise by the shorter displacement.
        StartCoroutine(AnimateSign(animationDuration, (inCannon) ? shortVerticalDisplacement : verticalDisplacement));

        Destroy(gameObject, animationDuration);
    }

    IEnumerator AnimateSign(float maxTime, float yOffset) {
        float time = 0f;
        Color textColor = textMeshPro.color;
        float originalAlpha = textColor.a;
        Vector3 originalPosition = textMeshPro.transform.position;
        while (time < maxTime) {
            yield return null;

            time += Time.deltaTime;
            // The starting alpha fades linearly to 0, while the color curve, sampled only over
            // 0..0.6, fills the remaining 1 - originalAlpha; a starting alpha of 1 uses only the
            // fade, and 0 uses only the curve.
            textColor.a = originalAlpha * (1 - time / maxTime) + colorCurve.Evaluate(0.6f * time / maxTime) * (1 - originalAlpha);
            textMeshPro.color = textColor;
            textMeshPro.transform.position = originalPosition + Vector3.up * yOffset * positionCurve.Evaluate(Mathf.Clamp01(time / maxTime));
        }
    }
}
