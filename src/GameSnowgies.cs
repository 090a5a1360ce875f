/*
 * Drives the snowgie group model in a level. While its Animator is enabled, it yaws the model each
 * frame according to a reference transform's x position. It triggers the exit animation on win or
 * loss and plays clips through public methods. Moving the model to its final z depth depends on
 * the tutorial. During the unfinished snowgies tutorial on branch 0 it waits for a finish message.
 * For the listed tutorials it moves at once, and for any other tutorial it moves after
 * repositionTime.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameSnowgies : MonoBehaviour
{
    public Renderer[] renderers;
    public Collider2D[] colliders;

    public Transform rotationReference;

    public AudioClip appearSound;
    public List<AudioClip> snowgiesRunning;

    [Range(1, 20)]
    public float rotationXPerspective = 3;
    [Range(1, 20)]
    public float rotationYPerspective = 8;

    [Range(1, 20)]
    public float repositionTime = 2;

    private Animator snowgiesAnimator;

    private Transform myTransform;
    private float yRotation;
    /// <summary>
    /// Records whether the tutorial listener was added, so OnDestroy removes it only in that case.
    /// </summary>
    private bool listensTutorialFinished;

    private void Start()
    {
        myTransform = transform;
        snowgiesAnimator = gameObject.GetComponent<Animator>();

        Messenger.AddListener("GameWon", OnGameWon);
        Messenger.AddListener<int, float>("GameLost", OnGameLost);

        if (Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex) == Tutorials.SNOWGIES &&
            Level.Instance.SelectedLevel.branch == 0 &&
            SaveManager.Instance.User.GetIntProgressPref("SnowgiesTutorial", 0) == 0)
        {
            Messenger.AddListener("SnowgiesTutorialFinished", OnSnowgiesTutorialFinished);
            listensTutorialFinished = true;
        }
        else
        {
            switch (Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex))
            {
                case Tutorials.NONE:
                case Tutorials.UNDO:
                case Tutorials.SUPER_AIM:
                case Tutorials.TORCH:
                case Tutorials.GROWING_BALL:
                case Tutorials.DOUBLE_BALL:
                case Tutorials.HEART:
                case Tutorials.FIRE_BALL:
                case Tutorials.SHOCK_WAVE:
                case Tutorials.HOLES:
                case Tutorials.BLIZZARD:
                case Tutorials.BOOSTERS_PACK:
                case Tutorials.FIRE_BALL_POWERUP:
                    RepoositionInZ();
                    break;

                default:
                    // Invoke looks the method up by its string name, so renaming RepoositionInZ
                    // silently stops this delayed call.
                    Invoke("RepoositionInZ", repositionTime);
                    break;
            }
        }
    }

    private void RepoositionInZ()
    {
        var position = myTransform.localPosition;
        position.z = 7.62f;
        myTransform.localPosition = position;
    }

    private void OnSnowgiesTutorialFinished()
    {
        // Unsubscribes at once so the flag is cleared and OnDestroy does not remove the listener
        // again.
        Messenger.RemoveListener("SnowgiesTutorialFinished", OnSnowgiesTutorialFinished);
        listensTutorialFinished = false;
        RepoositionInZ();
    }

    private void Update()
    {
        if (snowgiesAnimator.enabled)
        {
            // Maps the reference's local x onto 0..1, and Mathf.Lerp clamps outside that range.
            // Example: x = 1.07 gives 0, so the yaw is 180 + rotationYPerspective, and x = -1.25
            // gives 1, so the yaw is 180 - rotationYPerspective.
            yRotation = Mathf.Lerp(0, 1, (-rotationReference.localPosition.x + 1.07f) / 2.32f);
            yRotation = Mathf.Lerp(180 + rotationYPerspective, 180 - rotationYPerspective, yRotation);

            myTransform.localRotation = Quaternion.Euler(rotationXPerspective, yRotation, 0);
        }
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("GameWon", OnGameWon);
        Messenger.RemoveListener<int, float>("GameLost", OnGameLost);
        if (listensTutorialFinished)
        {
            Messenger.RemoveListener("SnowgiesTutorialFinished", OnSnowgiesTutorialFinished);
        }
    }

    private void OnGameWon()
    {
        // Win and loss both use the same "Salida" trigger; the loss arguments are ignored.
        snowgiesAnimator.SetTrigger("Salida");
    }

    private void OnGameLost(int score, float remainingGoals)
    {
        snowgiesAnimator.SetTrigger("Salida");
    }

    public void PlayAppearSound()
    {
        SoundManager.Instance.PlayOneShot(appearSound);
    }

    public void PlayRunSoundLeftToRight()
    {
        // snowgiesRunning must hold at least two clips: index 0 for left-to-right runs, index 1
        // for right-to-left.
        SoundManager.Instance.PlayOneShot(snowgiesRunning[0]);
    }

    public void PlayRunSoundRightToLeft()
    {
        SoundManager.Instance.PlayOneShot(snowgiesRunning[1]);
    }
}
