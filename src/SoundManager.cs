using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's music, interface sounds and voice lines, and keeps the music and sound
/// switches in PlayerPrefs ("MusicOff", "SoundFxOff"). It lives for the whole run. The level's
/// sound bank (GameSounds) is found in the loaded scene when first asked for.
/// </summary>
public class SoundManager : Singleton<SoundManager>
{
    private const string MUSIC_OFF_KEY = "MusicOff";
    private const string SOUND_FX_OFF_KEY = "SoundFxOff";

    public AudioSource audioMusic;
    public AudioSource audioFx;
    public AudioSource audioVO;
    public AudioSource audioFxLoop;
    public AudioSource audioFireLoop;
    public AudioSource audioPitched;

    public AudioClip guiClick;
    public AudioClip guiCancel;
    public AudioClip playClick;
    public AudioClip tutorialClick;
    public AudioClip clickOnLevel;
    public AudioClip dailyRewardCollect;
    public AudioClip coverToMap;
    public AudioClip levelToMapTransition;
    public AudioClip mapToLevelTransition;
    public AudioClip powerUpUnlocked;
    public AudioClip chestHighlight;
    public AudioClip chestTravels;
    public AudioClip chestOpens;
    public AudioClip fireworksShot;
    public List<AudioClip> fireworksExplosions = new List<AudioClip>();
    public AudioClip ribbonAppears;
    public AudioClip sidePanelSlides;
    public AudioClip haloAppear;
    public AudioClip twinkle;
    public List<AudioClip> buttonAppears = new List<AudioClip>();
    public AudioClip fillingScore;
    public AudioClip bonusScoreAppear;
    public List<AudioClip> starCollectedPopover = new List<AudioClip>();
    public AudioClip loadingMusicTheme;
    public AudioClip winMusicTheme;
    public AudioClip loseMusicTheme;

    [HideInInspector]
    public bool musicOff;
    [HideInInspector]
    public bool soundFxOff;

    private GameSounds _gameSounds;
    // Switched off for a while (screen recording) without touching the saved settings.
    private bool musicMuted;
    private bool fxMuted;
    private int bounceIndex;
    private int fireLoops;

