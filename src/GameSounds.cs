/*
 * Holds the audio clips assigned in the inspector for in-game events. On lowest or low quality,
 * Awake trims the normal and goal bounce lists to their first eight clips and unloads the rest. On
 * destroy, it clears SoundManager's GameSounds reference only when that reference points to this
 * instance, so a newer instance is left in place.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameSounds : MonoBehaviour
{
    public List<AudioClip> normalBounces;
    public List<AudioClip> goalBounces;
    public List<AudioClip> bouncer;
    public List<AudioClip> snowCovers;
    public List<AudioClip> holeBorders;
    public List<AudioClip> hearts;
    public List<AudioClip> stone;
    public List<AudioClip> snowflakes;

    public AudioClip growingBallGrows;
    public AudioClip growingBallEffect;
    public AudioClip fireBallEffect;
    public AudioClip doubleBallEffect;
    public AudioClip shockWaveEffect;
    public AudioClip scoreMultiplierEffect;
    public AudioClip trollCrystalBounce;
    public AudioClip portalEnteredSound;
    public AudioClip holeCover;
    public AudioClip holeCoverCreak;
    public AudioClip lastHit;
    public AudioClip spiked;
    public AudioClip boundary;
    public AudioClip icicleBreak;
    public List<AudioClip> fireMeltsBlock;
    public List<AudioClip> fallsIntoWater;
    public List<AudioClip> fireballFallsIntoWater;
    public List<AudioClip> fallsIntoBucket;
    public List<AudioClip> snowgiesBoxImpact;
    public AudioClip cannonShoots;
    public AudioClip fireBallInScreen;
    public AudioClip torchOff;

    public AudioClip superAimPowerUp;
    public AudioClip undoPowerUp;
    public AudioClip boostersPackPowerUp;
    public AudioClip sunBlastPowerUp;
    public AudioClip finalMagic;
    public AudioClip boardGenerates;
    public AudioClip boosterAppear;
    public AudioClip snowflakeBurst;
    public AudioClip snowgiesBoxIn;
    public AudioClip sunBlastExplodes;
    public AudioClip marshmallowBlows;
    public AudioClip boardCreation;
    public AudioClip cannonCreation;
    public AudioClip sunBlastCreation;

    public AudioClip zoomIn;
    public AudioClip zoomOut;

    public AudioClip extraBall;

    public AudioClip specialShot;
    public AudioClip countdown;
    public AudioClip multiplierTravels;
    public AudioClip freeFallAppears;

    public List<AudioClip> starCollectedInGame;

    void Awake()
    {
        if (AppConfig.Instance.Quality == QualityLevel.LOWEST || AppConfig.Instance.Quality == QualityLevel.LOW)
        {
            LimitateBounceSoundQuantity();
        }
    }

    void OnDestroy()
    {
        if (SoundManager.Instance != null && SoundManager.Instance.GameSounds == this)
        {
            SoundManager.Instance.GameSounds = null;
        }
    }

    /// <summary>
    /// Each bounce list needs at least eight clips, since GetRange throws an ArgumentException
    /// otherwise. Example: with 12 clips, indices 0 to 7 are kept and 8 to 11 are unloaded.
    /// </summary>
    public void LimitateBounceSoundQuantity()
    {
        List<AudioClip> keptClips = normalBounces.GetRange(0, 8);
        // The field temporarily holds only the surplus clips so they can be iterated and unloaded.
        // It is then rebuilt from the kept ones.
        normalBounces = normalBounces.GetRange(8, normalBounces.Count - 8);
        foreach (AudioClip clip in normalBounces)
        {
            // Resources.UnloadAsset frees the clip's loaded data; anything still referencing these
            // clips cannot play them afterward.
            Resources.UnloadAsset(clip);
        }
        normalBounces = new List<AudioClip>();
        normalBounces.AddRange(keptClips);

        keptClips = goalBounces.GetRange(0, 8);
        goalBounces = goalBounces.GetRange(8, goalBounces.Count - 8);
        foreach (AudioClip clip in goalBounces)
        {
            Resources.UnloadAsset(clip);
        }
        goalBounces = new List<AudioClip>();
        goalBounces.AddRange(keptClips);

        keptClips = null;
    }
}
