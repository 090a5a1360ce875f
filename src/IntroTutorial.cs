using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The character intro that opens some levels (the tag "TutorialManager" object of the game
/// scene). While it plays, the board and the cannon wait: their animators are held, and the
/// game hands over the board reveal (EnterAnimation) and the cannon's balls (InitializeCannon).
/// Elsa's intro shows the board, then the cannon, then lifts the cinema bands; a companion's
/// presentation (Kristoff, Olaf, Sven) shows them all when it ends. The character animations
/// call the steps through their events; the intro also runs them on its own clock, so a skip or
/// a missing animation never leaves the level closed. Each step runs once.
/// </summary>
public class IntroTutorial : MonoBehaviour
{
    public bool enableCinemaMode = true;
    public float elsaIntroDelay = 4.5f;
    public float kristoffIntroDelay = 6f;
    public float olafIntroDelay = 6f;
    public float svenIntroDelay = 6f;
    public float olafSummerIntroDelay = 4f;
    public GameObject bands;
    public CinematicUtil cinematicUtil;

    [HideInInspector]
    public bool skipButtonClicked;

    private Animator boardAnimator;
    private Animator cannonAnimator;
    private GameObject level;
    private int balls = -1;
    private List<Booster> boosters;
    private bool boardShown;
    private bool cannonShown;
    private bool bandsHidden;
    private bool maskHidden;

    /// <summary>
    /// Levels that open with a character: Elsa's intro, Kristoff's heart, Olaf's holes, Sven's
    /// paint, and the first summer level (number 0 of branch 5).
    /// </summary>
    public static bool IsCharacterIntro()
    {
        LevelData selected = Level.Instance.SelectedLevel;
        Tutorials tutorial = Level.Instance.GetTutorialByLevel(selected.codifiedIndex);
        return tutorial == Tutorials.INTRO || tutorial == Tutorials.HEART || tutorial == Tutorials.HOLES || tutorial == Tutorials.PAINT
            || (selected.number == 0 && selected.branch == 5);
    }

    public void BackgroundsLoaded(Animator board)
    {
        boardAnimator = board;
        board.enabled = boardShown;
    }

    public void CannonLoaded(Animator cannon)
    {
        cannonAnimator = cannon;
        cannon.enabled = cannonShown;
    }

    // The character plays its intro controller by itself, and the interface parts below stay as
    // they are: only the board and the cannon are held back.
    public void CharacterLoaded(Animator animator, Character character)
    {
    }

    public void ScoreContainerLoaded()
    {
    }

    public void SettingsLoaded()
    {
    }

    public void TrajectoryDrawerLoaded()
    {
    }

    public void GoalContainerLoaded()
    {
    }

    public void InitializeCannon(int balls, List<Booster> boosters)
    {
        this.balls = balls;
        this.boosters = boosters;
        if (cannonShown)
        {
            GameController.instance.cannon.Initialize(balls, boosters);
        }
    }

    public void EnterAnimation(GameObject level)
    {
        this.level = level;
        StartCoroutine(PlayIntro());
    }

    private IEnumerator PlayIntro()
    {
        Tutorials tutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
        if (tutorial == Tutorials.INTRO)
        {
            yield return Wait(elsaIntroDelay / 3f);
            ElsaShowBoard();
            yield return Wait(elsaIntroDelay / 3f);
            ElsaShowCannon();
            yield return Wait(elsaIntroDelay / 3f);
            ElsaHideBands();
        }
        else
        {
            yield return Wait(tutorial == Tutorials.HEART ? kristoffIntroDelay : tutorial == Tutorials.HOLES ? olafIntroDelay : tutorial == Tutorials.PAINT ? svenIntroDelay : olafSummerIntroDelay);
            ElsaShowBoard();
            ElsaShowCannon();
            ElsaHideBands();
        }
    }

    private IEnumerator Wait(float seconds)
    {
        for (float time = 0f; time < seconds && !skipButtonClicked; time += Time.deltaTime)
        {
            yield return null;
        }
    }

    /// <summary>
    /// The skip button: the remaining steps run at once and the tutorial is told ("SkipIntro").
    /// </summary>
    public void Skip()
    {
        if (!skipButtonClicked)
        {
            skipButtonClicked = true;
            Messenger.Broadcast("SkipIntro");
        }
    }

    public void ElsaShowBoard()
    {
        if (boardShown || level == null)
        {
            return;
        }
        boardShown = true;
        if (boardAnimator != null)
        {
            boardAnimator.enabled = true;
        }
        GameController.instance.EnterAnimation(level);
    }

    public void ElsaShowCannon()
    {
        if (cannonShown)
        {
            return;
        }
        cannonShown = true;
        if (cannonAnimator != null)
        {
            cannonAnimator.enabled = true;
        }
        if (balls >= 0)
        {
            GameController.instance.cannon.Initialize(balls, boosters);
        }
    }

    public void ElsaHideBands()
    {
        HideBandsAndRestoreCamera();
        HideMask();
    }

    public void HideBandsAndRestoreCamera()
    {
        if (bandsHidden)
        {
            return;
        }
        bandsHidden = true;
        if (bands != null)
        {
            bands.SetActive(false);
        }
    }

    public void HideMask()
    {
        if (cinematicUtil == null)
        {
            cinematicUtil = FindObjectOfType<CinematicUtil>();
        }
        if (!maskHidden && cinematicUtil != null)
        {
            maskHidden = true;
            cinematicUtil.HideMask();
        }
    }
}