    public GameSounds GameSounds
    {
        get
        {
            if (_gameSounds == null)
            {
                _gameSounds = FindObjectOfType<GameSounds>();
            }
            return _gameSounds;
        }
        set
        {
            _gameSounds = value;
        }
    }

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);

        audioMusic = audioMusic ?? gameObject.AddComponent<AudioSource>();
        audioFx = audioFx ?? gameObject.AddComponent<AudioSource>();
        audioVO = audioVO ?? gameObject.AddComponent<AudioSource>();
        audioFxLoop = audioFxLoop ?? gameObject.AddComponent<AudioSource>();
        audioFireLoop = audioFireLoop ?? gameObject.AddComponent<AudioSource>();
        audioPitched = audioPitched ?? gameObject.AddComponent<AudioSource>();
        audioMusic.loop = true;
        audioFxLoop.loop = true;
        audioFireLoop.loop = true;

        musicOff = PlayerPrefs.GetInt(MUSIC_OFF_KEY, 0) == 1;
        soundFxOff = PlayerPrefs.GetInt(SOUND_FX_OFF_KEY, 0) == 1;
        ApplyMute();
    }

    private bool FxSilent
    {
        get { return soundFxOff || fxMuted; }
    }

    private void ApplyMute()
    {
        audioMusic.mute = musicOff || musicMuted;
        audioFxLoop.mute = FxSilent;
        audioFireLoop.mute = FxSilent;
        audioVO.mute = FxSilent;
    }

    public void PlayOneShot(AudioClip clip, float volume = 1f, float pan = 0f, AudioSource source = null)
    {
        if (clip == null || FxSilent)
        {
            return;
        }
        AudioSource target = source != null ? source : audioFx;
        target.panStereo = pan;
        target.PlayOneShot(clip, volume);
    }

    public void PlayClickSound()
    {
        PlayOneShot(guiClick);
    }

    public void PlayCancelSound()
    {
        PlayOneShot(guiCancel);
    }

    private static AudioClip RandomClip(List<AudioClip> clips)
    {
        return clips != null && clips.Count > 0 ? clips[Random.Range(0, clips.Count)] : null;
    }

    /// <summary>
    /// The bounce lists are ordered by rising pitch: each bounce of a volley plays the next clip,
    /// up to the last, until ResetBouncePitch starts the next volley from the first.
    /// </summary>
    public void PlayBounceSound(bool isGoal, float volume, float pan)
    {
        if (GameSounds == null)
        {
            return;
        }
        List<AudioClip> clips = isGoal ? GameSounds.goalBounces : GameSounds.normalBounces;
        if (clips != null && clips.Count > 0)
        {
            PlayOneShot(clips[Mathf.Min(bounceIndex, clips.Count - 1)], volume, pan);
            bounceIndex++;
        }
    }

    public void ResetBouncePitch()
    {
        bounceIndex = 0;
    }

    public void PlayHoleBounceSound(float pitch, float pan)
    {
        if (GameSounds != null)
        {
            audioPitched.pitch = pitch;
            PlayOneShot(RandomClip(GameSounds.holeBorders), 1f, pan, audioPitched);
        }
    }

    public void PlaySnowflakeSound()
    {
        if (GameSounds != null)
        {
            PlayOneShot(RandomClip(GameSounds.snowflakes));
        }
    }

    public void PlaySnowgiesBoxImpactSound()
    {
        if (GameSounds != null)
        {
            PlayOneShot(RandomClip(GameSounds.snowgiesBoxImpact));
        }
    }

    public void PlayFallIntoWaterSound(float pan, bool fireball = false)
    {
        if (GameSounds != null)
        {
            PlayOneShot(RandomClip(fireball ? GameSounds.fireballFallsIntoWater : GameSounds.fallsIntoWater), 1f, pan);
        }
    }

    /// <summary>
    /// One loop for all the fireballs on screen: it plays while at least one is alive.
    /// </summary>
    public void PlayFireLoop()
    {
        fireLoops++;
        if (GameSounds != null && !audioFireLoop.isPlaying)
        {
            audioFireLoop.clip = GameSounds.fireBallInScreen;
            audioFireLoop.Play();
        }
    }

    public void StopFireLoop()
    {
        fireLoops = Mathf.Max(0, fireLoops - 1);
        if (fireLoops == 0)
        {
            audioFireLoop.Stop();
        }
    }

    public void PlayFxLoopSound(AudioClip clip)
    {
        audioFxLoop.clip = clip;
        audioFxLoop.Play();
    }

    public void StopFxLoopSound()
    {
        audioFxLoop.Stop();
    }

    public void PlayMusicClip(AudioClip clip, bool loop)
    {
        audioMusic.Stop();
        audioMusic.clip = clip;
        audioMusic.loop = loop;
        audioMusic.Play();
    }

    /// <summary>
    /// A character's voice line on the voice source. Without interrupt, a line still playing is
    /// not cut and the new one is dropped.
    /// </summary>
    public void PlayVO(Character character, AudioClip clip, bool interrupt, float volume)
    {
        if (interrupt || !audioVO.isPlaying)
        {
            audioVO.Stop();
            PlayOneShot(clip, volume, 0f, audioVO);
        }
    }

    /// <summary>
    /// Flips the music switch, stores it when save is set, and returns whether music is now off.
    /// </summary>
    public bool TurnOnOffMusic(bool save)
    {
        musicOff = !musicOff;
        if (save)
        {
            PlayerPrefs.SetInt(MUSIC_OFF_KEY, musicOff ? 1 : 0);
        }
        ApplyMute();
        Messenger.Broadcast("SoundSettingsChanged");
        return musicOff;
    }

    public bool TurnOnOffSoundFx(bool save)
    {
        soundFxOff = !soundFxOff;
        if (save)
        {
            PlayerPrefs.SetInt(SOUND_FX_OFF_KEY, soundFxOff ? 1 : 0);
        }
        ApplyMute();
        Messenger.Broadcast("SoundSettingsChanged");
        return soundFxOff;
    }

    /// <summary>
    /// Switches music on or off for a while, leaving the player's setting as it is.
    /// </summary>
    public void TurnMusic(bool on)
    {
        musicMuted = !on;
        ApplyMute();
    }

    public void TurnSoundFx(bool on)
    {
        fxMuted = !on;
        ApplyMute();
    }
}
