/*
 * Animates one leaderboard row's container toward a world height so two rows can trade places.
 * Climb and Fall move the container in the same way and differ only in the curve that drives the
 * scale. Each moves the container linearly every frame, then puts it back at its starting height
 * and unit scale.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Represents the UI element of a position in the leaderboard. It handles the animations of rise and down.
/// </summary>
public class LeaderboardElementUI : MonoBehaviour
{
    public Text firstName;
    public TextMeshProUGUI position;
    public TextMeshProUGUI score;
    public Image photo;
    public Image frame;
    public Sprite[] frames;
    public GameObject playerBackground;
    public GameObject container;
    public AnimationCurve riseScale;
    public AnimationCurve fallScale;

    // Moves to targetY. Use container settings.
    public IEnumerator Climb(float targetY, float duration)
    {
        // This runs on the coroutine's first step and halts any other coroutines started on this
        // element.
        StopAllCoroutines();
        float initialY = container.transform.localPosition.y;
        // The target world height is converted into the container's own local space and offset by
        // half its rect height to give the end point.
        float finalY = container.transform.InverseTransformPoint(Vector3.up * targetY).y + container.GetComponent<RectTransform>().rect.height/2;
        float t = 0;
        while (t < duration)
        {
            // Progress is t / duration, so with a duration of 0.2 and t at 0.1 the container sits
            // halfway between initialY and finalY.
            container.transform.localPosition = new Vector2(container.transform.localPosition.x, Mathf.Lerp(initialY, finalY, t / duration));
            container.transform.localScale = Vector3.one*riseScale.Evaluate(t/duration);
            yield return null;
            t += Time.deltaTime;
        }
        container.transform.localPosition = new Vector2(container.transform.localPosition.x, initialY);
        container.transform.localScale = Vector3.one;
    }

    // Moves to targetY. Use container settings. 
    public IEnumerator Fall(float targetY, float duration)
    {
        StopAllCoroutines();
        float initialY = container.transform.localPosition.y;
        float finalY = container.transform.InverseTransformPoint(Vector3.up* targetY).y + container.GetComponent<RectTransform>().rect.height/2;
        float t = 0;
        while (t < duration)
        {
            container.transform.localPosition = new Vector2(container.transform.localPosition.x, Mathf.Lerp(initialY, finalY, t / duration));
            container.transform.localScale = Vector3.one * fallScale.Evaluate(t / duration);
            yield return null;
            t += Time.deltaTime;
        }
        container.transform.localPosition = new Vector2(container.transform.localPosition.x, initialY);
        container.transform.localScale = Vector3.one;
    }
}
