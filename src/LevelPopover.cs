/*
 * Level popover that chooses its animator controller and starting panel scale from the quality
 * setting on its first Init. It then starts hidden and listens for "AnimationEnded" until it is
 * destroyed. Hiding plays a "Hide" trigger instead of deactivating the object. The base highscore
 * check always reports none. The remaining protected methods are parameterless hooks that mostly
 * play one sound each.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelPopover : Popover
{
    public static bool popUpOverlayed;
    public Text levelName;
    public GameObject panelParent;
    public GameObject ribbon;
    public AnimatorOverrideController lightAnimator;
    public RuntimeAnimatorController lightestAnimator;
    public Image starEmpty1;
    public GameObject star1;
    public Image starEmpty2;
    public GameObject star2;
    public Image starEmpty3;
    public GameObject star3;
    public GameObject frameTopFill;
    public Image ribbonImage;
    public Image background;
    public Image backgroundEffect;
    public Image backgroundTopLeft;
    public Image backgroundTopRight;
    public Image snowHeap;
    public Sprite backgroundTopNormal;
    public Sprite backgroundNormal;
    public Sprite snowHeapNormal;
    public Sprite starEmptyNormal;
    public Sprite starEmptySummer;
    public Color ribbonColor;
    public Color ribbonSummerColor;
    public string backgroundTopSummerSprite;
    public Sprite backgroundSummer;
    public Sprite snowHeapSummer;
    public float snowHeapLowestAnchoredPosition = 0.78f;
    public float snowHeapLowAnchoredPosition = 0.926f;
    public float snowHeapHighAnchoredPosition = 1f;
    public LeaderboardUI leaderboard;
    public GameObject leaderboardGO;
    public GameObject closeButton;
    public GameObject closeNoHighscoresButton;
    public GameObject inviteButton;
    protected Image star1img;
    protected Image star2img;
    protected Image star3img;
    protected GameObject star1particles;
    protected GameObject star2particles;
    protected GameObject star3particles;
    public GameObject playButtonParticles;
    public Animator playButtonAnimator;
    protected bool showPlayAnimator;

    public override void Init()
    {
        // The initialized guard keeps setup to a single run, so the "AnimationEnded" listener is
        // not added twice.
        if (this.initialized)
        {
            return;
        }
        base.Init();
        if (((Singleton<AppConfig>.Instance.Quality == QualityLevel.MEDIUM) || (Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW)))
        {
            // MEDIUM, LOW and the remaining higher setting start the panel flattened on Y. LOWEST
            // keeps its scale and only swaps in the lightest controller.
            this.panelParent.transform.localScale = new Vector3(1, 0, 1);
            this._animator.runtimeAnimatorController = null;
            this._animator.runtimeAnimatorController = this.lightAnimator;
        }
        else if (((Singleton<AppConfig>.Instance.Quality == QualityLevel.LOWEST)))
        {
            this._animator.runtimeAnimatorController = null;
            this._animator.runtimeAnimatorController = this.lightestAnimator;
        }
        else
        {
            this.panelParent.transform.localScale = new Vector3(1, 0, 1);
        }
        // Deactivated once setup is done so the popover starts hidden.
        base.gameObject.SetActive(false);
        // Paired with the removal in OnDestroy; dropping either one would leave a listener
        // pointing at a destroyed object or lose events.
        Messenger.AddListener<Animator, AnimatorStateInfo>("AnimationEnded", this.OnAnimationEnded);
    }

    protected virtual void OnDestroy()
    {
        Messenger.RemoveListener<Animator, AnimatorStateInfo>("AnimationEnded", this.OnAnimationEnded);
        // Both corner images may be unassigned, so they are checked before their sprites are
        // cleared.
        if (backgroundTopLeft != null)
        {
            this.backgroundTopLeft.sprite = null;
        }
        if (backgroundTopRight != null)
        {
            this.backgroundTopRight.sprite = null;
        }
    }

    /// <summary>
    /// Empty in this class, so "AnimationEnded" has no effect unless a subclass overrides this.
    /// </summary>
    protected virtual void OnAnimationEnded(Animator animator, AnimatorStateInfo stateInfo)
    {
    }

    public override void Hide()
    {
        // The animator is re-enabled in case it was turned off before the trigger is set. Without
        // an animator, Hide does nothing.
        if (this._animator != null)
        {
            this._animator.enabled = true;
            this._animator.SetTrigger("Hide");
        }
    }

    public override void SetTargetFrameRate()
    {
        // Caps the frame rate at 30 while the popover applies its rate, and writes only when the
        // value differs.
        if (Application.targetFrameRate != 30)
        {
            Application.targetFrameRate = 30;
        }
    }

    protected virtual bool CheckShowHighscores()
    {
        // Always clears "ShowHighscores", shows the no-highscores close button and returns false.
        this._animator.SetBool("ShowHighscores", false);
        this.closeNoHighscoresButton.SetActive(true);
        return false;
    }

    public void ShowPlayButtonParticles()
    {
        // The play button animator and particles both follow showPlayAnimator, which defaults to
        // false and is never assigned in this class.
        this.playButtonAnimator.enabled = this.showPlayAnimator;
        this.playButtonParticles.SetActive(this.showPlayAnimator);
    }

    protected void RibbonAppears()
    {
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.ribbonAppears, 1f, 0f, null);
    }

    protected void SidePanelSlides()
    {
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.sidePanelSlides, 1f, 0f, null);
    }

    /// <summary>
    /// Empty, unlike the neighbouring hooks, so stars appear with no sound.
    /// </summary>
    protected void StarsAppear()
    {
    }

    protected void HaloAppear()
    {
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.haloAppear, 1f, 0f, null);
    }

    protected void Twinkle()
    {
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.twinkle, 1f, 0f, null);
    }
    protected void ButtonAppears()
    {
        // Random.Range with int bounds excludes the maximum, so any index from 0 to Count−1 can be
        // picked.
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.buttonAppears[UnityEngine.Random.Range(0, SoundManager.Instance.buttonAppears.Count)], 1f, 0f, null);
    }

    protected void SetScrollPosition()
    {
        // Passes straight through to the leaderboard's own scroll setup.
        this.leaderboard.SetScroll();
    }
}
