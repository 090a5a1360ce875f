using UnityEngine;
using TMPro;

/// <summary>
/// Subtitles of the character intros, one per game scene (static instance). The tutorial stops
/// them when it launches.
/// </summary>
public class SubtitlesController : MonoBehaviour
{
    public static SubtitlesController instance;

    public TextMeshProUGUI subtitleText;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Clears the line on screen after delay seconds and cancels any line still to come.
    /// </summary>
    public void StopSubtitles(int delay)
    {
        StopAllCoroutines();
        CancelInvoke();
        Invoke("Clear", delay);
    }

    void Clear()
    {
        if (subtitleText != null)
        {
            subtitleText.text = string.Empty;
        }
    }
}
