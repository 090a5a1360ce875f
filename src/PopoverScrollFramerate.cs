using UnityEngine;
using UnityEngine.UI;

// Raises the frame rate to 60 while a scroll moves, and hands the rate back to its definer once
// the scroll has rested for a moment.
public class PopoverScrollFramerate : MonoBehaviour
{
    private const float REST_TIME = 0.2f;

    private ITargetFrameRateDefiner definer;
    private bool moving;
    private float lastChange;

    public static void AddTo(ScrollRect scrollRect, ITargetFrameRateDefiner definer)
    {
        PopoverScrollFramerate scrollFramerate = scrollRect.gameObject.AddComponent<PopoverScrollFramerate>();
        scrollFramerate.definer = definer;
        scrollRect.onValueChanged.AddListener(scrollFramerate.OnValueChanged);
    }

    private void OnValueChanged(Vector2 position)
    {
        if (Application.targetFrameRate != 60)
        {
            Application.targetFrameRate = 60;
        }
        moving = true;
        lastChange = Time.unscaledTime;
    }

    void Update()
    {
        if (moving && Time.unscaledTime - lastChange > REST_TIME)
        {
            moving = false;
            definer.SetTargetFrameRate();
        }
    }
}
