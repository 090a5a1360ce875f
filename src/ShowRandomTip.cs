/*
 * Shows a localized tip on a UI Text, picked at random from the tips whose segment and progress
 * conditions the current user meets, along with a matching image group. Each pick activates one
 * image parent, gathers it and its child Images, and restarts a coroutine that copies
 * animatedAlpha onto the text material and those Images every frame. A polling coroutine started
 * on enable shows the object and draws a new tip every three seconds while the game controller
 * waits for an asset bundle. OnDisable stops the coroutines, restores full alpha, hides the image
 * and unloads unused resources.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using System.Linq;
using System.Runtime.CompilerServices;
using System;

public class ShowRandomTip : MonoBehaviour
{
    /// <summary>
    /// Images whose alpha follows animatedAlpha. The list is rebuilt on each draw, then reset to
    /// alpha 1 and cleared on disable.
    /// </summary>
    List<Image> spritesToAnimate = new List<Image>();
    public RandomTip[] tips;
    public Image growingBallParent;
    public Image fireBallParent;
    public Image doubleBallParent;
    public Image scoreMultiplierParent;
    public Image superAimParent;
    public Image sunBlastParent;
    public Image boosterBlastParent;
    public Image defaultParent;
    public Image firstLevelsParent;
    public LoadingDots loading;
    Text _text;
    Image imageChosen;
    Coroutine alphaRoutine;

    /// <summary>
    /// Nothing in this class writes this value. AlphaCoroutine only reads it each frame.
    /// </summary>
    [HideInInspector]
    public float animatedAlpha;
    static Dictionary<string, int> atr;

    void Awake()
    {

        _text = this.GetComponent<Text>();
        // The shared material is copied so that changing its colour fades only this Text.
        _text.material = Instantiate(_text.material);
    }


    void OnEnable()
    {
        // Started before the quality check. If that check deactivates the object, OnDisable stops
        // the coroutine again.
        StartCoroutine(CheckWaitingForAssetBundle());

        if (Singleton<AppConfig>.Instance.Quality == QualityLevel.HIGH)
        {
            _text.text = string.Empty;
            this.gameObject.SetActive(false);
            return;
        }

        DrawRandomTip();
        
    }

    void DrawRandomTip(){
        List<string> tipsList = new List<string>();

        for (int i = 0; i < tips.Length; i++)
        {
            // A tip is eligible when its segment is empty or matches, and its progress is empty or
            // passes one of these checks in order: a nonzero progress pref, an unlocked booster,
            // an unlocked power-up, or a "min_level_N" key. For example, "min_level_5" with
            // MaxLevel 7 passes because 7 >= 5.
            if ((string.IsNullOrEmpty(tips[i].segment)
                 || Singleton<AppConfig>.Instance.SegmentChosen.ToString() == tips[i].segment
                )
                 && (string.IsNullOrEmpty(tips[i].progress)
                    || (Singleton<SaveManager>.Instance.User.GetIntProgressPref(tips[i].progress, 0) != 0)
                    || Level.Instance.IsBoosterUnlocked(tips[i].progress.ToEnum(Booster.none), Singleton<SaveManager>.Instance.User.MaxLevel)
                    || Level.Instance.IsPowerUpUnlocked(tips[i].progress.ToEnum(PowerUpType.NONE), Singleton<SaveManager>.Instance.User.MaxLevel)
                    || (tips[i].progress.Contains("min_level_")
                        && Singleton<SaveManager>.Instance.User.MaxLevel >= int.Parse(tips[i].progress.Replace("min_level_", string.Empty)))
                    )
                )
            {
                tipsList.Add(tips[i].tip);
            }
        }

        if (tipsList.Count > 0)
        {
            // The integer Range excludes its maximum, so the index runs from 0 to Count-1.
            string tip = tipsList[UnityEngine.Random.Range(0, tipsList.Count)];

            // Hides the previously shown image so only one group is visible at a time.
            if (imageChosen != null)
                imageChosen.gameObject.SetActive(false);

            switch (tip)
            {

                case "tooltip_0":
                    // The localized string's {0} placeholder receives fontSize+2. For example, a
                    // font size of 30 formats as 32.
                    tip = string.Format(Singleton<Localization>.Instance.Get(tip), _text.fontSize + 2);
                    imageChosen = firstLevelsParent;
                    // Loaded from Resources. OnDisable clears this sprite so UnloadUnusedAssets
                    // can release it.
                    imageChosen.sprite = UnityEngine.Resources.Load("OnDemand/Sprites/Goals/pinkgoal", typeof(Sprite)) as Sprite;
                    break;
                
                case "tooltip_1":
                    tip = string.Format(Singleton<Localization>.Instance.Get(tip), _text.fontSize + 2);
                    imageChosen = fireBallParent;
                    break;
                case "tooltip_2":
                    tip = string.Format(Singleton<Localization>.Instance.Get(tip), _text.fontSize + 2);
                    imageChosen = doubleBallParent;
                    break;
                case "tooltip_3":


                    // Falls back to 20 when no controller or shots manager exists. In this string
                    // {0} is the multiplier and {1} is the font size.
                    int multiply = 20;
                    
                    if(GameController.instance != null && GameController.instance.specialShotsManager != null){
                        multiply = GameController.instance.specialShotsManager.hitsScoreMultiplier;
                    }

                    tip = string.Format(Singleton<Localization>.Instance.Get(tip), multiply, _text.fontSize + 2);
                    imageChosen = scoreMultiplierParent;
                    break;

                case "tooltip_4":
                    int colossalBallTime = 12;
                    
                    if(GameController.instance != null && GameController.instance.specialShotsManager != null){
                        // The cast truncates, so 12.7 seconds shows as 12.
                        colossalBallTime = (int) GameController.instance.specialShotsManager.timeColossalBall;
                    }
                    tip = string.Format(Singleton<Localization>.Instance.Get(tip), colossalBallTime, _text.fontSize + 2);
                    imageChosen = growingBallParent;
                    break;
                case "tooltip_5":
                    tip = string.Format(Singleton<Localization>.Instance.Get(tip), _text.fontSize + 2);
                    imageChosen = superAimParent;
                    break;
                case "tooltip_6":
                    tip = string.Format(Singleton<Localization>.Instance.Get(tip), _text.fontSize + 2);
                    imageChosen = sunBlastParent;
                    break;
                case "tooltip_7":
                    tip = string.Format(Singleton<Localization>.Instance.Get(tip), _text.fontSize + 2);
                    imageChosen = boosterBlastParent;
                    break;

                default:
                    // Tips without a dedicated case are shown unformatted with the default image.
                    tip = Singleton<Localization>.Instance.Get(tip);
                    imageChosen = defaultParent;
                    break;


            }

            imageChosen.gameObject.SetActive(true);

            spritesToAnimate = new List<Image>();
            spritesToAnimate.Add(imageChosen);
            // Passing true includes inactive children, so hidden child Images also fade.
            spritesToAnimate.AddRange(imageChosen.GetComponentsInChildren<Image>(true));
            _text.text = Singleton<Localization>.Instance.Get("tip") + ": " + tip;

            // Stops any earlier fade so only one coroutine writes the alpha.
            if (alphaRoutine != null)
                StopCoroutine(alphaRoutine);
            alphaRoutine = StartCoroutine(AlphaCoroutine());
        }

    }

    IEnumerator CheckWaitingForAssetBundle(){
        while(true){
            // The object is re-shown and a new tip is drawn every 3 seconds while waiting.
            // Otherwise the check repeats every 0.2 seconds.
            if(GameController.instance != null && GameController.instance.IsWaitingForAssetBundle){
                this.gameObject.SetActive(true);
                loading.CenterText();
                DrawRandomTip();

                yield return new WaitForSeconds(3f);
            }
            else{
                yield return new WaitForSeconds(0.2f);
            }
        }
    }

    IEnumerator AlphaCoroutine()
    {
        // Runs once per frame until stopped, which happens on a redraw or in OnDisable.
        while (true)
        {
            Color newColor = _text.material.color;
            newColor.a = animatedAlpha;
            _text.material.color = newColor;

            foreach (Image im in spritesToAnimate)
            {
                newColor = im.color;
                newColor.a = animatedAlpha;
                im.color = newColor;
            }

            yield return null;
        }
    }

    void OnDisable()
    {
        // Stops both the polling and the alpha coroutines.
        this.StopAllCoroutines();

        if(spritesToAnimate != null){
            for(int i = 0; i < spritesToAnimate.Count; i++){
                if(spritesToAnimate[i] != null){
                    // Restores full alpha so the images are not left faded for their next use.
                    Color color = spritesToAnimate[i].color;
                    color.a = 1f;
                    spritesToAnimate[i].color = color;
                }
            }

            spritesToAnimate.Clear();
        }

        if(imageChosen != null)
            imageChosen.gameObject.SetActive(false);

        // Only the first-levels image holds a sprite loaded at runtime, so only its reference is
        // dropped before unloading.
        if(imageChosen != null && imageChosen == firstLevelsParent){
            imageChosen.sprite = null;
        }

        UnityEngine.Resources.UnloadUnusedAssets();
    }
}
