using UnityEngine;

/// <summary>
/// Hint of the boosters-pack and fireball power-up tutorials: points its icon at the power-up
/// button, following the button while its layout is still moving, as SunBlastTutorial does.
/// </summary>
public class BoostersPackTutorial : MonoBehaviour
{
    public Transform aimIcon;

    Transform iconSavedPosition;
    Vector3 lastIconPosition;

    public void SetTutorialInitialStep(Transform iconPosition)
    {
        this.iconSavedPosition = iconPosition;
        PlaceIcon();
        Invoke("Reposition", .25f);
    }

    void Reposition()
    {
        if (this.lastIconPosition != this.transform.InverseTransformPoint(this.iconSavedPosition.position))
        {
            PlaceIcon();
            Invoke("Reposition", .5f);
        }
    }

    void PlaceIcon()
    {
        this.lastIconPosition = this.transform.InverseTransformPoint(this.iconSavedPosition.position);
        this.aimIcon.localPosition = new Vector3(lastIconPosition.x, lastIconPosition.y, this.aimIcon.localPosition.z);
    }
}
