/*
 * Drives one level marker on the map. Whenever "UserInfoLoaded" arrives, or
 * InitAllActiveLevelButtons runs, it sets the marker's look from the saved user and the level
 * data: hidden, locked or playable, plus its digits and stars. A click stores the level index in a
 * static field shared by every button. After a 0.3 second delay it then either broadcasts the
 * selection or opens the coming-soon screen. A number of 0 means the level lookup failed, and the
 * configured number waits in missingLevelNumber so a later Init can try it again.
 */
using System;
using UnityEngine;

public class LevelButton : ResizableMapButton
{
    public int branch;
    public int number;
    public GameObject activeObject;
    public GameObject inactiveObject;
    public GameObject star1;
    public GameObject hollowStar1;
    public GameObject star2;
    public GameObject hollowStar2;
    public GameObject star3;
    public GameObject hollowStar3;
    public Sprite[] numbers;
    public Sprite questionMark;
    public SpriteRenderer digitXOO;
    public SpriteRenderer digitOXO;
    public SpriteRenderer digitOOX;
    public SpriteRenderer digitXO;
    public SpriteRenderer digitOX;
    public GameObject selectParticles;
    [HideInInspector]
    public bool IsEnabled = true;
    /// <summary>
    /// Shared by every LevelButton. OnClick writes it and SelectLevel reads it 0.3 seconds later,
    /// so whichever button was clicked last decides what SelectLevel sees.
    /// </summary>
    public static Level.LevelIndex selectedLevelIndex;
    private bool blockClick;
    /// <summary>
    /// Holds the configured level number while number is zeroed because GetLevel returned null; it
    /// is zero otherwise.
    /// </summary>
    private int missingLevelNumber;

    protected override void Awake()
    {
        base.Awake();
        Messenger.AddListener("UserInfoLoaded", Init);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener("UserInfoLoaded", Init);
    }

    public void Init()
    {
        this.IsEnabled = true;
        // Restoring the number before the lookup lets a level that was missing earlier be found
        // now. For example, 12 missing gives number 0 and missing 12, and the next Init tries 12
        // again.
        if (this.number == 0 && this.missingLevelNumber != 0)
        {
            this.number = this.missingLevelNumber;
        }
        this.missingLevelNumber = 0;
        FrozenUser user = SaveManager.Instance.User;
        LevelData level = Level.Instance.GetLevel(this.number, this.branch);
        if (level == null)
        {
            this.missingLevelNumber = this.number;
            this.number = 0;
        }
        // A branch above the user's MaxLevel hides the button completely: both objects off, not
        // clickable and no stars.
        if (user.MaxLevel < this.branch)
        {
            this.IsEnabled = false;
        }
        if (!this.IsEnabled)
        {
            this.activeObject.SetActive(false);
            this.inactiveObject.SetActive(false);
            this.interactable = false;
        }
        else if ((level != null && level.IsAvailable()) || this.number == 0)
        {
            // The zero number of a missing level also lands here, so it shows as active and
            // clickable with a question mark, and its click leads to ComingSoon.
            this.activeObject.SetActive(true);
            this.inactiveObject.SetActive(false);
            this.interactable = true;
            this.ConfigureNumber();
        }
        else
        {
            this.activeObject.SetActive(false);
            this.inactiveObject.SetActive(true);
            this.interactable = false;
        }
        // A missing level counts as zero stars.
        int stars = level != null ? user.GetStars(level.codifiedIndex) : 0;
        this.star1.SetActive(this.IsEnabled && stars > 0);
        this.star2.SetActive(this.IsEnabled && stars > 1);
        this.star3.SetActive(this.IsEnabled && stars > 2);
        // The first hollow star is never shown. Hollow star 2 shows only at exactly one star and
        // hollow star 3 at one or two. For example, 2 stars shows star1, star2 and hollowStar3,
        // while 0 stars shows nothing.
        this.hollowStar1.SetActive(false);
        this.hollowStar2.SetActive(this.IsEnabled && stars == 1);
        this.hollowStar3.SetActive(this.IsEnabled && stars >= 1 && stars <= 2);
    }

