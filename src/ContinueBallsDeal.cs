using UnityEngine;
using UnityEngine.UI;

// The discount badge of the continue offer; LevelPopoverLandscape shows it with alpha 1 and
// hides it with alpha 0.
public class ContinueBallsDeal : MonoBehaviour
{
    public void SetActive(float alpha)
    {
        foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
        {
            Color color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }
        gameObject.SetActive(alpha > 0f);
    }
}
