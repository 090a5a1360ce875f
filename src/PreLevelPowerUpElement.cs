/*
 * Toggles one power-up in the owner's shared powerUpsSelected list when its button is tapped, then
 * redraws its selected mark, lock mark and owned count. Init must run first, since until it sets
 * the owner every tap is ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One power-up of the level popover: a tap takes it into the level, or leaves it, as long as it
/// is unlocked and the player has one.
/// </summary>
public class PreLevelPowerUpElement : MonoBehaviour
{
    public PowerUpType powerUpType;
    public GameObject selectedMark;
    public GameObject lockedMark;
    public TextMeshProUGUI amountText;

    private PreLevelPowerUps owner;
    private bool unlocked;

    void Awake()
    {
        Button button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(Select);
        }
    }

    public void Init(PreLevelPowerUps owner, bool unlocked)
    {
        this.owner = owner;
        this.unlocked = unlocked;
        Show();
    }

    public void Select()
    {
        if (owner == null || !unlocked)
        {
            return;
        }
        // A successful Remove means the power-up was already chosen, so the tap deselects it;
        // otherwise it is added only if the player owns at least one, so a count of 0 leaves it
        // unselected.
        if (!owner.powerUpsSelected.Remove(powerUpType) && PowerUpsManager.Instance.GetPowerUps(powerUpType) > 0)
        {
            owner.powerUpsSelected.Add(powerUpType);
        }
        // Snowgies also keep GameController.consumeSnowgies in step with the choice.
        if (powerUpType == PowerUpType.SNOWGIES)
        {
            GameController.consumeSnowgies = owner.powerUpsSelected.Contains(powerUpType);
        }
        Show();
    }

    private void Show()
    {
        if (selectedMark != null)
        {
            selectedMark.SetActive(owner.powerUpsSelected.Contains(powerUpType));
        }
        if (lockedMark != null)
        {
            lockedMark.SetActive(!unlocked);
        }
        if (amountText != null)
        {
            amountText.text = PowerUpsManager.Instance.GetPowerUps(powerUpType).ToString();
        }
    }
}