    public override bool OnClick(bool ignoreBlock = false)
    {
        // The click is refused, returning false, when the base check fails, an overlay is showing,
        // or a tutorial is due while no map tutorial is active.
        if (!base.OnClick(ignoreBlock))
        {
            return false;
        }
        if (Overlay.Instance.IsShowed)
        {
            return false;
        }
        if (CastleTutorialsManager.Instance.WillShowTutorial() && !CastleTutorialsManager.anyMapTutorialActive)
        {
            return false;
        }
        if (this.selectParticles != null)
        {
            this.selectParticles.SetActive(true);
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.clickOnLevel, 1f, 0f, null);
            // The particles and the click sound run only when selectParticles is assigned.
            // DeactivateParticles hides the particles again after 2 seconds.
            base.Invoke("DeactivateParticles", 2f);
        }
        LevelButton.selectedLevelIndex = new Level.LevelIndex(this.number, this.branch);
        // Invoke takes the method name as a string, so renaming SelectLevel or ComingSoon would
        // silently stop the delayed call.
        string methodName = (this.number != 0) ? "SelectLevel" : "ComingSoon";
        base.Invoke(methodName, .3f);
        return true;
    }

    protected virtual void DeactivateParticles()
    {
        this.selectParticles.SetActive(false);
    }

    public void SelectLevel()
    {
        // Every selection is broadcast. Only the FTUE preview log is skipped, for level 1 of
        // branch 0 and levels 1 and 2 of branch 5.
        Messenger.Broadcast("LevelSelected", LevelButton.selectedLevelIndex);
        LevelData level = Level.Instance.GetLevel(LevelButton.selectedLevelIndex.Number, LevelButton.selectedLevelIndex.Branch);
        if (LevelButton.selectedLevelIndex.Number == 1 && LevelButton.selectedLevelIndex.Branch == 0)
        {
            return;
        }
        if (LevelButton.selectedLevelIndex.Branch == 5 && (LevelButton.selectedLevelIndex.Number == 1 || LevelButton.selectedLevelIndex.Number == 2))
        {
            return;
        }
        FTUELogsManager.Instance.LogFTUE("_preview_displayed", level);
    }

    public void ComingSoon()
    {
        ((MapUIController) UIController.Instance).ComingSoonClicked();
    }

    protected override void UpdateTransform()
    {
        if (this.branch > 0)
        {
            // InverseLerp(110, 100, d) gives 0 at a distance of 110 or more and 1 at 100 or less.
            // For example, a distance of 105 gives t = 0.5 and a scale of _defaultScale × 0.475,
            // so the marker shrinks to nothing beyond 110.
            float t = Mathf.InverseLerp(110f, 100f, Vector3.Distance(base.transform.position, Camera.main.transform.position));
            float maxScaleFactor = 0.95000005f;
            base.transform.localScale = this._defaultScale * maxScaleFactor * t;
            if (this.pivot != null)
            {
                // The pivot takes the direction of the main camera's parent, not the camera
                // itself, so Camera.main needs a parent here.
                this.pivot.forward = Camera.main.transform.parent.forward;
            }
        }
        else
        {
            base.UpdateTransform();
        }
    }

    private void ConfigureNumber()
    {
        // If any of the five digit renderers is unassigned, no digits are set at all.
        if ((((this.digitOX == null || this.digitXO == null) || this.digitOOX == null) || this.digitOXO == null) || this.digitXOO == null)
        {
            return;
        }
        // Zero-padded to three characters, so 7 becomes "007" and 42 becomes "042". Each character
        // is then parsed to 0–9 and used as an index into numbers.
        string digits = this.number.ToString("000");
        if (this.number >= 100)
        {
            this.digitXOO.gameObject.SetActive(true);
            this.digitOXO.gameObject.SetActive(true);
            this.digitOOX.gameObject.SetActive(true);
            this.digitXOO.sprite = this.numbers[int.Parse(digits[0].ToString())];
            this.digitOXO.sprite = this.numbers[int.Parse(digits[1].ToString())];
            this.digitOOX.sprite = this.numbers[int.Parse(digits[2].ToString())];
            this.digitXO.gameObject.SetActive(false);
            this.digitOX.gameObject.SetActive(false);
        }
        else if (this.number >= 10)
        {
            this.digitXOO.gameObject.SetActive(false);
            this.digitOXO.gameObject.SetActive(false);
            this.digitOOX.gameObject.SetActive(false);
            // Two-digit numbers use their own pair of renderers and take the last two characters.
            // For example, 42 uses '4' and '2'.
            this.digitXO.gameObject.SetActive(true);
            this.digitOX.gameObject.SetActive(true);
            this.digitXO.sprite = this.numbers[int.Parse(digits[1].ToString())];
            this.digitOX.sprite = this.numbers[int.Parse(digits[2].ToString())];
        }
        else
        {
            this.digitXOO.gameObject.SetActive(false);
            this.digitOXO.gameObject.SetActive(true);
            // A single digit goes in the middle renderer, and number 0 shows questionMark there
            // instead.
            this.digitOXO.sprite = (this.number != 0) ? this.numbers[int.Parse(digits[2].ToString())] : this.questionMark;
            this.digitOOX.gameObject.SetActive(false);
            this.digitXO.gameObject.SetActive(false);
            this.digitOX.gameObject.SetActive(false);
        }
    }

    public static void InitAllActiveLevelButtons()
    {
        // By default FindObjectsOfType returns only active objects, so inactive buttons are not
        // refreshed.
        LevelButton[] levelButtons = UnityEngine.Object.FindObjectsOfType<LevelButton>();
        for (int i = 0; i < levelButtons.Length; i++)
        {
            LevelButton levelButton = levelButtons[i];
            levelButton.Init();
        }
    }
}
