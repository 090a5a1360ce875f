/*
 * Drives the landscape end-of-level popover: on a win it counts the score up and lights stars at
 * the level's thresholds, and on a loss it shows the lose panel with continue and retry. A second
 * mode opens on the "ShowMoreBallsPopUp" message. It lets the player pick a ball pack, prices it
 * through InAppsManager with a discount gated by BusinessRules, and after a virtual-coin purchase
 * broadcasts "CloseMoreBallsPopUp" with the chosen count. On quality level LOWEST, the Animator
 * transitions are replaced by a short CanvasGroup fade coroutine. Init registers the message
 * listeners and OnDestroy removes them, while several boolean flags stop repeated shows, clicks
 * and purchases.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ElmeNex;
using TMPro;
using DG.Tweening;

/// <summary>
/// Extends LevelPopover and fills and toggles the shared fields it inherits, such as the stars,
/// ribbon, backgrounds, leaderboard and _animator.
/// </summary>
public class LevelPopoverLandscape : LevelPopover
{
    public Button continueButton;
    public Button retryButton;
    public Button buyBallsButton;
    public Button closeContinueButton;

    public Text continueText;
    public Text winMessage;
    public Text loseMessage;
    public GameObject continueMessage;
    public Text bonusLabel;
    public Text normalLabel;

    public TextMeshProUGUI destinationScore;
    public TextMeshProUGUI mainScore;
    public TextMeshProUGUI bonusScoreCounter;

    public Text numBalls;
    public Text cost;

    public GameObject goalsLeft;
    public GameObject snowgiesRender;

    public GameObject closeParticles;
    public GameObject retryParticles;
    public GameObject continueParticles;

    /// <summary>
    /// Easing curve sampled from 0 to 1 inside each star segment of the score count-up in
    /// CalculateAdjustedScore; its output scales that segment's score span.
    /// </summary>
    public AnimationCurve starFillCurve;

    public GameObject selectBalls;

    public GameObject ornaments;
    public GameObject replayKitButton;

    public ContinueBallsDeal continueDeal;
    public Text continueDiscount;
    public Text continueNormalPrice;

    /// <summary>
    /// Read by SidePanelSlides to decide whether the leaderboard animation starts; NonSerialized
    /// keeps Unity from saving it with the scene.
    /// </summary>
    [System.NonSerialized]
    public bool animateHighscores = false;

    private Animator _snowgiesAnimator;
    /// <summary>
    /// Set by Buy and cleared by both purchase callbacks, so a Buy made while a store request is
    /// pending only logs a warning.
    /// </summary>
    private bool _purchaseInProgress;
    private bool _counterInProgress;
    /// <summary>
    /// Set by the first Show and never cleared in this class, so any later Show call on the same
    /// instance returns at once.
    /// </summary>
    private bool _alreadyShown;

    /// <summary>
    /// Product key for the selected ball pack, built as "continueMoreBalls" plus 3, 5 or 1, then
    /// "_" and ballAttempts. It is used for pricing, offer conditions, the purchase and the close
    /// broadcast.
    /// </summary>
    private string selectedVirtualInApp;

    /// <summary>
    /// Cached first child of the object tagged "FakeCoins". It is looked up lazily and is active
    /// only while the more-balls mode is open, which is how Update picks the close action for
    /// Escape.
    /// </summary>
    private GameObject fakeCoins = null;

    /// <summary>
    /// Lock shared between buying and declining: whichever of BuyBallsButtonClicked and
    /// CloseContinueButtonClicked sets it first makes the other return. OnShowMoreBallsPopUp and
    /// PurchaseCanceled reset it.
    /// </summary>
    private bool moreBallsExclusive = false;

    /// <summary>
    /// Stops Buy from starting a second purchase until PurchaseCanceled or OnShowMoreBallsPopUp
    /// clears it.
    /// </summary>
    private bool buyButtonAlreadyClicked = false;

    /// <summary>
    /// Tilt in degrees for the outer stars: star1 leans +11.15, star3 leans -11.15 and star2 stays
    /// upright.
    /// </summary>
    private const float _starRotation = 11.15f;
    /// <summary>
    /// Continue counter from 1 to 6, appended to the product key so each successive continue uses
    /// its own product. ContinueMoreBalls raises it after every purchase.
    /// </summary>
    private int ballAttempts = 1;

    protected override void Update()
    {
        // Escape acts only while the loading alert is hidden. If another popup is overlaid, the
        // press only clears popUpOverlayed, so it does not close this popover.
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            if (!LevelPopover.popUpOverlayed) {
                if (fakeCoins == null) {
                    fakeCoins = GameObject.FindWithTag("FakeCoins").transform.GetChild(0).gameObject;
                }
                // While the more-balls coins are visible, Escape declines the continue offer;
                // otherwise it closes the level-finished popover.
                if (fakeCoins != null) {
                    if (fakeCoins.activeSelf) {
                        Invoke("CloseContinueButtonClicked", 0.5f); // needed to call this with delay on Android (nothing happens with a direct call)
                    } else {
                        CloseButtonClicked();
                    }
                }
            }
            else {
                LevelPopover.popUpOverlayed = false;
            }

        }
    }


    /// <summary>
    /// Guarded by the base class's initialized flag. The listeners added here are removed in
    /// OnDestroy, so the two must stay paired.
    /// </summary>
    public override void Init() {
        if (initialized)
            return;
        
        base.Init();

        // Branch -2 levels get no title and no ornaments. A positive branch is titled with the
        // "bonus" string and any other branch with "level", followed by the level number.
        levelName.text = (Level.Instance.SelectedLevel.branch == -2 ? string.Empty : ((Level.Instance.SelectedLevel.branch > 0 ? Localization.Instance.Get("bonus") : Localization.Instance.Get("level")) + " " + Level.Instance.GetSelectedLevelNumber()));
        ornaments.SetActive(Level.Instance.SelectedLevel.branch == -2 ? false : true);

        // The snowgies Animator sits on the first child of snowgiesRender's first child. Changing
        // that hierarchy breaks this lookup and every later use of _snowgiesAnimator.
        _snowgiesAnimator = snowgiesRender.transform.GetChild(0).GetChild(0).GetComponent<Animator>();
        
        Messenger.AddListener("ShowMoreBallsPopUp", OnShowMoreBallsPopUp);
        Messenger.AddListener("MoreBallsChanged", OnMoreBallsChanged);
    }

    protected override void OnDestroy()
    {
        // Stops any fill loop sound still playing, because the count-up coroutine ends with the
        // object and its own stop call would never run.
        base.OnDestroy();
        if (SoundManager.Instance != null) {
            SoundManager.Instance.StopFxLoopSound();
        }
        Messenger.RemoveListener("ShowMoreBallsPopUp", OnShowMoreBallsPopUp);
        Messenger.RemoveListener("MoreBallsChanged", OnMoreBallsChanged);
    }

    protected override void OnAnimationEnded(Animator animator, AnimatorStateInfo stateInfo)
    {
        // Reacts only when this popover's own Animator finishes. It disables that Animator, shows
        // the ribbon, hides the more-balls widgets and fake coins, and then deactivates the
        // popover.
        if (animator != null && _animator != null && animator == _animator) {
            _animator.enabled = false;
            if (ribbon != null) {
                ribbon.SetActive(true);
            }
            if (closeContinueButton != null) {
                closeContinueButton.gameObject.SetActive(false);
            }
            if (continueMessage != null) {
                continueMessage.SetActive(false);
            }
            if (goalsLeft != null) {
                goalsLeft.gameObject.SetActive(false);
            }
            if (buyBallsButton != null) {
                buyBallsButton.gameObject.SetActive(false);
            }
            // This lookup checks for a missing holder and for a holder with no children before
            // taking child 0.
            if (fakeCoins == null) {
                GameObject coinsHolder = GameObject.FindWithTag("FakeCoins");
                if (coinsHolder != null && coinsHolder.transform.childCount > 0) {
                    fakeCoins = coinsHolder.transform.GetChild(0).gameObject;
                }
            }
            if (fakeCoins != null) {
                fakeCoins.SetActive(false);
            }
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Switches the popover into the more-balls offer: clears the click locks, applies the skin,
    /// shows the selector and fake coins, selects and prices the default pack, then animates in, or
    /// fades in on LOWEST.
    /// </summary>
    private void OnShowMoreBallsPopUp() {
        moreBallsExclusive = false;
        GameController.instance.extraBallsShown = true;
        // Bonus levels (positive branch) load the top art from Resources by name with "_left" and
        // "_right" suffixes and draw it unsliced. Other levels use the serialized sprite drawn
        // sliced. Show repeats this same block.
        if (Level.Instance.SelectedLevel.branch > 0) {
            if (!string.IsNullOrEmpty(backgroundTopSummerSprite)) {
                backgroundTopLeft.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Summer/" + backgroundTopSummerSprite + "_left");
                backgroundTopLeft.type = Image.Type.Simple;
                backgroundTopRight.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Summer/" + backgroundTopSummerSprite + "_right");
                backgroundTopRight.type = Image.Type.Simple;
            }
            if (backgroundSummer != null) {
                background.sprite = backgroundSummer;
                background.type = Image.Type.Simple;
                backgroundEffect.gameObject.SetActive(false);
            }
            if (snowHeapSummer != null) {
                snowHeap.sprite = snowHeapSummer;
            }
            ribbonImage.color = ribbonSummerColor;
            if (starEmptySummer != null) {
                starEmpty1.sprite = starEmptySummer;
                starEmpty2.sprite = starEmptySummer;
                starEmpty3.sprite = starEmptySummer;
            }
        }
        else {
            if (backgroundTopNormal != null) {
                backgroundTopLeft.sprite = backgroundTopNormal;
                backgroundTopLeft.type = Image.Type.Sliced;
                backgroundTopRight.sprite = backgroundTopNormal;
                backgroundTopRight.type = Image.Type.Sliced;
            }
            ribbonImage.color = ribbonColor;
            if (backgroundNormal != null && background != null) {
                background.sprite = backgroundNormal;
                background.type = Image.Type.Sliced;
                backgroundEffect.gameObject.SetActive(true);
            }
            if (snowHeapNormal != null) {
                snowHeap.sprite = snowHeapNormal;
            }
            if (starEmptyNormal != null) {
                starEmpty1.sprite = starEmptyNormal;
                starEmpty2.sprite = starEmptyNormal;
                starEmpty3.sprite = starEmptyNormal;
            }
        }
        buyButtonAlreadyClicked = false;
        gameObject.SetActive(true);
        numBalls.text = "+3";
        ribbon.SetActive(false);
        frameTopFill.SetActive(false);
        closeContinueButton.gameObject.SetActive(true);
        continueMessage.SetActive(true);
        buyBallsButton.gameObject.SetActive(true);
        buyBallsButton.interactable = true;
        if (fakeCoins == null) {
            fakeCoins = GameObject.FindWithTag("FakeCoins").transform.GetChild(0).gameObject;
        }
        if (fakeCoins != null) {
            fakeCoins.SetActive(true);
        }
        selectBalls.SetActive(true);

        // The selector is reset before the product key is built, so the key and the selector agree
        // on the default pack.
        var selector = selectBalls.GetComponent<BuyBallsSelector>();
        selector.Reset();

        selectedVirtualInApp = "continueMoreBalls3_" + ballAttempts.ToString(); // Default selection is to buy-select the middle one.
        selector.SetFireballSprite(selectedVirtualInApp);

        if (cost != null) {
            // Fetched with the discount flag set; CheckContinueBallsDeal compares it with the
            // undiscounted price. cost.text is written first because AnimateMoreBallsCost parses
            // it as its starting value.
            int price = InAppsManager.Instance.GetVirtualInAppPrice(selectedVirtualInApp, true);
            cost.text = price.ToString();
            CheckContinueBallsDeal(price);
        }
        goalsLeft.SetActive(true);
        // Shows the remaining goals from the static GoalContainer.currentStatus.
        goalsLeft.GetComponentInChildren<GoalContainer>().SetGoal(GoalContainer.currentStatus);
        Overlay.Instance.Show();

        // Above LOWEST the Animator plays the entrance. On LOWEST the leaderboard's parent is
        // hidden and the popover fades in over 0.15 s without the snowgies.
        if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST) {
            _animator.enabled = true;
            CheckShowHighscores();
            _animator.Play(Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST ? "Show" : "ShowMoreBalls");
        }
        else {
            _animator.enabled = false;
            leaderboard.transform.parent.gameObject.SetActive(false);
            StartCoroutine(FadePopover(0f, 1f, false));
        }
    }

    public void Show(bool levelWon, int numStars, LoseType loseType, bool bonus = false)
    {
        // Runs at most once per instance. A win sets up the stars and counts the score up, or sets
        // it directly on LOWEST; a loss shows the lose panel. Both then load the leaderboard and
        // handle a finished replay recording.
        if (_alreadyShown)
            return;

        _alreadyShown = true;
        if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST) {
            // The panel starts flattened on Y so the animated entrance can grow it. On LOWEST the
            // Animator is not used, so the scale is left as it is.
            panelParent.transform.localScale = new Vector3(1, 0, 1);
        }
        gameObject.SetActive(true);
        if (Level.Instance.SelectedLevel.branch > 0) {
            if (!string.IsNullOrEmpty(backgroundTopSummerSprite)) {
                backgroundTopLeft.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Summer/" + backgroundTopSummerSprite + "_left");
                backgroundTopLeft.type = Image.Type.Simple;
                backgroundTopRight.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Summer/" + backgroundTopSummerSprite + "_right");
                backgroundTopRight.type = Image.Type.Simple;
            }
            if (backgroundSummer != null) {
                background.sprite = backgroundSummer;
                background.type = Image.Type.Simple;
                backgroundEffect.gameObject.SetActive(false);
            }
            if (snowHeapSummer != null) {
                snowHeap.sprite = snowHeapSummer;
            }
            ribbonImage.color = ribbonSummerColor;
            if (starEmptySummer != null) {
                starEmpty1.sprite = starEmptySummer;
                starEmpty2.sprite = starEmptySummer;
                starEmpty3.sprite = starEmptySummer;
            }
        }
        else {
            if (backgroundTopNormal != null) {
                backgroundTopLeft.sprite = backgroundTopNormal;
                backgroundTopLeft.type = Image.Type.Sliced;
                backgroundTopRight.sprite = backgroundTopNormal;
                backgroundTopRight.type = Image.Type.Sliced;
            }
            ribbonImage.color = ribbonColor;
            if (backgroundNormal != null && background != null) {
                background.sprite = backgroundNormal;
                background.type = Image.Type.Sliced;
                backgroundEffect.gameObject.SetActive(true);
            }
            if (snowHeapNormal != null) {
                snowHeap.sprite = snowHeapNormal;
            }
            if (starEmptyNormal != null) {
                starEmpty1.sprite = starEmptyNormal;
                starEmpty2.sprite = starEmptyNormal;
                starEmpty3.sprite = starEmptyNormal;
            }
        }
        if (levelWon) {
            showPlayAnimator = true;
            star1.transform.rotation = Quaternion.Euler(0, 0, _starRotation);
            star2.transform.rotation = Quaternion.Euler(0, 0, 0);
            star3.transform.rotation = Quaternion.Euler(0, 0, -_starRotation);
            selectBalls.SetActive(false);
            destinationScore.transform.parent.gameObject.SetActive(true);
            continueText.text = Localization.Instance.Get("to_continue");
            continueButton.gameObject.SetActive(true);
            // Branch -2 levels never show the retry button.
            if (Level.Instance.SelectedLevel.branch != -2) {
                retryButton.gameObject.SetActive(true);
            }
            winMessage.gameObject.SetActive(true);
            winMessage.text = Localization.Instance.Get(Level.Instance.GetWinDescription(numStars));
            // Star images come from each star's child 0 and particle objects from child 1.
            // CheckStars relies on these fields, so it only works after this win setup has run.
            star1img = star1.transform.GetChild(0).GetComponent<Image>();
            star2img = star2.transform.GetChild(0).GetComponent<Image>();
            star3img = star3.transform.GetChild(0).GetComponent<Image>();
            // All three stars start hidden; CheckStars reveals each one as the displayed score
            // reaches its threshold.
            star1img.enabled = false;
            star2img.enabled = false;
            star3img.enabled = false;
            star1particles = star1.transform.GetChild(1).gameObject;
            star2particles = star2.transform.GetChild(1).gameObject;
            star3particles = star3.transform.GetChild(1).gameObject;

            if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST) {
                if (GameController.instance != null) {
                    // With a bonus, the normal label is hidden and the bonus label and counter
                    // stay. Without one, the bonus label is hidden and the counter is emptied.
                    if (GameController.instance.scoreManager.bonusScore != 0) {
                        StartCoroutine(ShowScore(GameController.instance.scoreManager.Score, GameController.instance.scoreManager.bonusScore));
                        normalLabel.gameObject.SetActive(false);
                    }
                    else {
                        StartCoroutine(ShowScore(GameController.instance.scoreManager.Score, 0));
                        bonusLabel.gameObject.SetActive(false);
                        bonusScoreCounter.text = string.Empty;
                    }
                }
            }
            else {
                // On LOWEST the final score is written at once, moved into its slot by
                // TransferScore and the stars are set immediately, with no count-up.
                mainScore.text = GameController.instance.scoreManager.Score.ToString();
                TransferScore();
                CheckStars(GameController.instance.scoreManager.Score);

                _animator.enabled = false;

                if (CheckShowHighscores()) {
                    // When highscores show, child 1 of panelParent and the ribbon shift to x =
                    // -200. Otherwise both are centred at x = 0, and the leaderboard object
                    // follows the same choice.
                    Vector2 pos = (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition;
                    pos.x = -200;
                    (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition = pos;

                    pos = (ribbon.transform as RectTransform).anchoredPosition;
                    pos.x = -200;
                    (ribbon.transform as RectTransform).anchoredPosition = pos;
                    leaderboardGO.SetActive(true);
                } else {
                    Vector2 pos = (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition;
                    pos.x = 0f;
                    (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition = pos;

                    pos = (ribbon.transform as RectTransform).anchoredPosition;
                    pos.x = 0f;
                    (ribbon.transform as RectTransform).anchoredPosition = pos;
                    leaderboardGO.SetActive(false);
                }
                ribbonImage.transform.localScale = Vector3.one;
                buyBallsButton.gameObject.SetActive(false);
                continueMessage.gameObject.SetActive(false);
                ribbon.SetActive(true);
                goalsLeft.gameObject.SetActive(false);
                closeContinueButton.gameObject.SetActive(false);

                // Fades in over 0.15 s with the snowgies shown frozen on the first frame of
                // "Continue".
                StartCoroutine(FadePopover(0f, 1f));
            }
        }
        else {
            // The lose text comes from a localization key chosen by the lose type.
            loseMessage.text = Localization.Instance.Get(Level.Instance.GetLoseDescription(loseType));
            ShowLosePanel();
        }

        leaderboard.LoadEndLevelLeaderboard();
        
        inviteButton.gameObject.SetActive(false);
        if (GameController.instance.recording) {
            // While a replay is being recorded, the snowgies move 62 units up and shrink to 90% on
            // a win. The replay button is then shown and the recording stopped.
            snowgiesRender.transform.localPosition = new Vector3(snowgiesRender.transform.localPosition.x, snowgiesRender.transform.localPosition.y + 62, snowgiesRender.transform.localPosition.z);
            if (levelWon) {
                snowgiesRender.transform.localScale = Vector3.one * 0.9f;
            }
            replayKitButton.SetActive(true);
            GameController.instance.replayKitController.StopRecording();

            // The replay tutorial appears only while the "ReplayKitTutorial" PlayerPrefs key is 0,
            // and the key is then set to 1. Its delay is 2.3 s after a win and 1 s after a loss.
            int recorderShown = PlayerPrefs.GetInt("ReplayKitTutorial", 0);
            if (recorderShown == 0) {
                (UIController.Instance as GameUIController).ShowReplayKitTutorialPopover(levelWon ? 2.3f : 1f);
                PlayerPrefs.SetInt("ReplayKitTutorial", 1);
            }
        }
    }

    /// <summary>
    /// Lerps the CanvasGroup alpha over a fixed 0.15 s and calls SetScrollPosition every frame; at
    /// 60 fps that is about 9 frames. Ending at alpha 0 deactivates the popover.
    /// </summary>
    private IEnumerator FadePopover(float fromAlpha, float toAlpha, bool showSnowgies = true, bool gameWon = true)
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = fromAlpha;
        
        float elapsedTime = 0f;
        // Starts as true when showSnowgies is false, which turns off the block below. Otherwise,
        // after 0.1 s, the snowgies play "Continue" on a win or "LoseLoop" on a loss, frozen with
        // speed 0.
        bool snowgiesShowed = !showSnowgies;
        while (elapsedTime < 0.15f) {
            SetScrollPosition();
            canvasGroup.alpha = Mathf.Lerp(fromAlpha, toAlpha, elapsedTime / 0.15f);
            elapsedTime += Time.deltaTime;
            if (!snowgiesShowed && elapsedTime > 0.1f) {
                _snowgiesAnimator.gameObject.SetActive(true);
                _snowgiesAnimator.Play(gameWon ? "Continue": "LoseLoop");
                _snowgiesAnimator.speed = 0;
                snowgiesShowed = true;
            }
            yield return null;
        }
        // The last loop step uses an elapsed time below 0.15, so alpha falls short of the target;
        // it is set exactly here.
        canvasGroup.alpha = toAlpha;
        if (toAlpha == 0f) {
            gameObject.SetActive(false);
        }
    }

    public void ShowWinPanel()
    {
        // Hides the snowgies and fires the Animator's "Show" trigger. Level 105 uses the
        // "continue" label instead of "to_continue", and the leaderboard content returns to the
        // origin.
        _animator.enabled = true;
        _snowgiesAnimator.gameObject.SetActive(false);
        CheckShowHighscores();
        _animator.SetTrigger("Show");
        if (Level.Instance.GetSelectedLevelNumber() == 105) {
            continueText.text = Localization.Instance.Get("continue");
        }
        leaderboard.content.localPosition = Vector3.zero;
    }

    public void PlayWinContinueAnimation()
    {
        // The "Win" clip and the "Win" quality benchmark start only when the game mode reports a
        // win; otherwise the snowgies stay hidden.
        if (_snowgiesAnimator != null) {
            if (GameMode.GameWon()) {
                _snowgiesAnimator.gameObject.SetActive(true);
                _snowgiesAnimator.Play("Win");
                QualityBenchmark.Instance.StartBenchmark("Win");
            }
            else {
                _snowgiesAnimator.gameObject.SetActive(false);
            }
        }
    }

    public void TransferScore()
    {
        // Clones the score text into the destination slot and destroys the original, so mainScore
        // points to the clone from then on. The clone stretches over fixed anchors (x from 0.28 to
        // 0.74, y from 0 to 0.61) with zero offsets. Runs only on a win.
        if (!GameMode.GameWon())
            return;
        
        GameObject originalScore = mainScore.gameObject;
        mainScore = Instantiate(originalScore).GetComponent<TextMeshProUGUI>();
        mainScore.transform.position = destinationScore.transform.position;
        // worldPositionStays is true, so the world position placed on the line above survives the
        // reparenting.
        mainScore.transform.SetParent(destinationScore.transform.parent, true);
        mainScore.transform.localScale = Vector3.one;
        mainScore.rectTransform.anchorMin = new Vector2(0.28f, 0);
        mainScore.rectTransform.anchorMax = new Vector2(0.74f, 0.61f);
        mainScore.rectTransform.offsetMin = Vector2.zero;
        mainScore.rectTransform.offsetMax = Vector2.zero;
        Destroy(originalScore);
    }

    public void ShowLosePanel()
    {
        // Shows continue and goals and hides the pack selector. Above LOWEST the snowgies play
        // "Lose" and the Animator enters. On LOWEST the more-balls widgets are hidden and the
        // popover fades in from alpha 0.
        _animator.enabled = true;
        continueButton.gameObject.SetActive(true);
        selectBalls.SetActive(false);
        goalsLeft.SetActive(true);
        _snowgiesAnimator.gameObject.SetActive(true);
        if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST)
        {
            _snowgiesAnimator.Play("Lose");
            CheckShowHighscores();
            _animator.SetTrigger("Show");
        }
        else {
            _animator.enabled = false;
            GetComponent<CanvasGroup>().alpha = 0f;
            if (CheckShowHighscores()) {
                Vector2 pos = (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition;
                pos.x = -200;
                (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition = pos;
                
                pos = (ribbon.transform as RectTransform).anchoredPosition;
                pos.x = -200;

                leaderboard.transform.parent.gameObject.SetActive(true);
            } else {
                Vector2 pos = (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition;
                pos.x = 0f;
                (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition = pos;

                pos = (ribbon.transform as RectTransform).anchoredPosition;
                pos.x = 0f;
                
                leaderboard.transform.parent.gameObject.SetActive(false);
            }
            
            buyBallsButton.gameObject.SetActive(false);
            continueMessage.SetActive(false);
            closeContinueButton.gameObject.SetActive(false);

            loseMessage.gameObject.SetActive(true);
            StartCoroutine(FadePopover(0f, 1f, gameWon: false));
        }
        // The continue button is relabelled "try_again" on both quality paths.
        continueText.text = Localization.Instance.Get("try_again");
    }
    
    /// <summary>
    /// Maps elapsed time to a displayed score. Three star segments are each eased by starFillCurve
    /// between thresholds capped at finalScore, then a linear tail runs from star3 to finalScore.
    /// Example: thresholds 500/1000/1500, final 2000, duration 2.4 give segments of about 0.686 s
    /// each, and the tail rises 1500 to 2000 over the last 0.343 s.
    /// </summary>
    private int CalculateAdjustedScore(int finalScore, int bonusScore, float elapsedTime, float duration)
    {
        float currentScore = finalScore;
        float star1 = Mathf.Min(finalScore, Level.Instance.SelectedLevel.scores[0]);
        float star2 = Mathf.Min(finalScore, Level.Instance.SelectedLevel.scores[1]);
        float star3 = Mathf.Min(finalScore, Level.Instance.SelectedLevel.scores[2]);
        // Eases the overshoot above the three-star threshold: e.g. final 2000 with star3 1000
        // gives sqrt(0.5) ≈ 0.707, so easedTotal ≈ 2000 - 0.707 * 1000 ≈ 1293. A finalScore of 0
        // divides by zero here.
        float easedTotal = Mathf.Lerp(finalScore, star3, Mathf.Sqrt((finalScore - star3) / finalScore));
        // Each part is the time slice for one star segment. part2 and part3 subtract the earlier
        // slices so the three add up to star3 / easedTotal * duration.
        float part1 = star1 / easedTotal * duration;
        // If finalScore is below a threshold, later segments shrink. For final 800 with thresholds
        // 500/1000/1500, easedTotal is 800, part1 is 1.5 s, part2 is 0.9 s, part3 is 0 and there
        // is no tail.
        float part2 = star2 / easedTotal * duration - part1;
        float part3 = star3 / easedTotal * duration - part2 - part1;
        float totalAnimationTime = part1 + part2 + part3;
        // Elapsed time of 0 or less shows 0. Past the segments with no tail left, no branch
        // matches and finalScore is returned from its initial value.
        if (elapsedTime <= 0) {
            currentScore = 0;
        }
        else if (elapsedTime <= part1) {
            currentScore = starFillCurve.Evaluate(elapsedTime / part1) * star1;
        }
        else if (elapsedTime <= part1 + part2) {
            currentScore = starFillCurve.Evaluate((elapsedTime - part1) / part2) * (star2 - star1) + star1;
        }
        else if (elapsedTime <= totalAnimationTime) {
            currentScore = starFillCurve.Evaluate((elapsedTime - part2 - part1) / part3) * (star3 - star2) + star2;
        }
        else if (duration > totalAnimationTime) {
            currentScore = star3 + (finalScore - star3) * (elapsedTime - totalAnimationTime) / (duration - totalAnimationTime);
        }

        return (int) currentScore;
    }

    /// <summary>
    /// Fires "Bonus" or "NonBonus", shows the bonus as "+N" and waits 1 s. It then counts the base
    /// score, score minus bonusScore, along the full-score curve but stops at the base share of
    /// duration, freezing the Animator after 1.2 s. With a bonus it pauses again, then finishes the
    /// curve.
    /// </summary>
    private IEnumerator ShowScore(int score, int bonusScore)
    {
        _animator.enabled = true;
        if (bonusScore != 0) {
            _animator.SetTrigger("Bonus");
        }
        else {
            _animator.SetTrigger("NonBonus");
        }
        mainScore.text = string.Empty;
        bonusScoreCounter.text = "+" + bonusScore.ToString();
        yield return new WaitForSeconds(1f);
        GameController.instance.scoreManager.scoreContainer.SetScore(score - bonusScore);
        SoundManager.Instance.PlayFxLoopSound(SoundManager.Instance.fillingScore);
        float duration = 2.4f; // Total time of the fill animation (unextimable) * 2 (slow/fast animationspeed)
        float startTime = Time.time;
        int nextScoreStep = 0;
        // The pass lasts the base share of duration. For example, score 2000 with bonus 500 runs
        // 2.4 * 1500 / 2000 = 1.8 s.
        while (Time.time - startTime < duration * (score - bonusScore) / score) {
            nextScoreStep = CalculateAdjustedScore(score, bonusScore, Time.time - startTime, duration);
            mainScore.text = nextScoreStep.ToString();
            CheckStars(nextScoreStep);
            if (Time.time - startTime > 1.2f) { // roughly half animation-time
                _animator.speed = 0f;
            }
            yield return null;
        }
        mainScore.text = (score - bonusScore).ToString();
        SoundManager.Instance.StopFxLoopSound();
        if (bonusScore != 0) {
            _animator.speed = 0f;
            float waitTime = 1f;
            yield return new WaitForSeconds(waitTime);
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.bonusScoreAppear, 1f, 0f, null);
            SoundManager.Instance.PlayFxLoopSound(SoundManager.Instance.fillingScore);
            GameController.instance.scoreManager.scoreContainer.SetScore(score);
            // The 1 s pause is subtracted from the clock, so this pass resumes the curve at about
            // 1.8 s in the example above and runs until 2.4 s rather than starting again from
            // zero.
            while (Time.time - startTime - waitTime < duration) {
                nextScoreStep = CalculateAdjustedScore(score, bonusScore, Time.time - startTime - waitTime, duration);
                // The counter shows the bonus still to be added, which is score minus the
                // displayed value, and it empties once the display reaches the full score.
                if (score - nextScoreStep > 0) {
                    bonusScoreCounter.text = "+" + (score - nextScoreStep).ToString();
                }
                else {
                    bonusScoreCounter.text = string.Empty;
                }
                mainScore.text = nextScoreStep.ToString();
                CheckStars(nextScoreStep);
                yield return null;
            }
            bonusLabel.text = string.Empty;
            bonusScoreCounter.text = string.Empty;
            SoundManager.Instance.StopFxLoopSound();
        }
        // Final state is set exactly, whatever the last frame showed, and the Animator resumes at
        // normal speed.
        CheckStars(score);
        _animator.speed = 1f;
        mainScore.text = score.ToString();
    }

    private void CheckStars(int score)
    {
        // Checks thresholds 3, 2 and 1 against scores[2], [1] and [0]. Particles and the star
        // sound fire once per star, since activeSelf blocks repeats, and never on LOWEST. This
        // method is called every frame of the count-up.
        if (score >= Level.Instance.SelectedLevel.scores[2])
        {
            star3img.enabled = true;
            if (!star3particles.activeSelf && Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST) {
                star3particles.SetActive(true);
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.starCollectedPopover[2], 1f, 0f, null);
            }
        }
        if (score >= Level.Instance.SelectedLevel.scores[1])
        {
            star2img.enabled = true;
            if (!star2particles.activeSelf && Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST) {
                star2particles.SetActive(true);
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.starCollectedPopover[1], 1f, 0f, null);
            }
        }
        if (score >= Level.Instance.SelectedLevel.scores[0])
        {
            star1img.enabled = true;
            if (!star1particles.activeSelf && Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST) {
                star1particles.SetActive(true);
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.starCollectedPopover[0], 1f, 0f, null);
            }
        }

        // Moving the ribbon image to first sibling makes UGUI draw it before, and so behind, its
        // siblings.
        ribbonImage.transform.SetAsFirstSibling();
    }

    private void ContinueMoreBalls()
    {
        // After a successful purchase it hides the overlay and the popover, using a fade-out on
        // LOWEST. It maps the selector position to balls (1 gives 3, 0 gives 5, anything else
        // gives 1), broadcasts, logs analytics and advances ballAttempts.
        Overlay.Instance.Hide();
        if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST) {
            Hide();
        }
        else {
            StartCoroutine(FadePopover(1f, 0f));
        }

        BuyBallsSelector selector = selectBalls.GetComponent<BuyBallsSelector>();
        int ballsNumber;
        if (selector.currentPosition == 1) {
            ballsNumber = 3;
        }
        else if (selector.currentPosition == 0) {
            ballsNumber = 5;
        }
        else {
            ballsNumber = 1;
        }

        // The product key is sent only if AppConfig's ContinuesBoosters contains it; otherwise an
        // empty string is sent.
        Messenger.Broadcast<bool, int, string>("CloseMoreBallsPopUp", true, ballsNumber, 
            Singleton<AppConfig>.Instance.ContinuesBoosters.ContainsKey(selectedVirtualInApp) ? selectedVirtualInApp : string.Empty);

        Singleton<AnalyticsManager>.Instance.GameAction(GameController.playWithSnowgies ? "snowgies" : "no_snowgies", 
            "soft_fail", 
            Mathf.Round(GameController.instance.gameMode.GetRemainingGoalsPercentage()).ToString(), 
            GameController.instance.powerupsUsed.ToString(), 
            Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(),
            string.Empty);

        Singleton<AnalyticsManager>.Instance.GameAction(GameController.playWithSnowgies ? "snowgies" : "no_snowgies", 
            "use_powerup", 
            "continueMoreBalls" + ballsNumber + "_" + ballAttempts.ToString(), 
            Mathf.Round(GameController.instance.gameMode.GetRemainingGoalsPercentage()).ToString(), 
            Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(),
            string.Empty);

        // From the sixth continue on, the key suffix stays "_6".
        ballAttempts = Mathf.Clamp(ballAttempts + 1, 1, 6);
    }

    private void OnMoreBallsChanged()
    {
        // Rebuilds the key with the same position mapping as ContinueMoreBalls and re-prices it.
        // cost.text is not written here; the animation moves it from the shown value to the new
        // price.
        var selector = selectBalls.GetComponent<BuyBallsSelector>();
        if (selector.currentPosition == 1) {
            selectedVirtualInApp = "continueMoreBalls3_" + ballAttempts.ToString();
        }
        else if (selector.currentPosition == 0) {
            selectedVirtualInApp = "continueMoreBalls5_" + ballAttempts.ToString();
        }
        else {
            selectedVirtualInApp = "continueMoreBalls1_" + ballAttempts.ToString();
        }
        selector.SetFireballSprite(selectedVirtualInApp);

        if (cost != null) {
            int reducedPrice = InAppsManager.Instance.GetVirtualInAppPrice(selectedVirtualInApp, true);
            CheckContinueBallsDeal(reducedPrice);
        }
    }

    private void CheckContinueBallsDeal(int reducedPrice)
    {
        // The deal badge shows only when the discounted price differs and the offer condition
        // passes with numLoses set to GameController Tries. Example: normal 100 and reduced 75
        // give "25%", the floor of (1 - 0.75) * 100. Otherwise the normal price is animated.
        var normalPrice = InAppsManager.Instance.GetVirtualInAppPrice(selectedVirtualInApp, false);
        var nextPrice = normalPrice;
        var costRect = cost.GetComponent<RectTransform>();
        if (normalPrice != reducedPrice) {
            string condition = InAppsManager.Instance.GetVirtualInAppOfferCondition(selectedVirtualInApp);
            var context = new Dictionary<string, int>();
            context["numLoses"] = GameController.instance.Tries;
            if (BusinessRules.Instance.CheckCondition(condition, context)) {
                continueNormalPrice.text = normalPrice.ToString();
                continueDiscount.text = string.Format("{0}%", Mathf.FloorToInt(((1f - (float)reducedPrice / normalPrice) * 100)));
                continueDeal.SetActive(1f);
                nextPrice = reducedPrice;
                // While the normal price is shown beside it, the cost label shifts 20 units right;
                // otherwise it sits at the origin.
                costRect.anchoredPosition = new Vector2(20f, 0f);
                continueNormalPrice.gameObject.SetActive(true);
            }
            else {
                continueDeal.SetActive(0f);
                costRect.anchoredPosition = Vector2.zero;
                continueNormalPrice.gameObject.SetActive(false);
            }
        }
        else {
            continueDeal.SetActive(0f);
            costRect.anchoredPosition = Vector2.zero;
            continueNormalPrice.gameObject.SetActive(false);
        }
        StartCoroutine(AnimateMoreBallsCost(nextPrice));
    }

    private IEnumerator AnimateMoreBallsCost(int target)
    {
        // Counts linearly from the current label value to the target over 0.2 s and then sets the
        // target exactly. cost.text must hold a plain integer, or int.Parse throws.
        var current = int.Parse(cost.text);
        var t = 0f;

        while (t < 0.2f) {
            cost.text = ((int)(current + (t / 0.2f) * (target - current))).ToString();
            t += Time.deltaTime;
            yield return null;
        }
        cost.text = target.ToString();
    }

    protected override bool CheckShowHighscores()
    {
        // Highscores are always off in this layout. The Animator bool is cleared, the
        // no-highscores close button is shown and the method returns false.
        _animator.SetBool("ShowHighscores", false);
        closeNoHighscoresButton.SetActive(true);
        return false;
    }

    public void Buy()
    {
        // The selector is locked even when the click is ignored. popUpOverlayed is set so an
        // Escape during the store flow only clears that flag. PurchaseDone or PurchaseCanceled
        // ends the request.
        selectBalls.GetComponent<BuyBallsSelector>().Interactable = false;
        if (buyButtonAlreadyClicked) {
            return;
        }
        buyButtonAlreadyClicked = true;
        if (!_purchaseInProgress) {
            _purchaseInProgress = true;
            InAppsManager.context = "post_game_store"; 
            LevelPopover.popUpOverlayed = true;
            string condition = InAppsManager.Instance.GetVirtualInAppOfferCondition(selectedVirtualInApp);
            var context = new Dictionary<string, int>();
            context["numLoses"] = GameController.instance.Tries;
            // The discount is applied to the purchase only if the offer condition passes, matching
            // the check used to show the deal badge.
            bool checkDiscount = BusinessRules.Instance.CheckCondition(condition, context);
            InAppsManager.Instance.BuyWithVirtualCoin(selectedVirtualInApp, PurchaseDone, PurchaseCanceled, true, checkDiscount);
        }
        else {
            Debug.LogWarning("Se está intentando comprar más bolas y hay una petición anterior no resuelta.");
        }
    }

    private void PurchaseDone(string virtualCoinInApp)
    {
        // moreBallsExclusive stays set here, so neither buy nor decline can fire again until the
        // next OnShowMoreBallsPopUp.
        _purchaseInProgress = false;
        buyBallsButton.interactable = false;
        ContinueMoreBalls();
        LevelPopover.popUpOverlayed = false;
    } 

    private void PurchaseCanceled()
    {
        // Releases every lock so the player can choose another pack or decline.
        buyButtonAlreadyClicked = false;
        _purchaseInProgress = false;
        selectBalls.GetComponent<BuyBallsSelector>().Interactable = true;
        LevelPopover.popUpOverlayed = false;
        moreBallsExclusive = false;
    }

    public void ContinueButtonClicked()
    {
        // Stops the score fill loop sound before handing control to GameUIController;
        // RetryButtonClicked and CloseButtonClicked do the same.
        SoundManager.Instance.StopFxLoopSound();
        (UIController.Instance as GameUIController).ContinueButtonClicked();
    }

    public void RetryButtonClicked()
    {
        SoundManager.Instance.StopFxLoopSound();
        (UIController.Instance as GameUIController).Retry();
    }

    public void BuyBallsButtonClicked()
    {
        // Affordability is checked before the exclusive lock. If the player is short of coins,
        // both actions of the confirmation message decline the offer through
        // CloseContinueButtonClicked.
        string condition = InAppsManager.Instance.GetVirtualInAppOfferCondition(selectedVirtualInApp);
        var context = new Dictionary<string, int>();
        context["numLoses"] = GameController.instance.Tries;
        bool checkDiscount = BusinessRules.Instance.CheckCondition(condition, context);
        int checkedPrice = InAppsManager.Instance.GetVirtualInAppPrice(selectedVirtualInApp, checkDiscount);
        if (checkedPrice > Singleton<SaveManager>.Instance.User.Coins) {
            Messenger.Broadcast<string, System.Action, System.Action>("ShowConfirmationMessage", Localization.Instance.Get("purchase_unsuccessful"), 
                () => {
                    CloseContinueButtonClicked();
                }, () => {
                    CloseContinueButtonClicked();
                });
            return;
        }
        if (moreBallsExclusive) {
            return;
        }
        moreBallsExclusive = true;

        // Takes the lock, hides the deal badge and starts the purchase.
        continueDeal.SetActive(0f);
        Buy();
    }

    public void CloseContinueButtonClicked()
    {
        // Declines at most once per opening: broadcasts "CloseMoreBallsPopUp" with false and 0
        // balls and shows the snowgies in the lose pose. On LOWEST that pose is a frozen
        // "LoseLoop"; the fake coins are then hidden.
        if (moreBallsExclusive) {
            return;
        }
        moreBallsExclusive = true;

        continueDeal.SetActive(0f);
        Messenger.Broadcast<bool, int, string>("CloseMoreBallsPopUp", false, 0, string.Empty);
        _snowgiesAnimator.gameObject.SetActive(true);
        if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST) {
            _snowgiesAnimator.Play("Lose");
        }
        else {
            _snowgiesAnimator.Play("LoseLoop");
            _snowgiesAnimator.speed = 0f;
        }
        if (fakeCoins == null) {
            fakeCoins = GameObject.FindWithTag("FakeCoins").transform.GetChild(0).gameObject;
        }
        if (fakeCoins != null) {
            fakeCoins.SetActive(false);
        }
    }

    public void CloseButtonClicked()
    {
        SoundManager.Instance.StopFxLoopSound();
        (UIController.Instance as GameUIController).CloseLevelFinishedButtonClicked();
    }

    public void InviteButtonClicked()
    {
        // Marks a popup as overlaid so the next Escape, while the invite UI is up, is taken by
        // Update without closing this popover.
        LevelPopover.popUpOverlayed = true;
        UIController.Instance.InviteFriendsButtonClicked();
    }

    protected void SidePanelSlides()
    {
        // Plays the side-panel sound and, if animateHighscores is set, starts the leaderboard
        // animation.
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.sidePanelSlides, 1f, 0f, null);
        if (animateHighscores)
            leaderboard.StartLeaderboardAnimation();
    }

    public void FixInviteButtonScale()
    {
    }
}
