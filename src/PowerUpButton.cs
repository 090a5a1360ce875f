using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// An in-game power-up button. A press selects the power-up while the player has one (or it is
/// free) and no other button is active: the button becomes active and "PowerUpSelected" is sent.
/// A second press deselects it where that is allowed. The subclass calls OnPowerUpUsed once the
/// power-up has acted, which spends one from the player's stock unless the use was free.
/// </summary>
public class PowerUpButton : MonoBehaviour
{
    // Closed until the board has been revealed (GameController.EnterAnimation) and again once the
    // level is left.
    public static bool buttonsDeactivated = true;
    public static bool oneButtonActiveAtThisTime;

    public PowerUpType powerUpType;
    public Button button;
    public Color disabledColor = Color.gray;
    public GameObject selectParticles;
    public TextMeshProUGUI amountText;
    public float selectedScale = 1.2f;

    [HideInInspector]
    public bool active;
    [HideInInspector]
    public bool deactivable = true;
    // Free uses: free is given by a tutorial, freeOneUse when a use did nothing.
    [HideInInspector]
    public bool free;
    [HideInInspector]
    public bool freeOneUse;

    public bool IsAvailable
    {
        get { return free || freeOneUse || PowerUpsManager.Instance.GetPowerUps(powerUpType) > 0; }
    }

    protected void Awake()
    {
        if (button == null)
        {
            button = GetComponent<Button>();
        }
        button.onClick.AddListener(OnClick);
    }

    protected virtual void Start()
    {
        Messenger.AddListener<PowerUpType>("PowerUpsAdded", OnPowerUpsChanged);
        Refresh();
    }

    protected virtual void OnDestroy()
    {
        Messenger.RemoveListener<PowerUpType>("PowerUpsAdded", OnPowerUpsChanged);
        buttonsDeactivated = true;
        oneButtonActiveAtThisTime = false;
    }

    public void OnClick()
    {
        if (buttonsDeactivated || !button.interactable || GameController.instance.GameWon)
        {
            return;
        }
        if (active)
        {
            if (deactivable)
            {
                Deactivate();
            }
        }
        else if (!oneButtonActiveAtThisTime)
        {
            PowerUpSelected();
        }
    }

    protected virtual void PowerUpSelected()
    {
        if (IsAvailable)
        {
            active = true;
            oneButtonActiveAtThisTime = true;
            Messenger.Broadcast<PowerUpType>("PowerUpSelected", powerUpType);
        }
    }

    protected virtual void Deactivate()
    {
        active = false;
        oneButtonActiveAtThisTime = false;
        Refresh();
    }

    /// <summary>
    /// Counts one use of the active power-up: a free use is given back, otherwise one is spent
    /// from the stock and the user saved. The use then ends through Deactivate.
    /// </summary>
    protected void OnPowerUpUsed(PowerUpType powerUp)
    {
        if (!active)
        {
            return;
        }
        if (freeOneUse)
        {
            freeOneUse = false;
        }
        else if (free)
        {
            free = false;
        }
        else
        {
            PowerUpsManager.Instance.AddPowerUp(powerUp, -1);
            SaveManager.Instance.SaveUser();
        }
        Singleton<AnalyticsManager>.Instance.GameAction(GameController.playWithSnowgies ? "snowgies" : "no_snowgies", "use_powerup", powerUp.ToString(),
            GameController.instance.gameMode.GetRemainingGoals().ToString(), Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), string.Empty);
        Deactivate();
    }

    /// <summary>
    /// Shows the stock left when it concerns this button's power-up.
    /// </summary>
    protected void OnPowerUpsAdded(PowerUpType powerUp)
    {
        if (powerUp == powerUpType && amountText != null)
        {
            amountText.text = PowerUpsManager.Instance.GetPowerUps(powerUpType).ToString();
        }
    }

    private void OnPowerUpsChanged(PowerUpType powerUp)
    {
        if (powerUp == powerUpType)
        {
            Refresh();
        }
    }

    public virtual void Refresh()
    {
        OnPowerUpsAdded(powerUpType);
        bool usable = !GameController.instance.GameWon && IsAvailable;
        button.interactable = usable || active;
        foreach (Image image in GetComponentsInChildren<Image>())
        {
            image.color = usable ? button.colors.normalColor : disabledColor;
        }
    }

    public void ScaleUp()
    {
        transform.localScale = Vector3.one * selectedScale;
        if (selectParticles != null)
        {
            selectParticles.SetActive(true);
        }
    }

    public void ScaleDown()
    {
        transform.localScale = Vector3.one;
        if (selectParticles != null)
        {
            selectParticles.SetActive(false);
        }
    }
}
