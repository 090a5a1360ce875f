/*
 * Shows the level score as a counting label and a shader-driven fill bar, lights three star
 * markers as thresholds are passed, and flies a copy of the multiplier label into place when the
 * multiplier rises to 2 or more. Initialize must run first, because AnimateScore, CheckStars and
 * SetStars divide by or compare against the thresholds it stores. Add and SetScore restart a short
 * counting coroutine that parses the displayed text as its start value, so the label text also
 * serves as animation state. A PausePhysics message sets a flag that freezes only the multiplier's
 * flight along its curve.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using TMPro;

public class ScoreContainer : MonoBehaviour {
    /// <summary>
    /// Target total; the label may lag behind it while AnimateScore runs.
    /// </summary>
    private int _score;
    public TextMeshProUGUI scoreText;
    public GameObject scoreFrost;
    public TextMeshProUGUI multiplierText;
    public AnimationCurve multiplierScale;
    public AnimationCurve multiplierGlow;
    public AnimationCurve multiplierGlowSustained;
    public Color multiplierColor;
    public Image scoreBar;
    public RectTransform scoreBarTransform;
    public RectTransform firstStar;
    public RectTransform secondStar;
    public RectTransform thirdStar;
    public GameObject firstStarEnabled;
    public GameObject secondStarEnabled;
    public GameObject thirdStarEnabled;	

	/// <summary>
	/// Stored as float so that divisions like _score / _thirdStarScore yield fractions instead of
	/// integer division.
	/// </summary>
	private float _firstStarScore;
	private float _secondStarScore;
	private float _thirdStarScore;
    /// <summary>
    /// Only the flight loop in MultiplierAnimation reads this flag.
    /// </summary>
    private bool physicsPaused;
    /// <summary>
    /// Handle to the endless StrongGlow loop, kept so the next multiplier can stop it before
    /// starting another.
    /// </summary>
    private Coroutine glowCoroutine;

    [NonSerialized]
    public IntroTutorial introTutorial;

    void Awake()
    {
        // Gives this bar its own material copy, so the SetFloat calls below don't change other
        // Images that share the asset material.
        this.scoreBar.material = Instantiate(scoreBar.material);
    }
	
	// Use this for initialization
	void Start () {
        Messenger.AddListener<bool>("PausePhysics", this.OnPausePhysics);

        this.scoreBar.material.SetFloat("_GlowSwitch", 0f);
	}

    void OnDestroy()
    {
        Messenger.RemoveListener<bool>("PausePhysics", this.OnPausePhysics);
    }

    public void OnPausePhysics(bool pause)
    {
        this.physicsPaused = pause;
    }

    public void Initialize(int firstStarScore, int secondStarScore, int thirdStarScore) {
        scoreText.text = _score.ToString();
        multiplierText.text = string.Empty;

        _firstStarScore = firstStarScore;
        _secondStarScore = secondStarScore;
        _thirdStarScore = thirdStarScore;

        // Must follow the threshold assignments, since SetStars divides by them.
        SetStars();

		scoreBar.material.SetFloat("_Value", 0f);
		scoreBar.material.SetFloat("_Glow", 0f);
		
		if (AppConfig.Instance.Quality != QualityLevel.LOWEST && IntroTutorial.IsCharacterIntro())
		{
			introTutorial.ScoreContainerLoaded();
		}
	}

	public void Add(int increment) {
		_score += increment;

		// Stopping by name and restarting means each call counts from the number shown at that
		// moment, and rapid adds never leave two counters writing the label.
		StopCoroutine("AnimateScore");		
		// Coroutines cannot start on an inactive object; in that case the label and bar keep their
		// old values until a later call.
		if (gameObject.activeInHierarchy) {
			StartCoroutine("AnimateScore");
		}
	}
	
	public void SetScore(int score) {
		_score = score;

		StopCoroutine("AnimateScore");		
		if (gameObject.activeInHierarchy) {
			StartCoroutine("AnimateScore");
		}
	}

	IEnumerator AnimateScore () {
		// The start value is whatever the label shows, so the label must always hold a plain
		// integer.
		float initialValue = float.Parse(scoreText.text);
		float t = 0;
		float duration = 0.05f;
		// t grows by a fixed 0.01 per step rather than by real time, so the count takes about five
		// steps roughly 1/60 s apart. Counting from 100 to 200 shows about 100, 120, 140, 160,
		// 180; the lines after the loop then set the exact 200.
		while (t < duration) {
            float normalizedTime = Mathf.Clamp01(t / duration);
            int newValue = ((int) Mathf.Lerp(initialValue, _score, normalizedTime));
			scoreText.text = newValue.ToString();
			t += 0.01f;

            // Below the third threshold the fill is mapped into 0.02–0.9, so the bar never looks
            // empty or full; reaching that threshold snaps it to 1.
            float portion = Mathf.Min(1.0f, newValue / _thirdStarScore);
            this.scoreBar.material.SetFloat("_Value", portion < 1 ? MathUtils.Remap(portion, 0f, 1f, 0.02f, 0.9f) : 1f);

            CheckStars(newValue);

			yield return new WaitForSeconds(1f/60f);
		}
		scoreText.text = _score.ToString();
		float finalPortion = Mathf.Min(1.0f, _score / _thirdStarScore);
		this.scoreBar.material.SetFloat("_Value", finalPortion < 1 ? MathUtils.Remap(finalPortion, 0f, 1f, 0.02f, 0.9f) : 1f);
		CheckStars(_score);
	}


    public void OnMultiplierChanged(Vector3 origin) {
        // A multiplier below 2 turns the bar glow off and skips the flight.
        if (GameController.instance.scoreMultiplier < 2) {
            this.scoreBar.material.SetFloat("_GlowSwitch", 0f);
            return;
        }

        // The label's first child stays hidden until the flying copy lands.
        multiplierText.transform.GetChild(0).gameObject.SetActive(false);
		StartCoroutine(MultiplierAnimation(origin));
	}

    

    IEnumerator MultiplierAnimation(Vector3 origin) {
		// The copy is reparented here, with its offsets zeroed to fill the parent rect, and placed
		// at origin with the parent's z so it stays in the UI plane.
		GameObject animatedMultiplier = Instantiate(multiplierText.gameObject);
		animatedMultiplier.transform.SetParent (transform);
		animatedMultiplier.transform.localScale = Vector3.one;
        animatedMultiplier.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        animatedMultiplier.GetComponent<RectTransform>().offsetMax = Vector2.zero;

        float zPos = animatedMultiplier.transform.parent.position.z;
		animatedMultiplier.transform.position = origin + Vector3.forward * zPos;
        animatedMultiplier.GetComponent<TextMeshProUGUI>().text = "x" + GameController.instance.scoreMultiplier.ToString();

        float timer = 0f;
        // The scale phase lasts until the multiplierScale curve's last key and does not stop for a
        // pause.
        while (timer < multiplierScale.keys[multiplierScale.length - 1].time) {
            animatedMultiplier.transform.localScale = Vector3.one * multiplierScale.Evaluate(timer);
            timer += Time.deltaTime;
            yield return null;
        }

        if (SoundManager.Instance.GameSounds != null) {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.multiplierTravels);
        }

        // The path starts at origin and ends at the label, with control points 4 and 3 units below
        // the ends, so it swoops down before rising.
        BezierCurve curve = new BezierCurve(null, origin, origin - Vector3.up * 4f, multiplierText.transform.position - Vector3.up * 3f, (Vector2)multiplierText.transform.position);
        float t = 0f;
        while (t < 1f) {
            // While paused, t does not advance and the copy hovers; otherwise t grows by frame
            // time, so the flight takes about one second.
            if (physicsPaused) {
                yield return null;
            }
            else {
                animatedMultiplier.transform.position = (Vector3)curve.GetPoint(t) + Vector3.forward * zPos;
                t += Time.deltaTime;
                yield return null;
            }
        }

        multiplierText.text = animatedMultiplier.GetComponent<TextMeshProUGUI>().text;
        multiplierText.transform.GetChild(0).gameObject.SetActive(true);
        Destroy(animatedMultiplier);

        // Without stopping the old loop, two endless coroutines would both write _GlowPower.
        if (glowCoroutine != null) {
            StopCoroutine(glowCoroutine);
        }
        this.glowCoroutine = StartCoroutine(StrongGlow());
        scoreFrost.GetComponent<Image>().color = multiplierColor;
        // Passing true also recolors particle systems on inactive children.
        foreach (ParticleSystem particles in scoreFrost.GetComponentsInChildren<ParticleSystem>(true)) {
            particles.startColor = multiplierColor;
        }
    }

    IEnumerator StrongGlow() {
        this.scoreBar.material.SetFloat("_GlowSwitch", 1f);

        float timer = 0f;
        float weight = 0f;
        while (timer < multiplierGlow.keys[multiplierGlow.length - 1].time) {
            // Weight rises by 0.1 per frame, so over ten frames _GlowPower blends from its current
            // value into the curve instead of jumping to it.
            weight = Mathf.MoveTowards(weight, 1f, 0.1f);
            this.scoreBar.material.SetFloat("_GlowPower", this.scoreBar.material.GetFloat("_GlowPower") * (1f - weight) + multiplierGlow.Evaluate(timer) * weight);
            timer += Time.deltaTime;
            yield return null;
        }
        
        timer = 0f;
        weight = 0f;
        // The sustained phase never ends on its own; Repeat wraps the timer over the curve's
        // length until the next multiplier stops this coroutine.
        while (true) {
            weight = Mathf.MoveTowards(weight, 1f, 0.1f);
            this.scoreBar.material.SetFloat("_GlowPower", this.scoreBar.material.GetFloat("_GlowPower") * (1f - weight) + multiplierGlowSustained.Evaluate(timer) * weight);
            timer = Mathf.Repeat(timer + Time.deltaTime, multiplierGlowSustained.keys[multiplierGlowSustained.length - 1].time);
            yield return null;
        }
    }

    IEnumerator Frost()
    {
        // At 2 alpha per second, the fade-in takes about half a second; the last alpha written
        // stays just under 1.
        float alpha = 0f;
        while (alpha < 1f)
        {
            Color oldColor = scoreFrost.GetComponent<Image>().color;
            scoreFrost.GetComponent<Image>().color = new Color(oldColor.r, oldColor.g, oldColor.b, alpha);
            alpha += Time.deltaTime * 2f;
            yield return null;
        }
    }

	/// <summary>
	/// A star lights only when value strictly exceeds its threshold. The activeSelf check keeps
	/// each sound to once per star, and sounds are skipped while the Overlay is shown.
	/// </summary>
	private void CheckStars (int value) {
		if (value > _firstStarScore) {
			if (!firstStarEnabled.activeSelf) {
				firstStarEnabled.gameObject.SetActive(true);

                if (!Overlay.Instance.IsShowed)
                {
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.starCollectedInGame[0]);
                }
            }
		}
		
		if (value > _secondStarScore) {
			if (!secondStarEnabled.activeSelf) {
				secondStarEnabled.gameObject.SetActive(true);

                if (!Overlay.Instance.IsShowed)
                {
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.starCollectedInGame[1]);
                }
            }
		}
		
		if (value > _thirdStarScore) {
			if (!thirdStarEnabled.activeSelf) {
				thirdStarEnabled.gameObject.SetActive(true);

                if (!Overlay.Instance.IsShowed)
                {
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.starCollectedInGame[2]);
                }

                // Frost is switched on and faded in only the first time the third star is passed.
                if (!scoreFrost.activeSelf) {
                    scoreFrost.SetActive(true);
                    StartCoroutine(Frost());
                }
            }
		}
	}
	/// <summary>
	/// Moves the first and second star markers between the first and third stars' authored centre
	/// heights, by their share of the third threshold; the third star itself stays put. It reads
	/// the current anchors, so calling Initialize again measures from the already moved first star.
	/// </summary>
	protected virtual void SetStars()
	{
        float firstStarInitialY = (firstStar.anchorMin.y + firstStar.anchorMax.y) / 2f;
        float thirdStarInitialY = (thirdStar.anchorMin.y + thirdStar.anchorMax.y) / 2f;

        float firstStarNormalized = MathUtils.Remap(_firstStarScore / _thirdStarScore, 0f, 1f, firstStarInitialY, thirdStarInitialY);

        this.firstStar.anchorMin = new Vector2(firstStar.anchorMin.x, firstStarNormalized);
        this.firstStar.anchorMax = new Vector2(firstStar.anchorMax.x, firstStarNormalized);

		float secondStarNormalized = MathUtils.Remap(_secondStarScore / _thirdStarScore, 0f, 1f, firstStarInitialY, thirdStarInitialY);

        this.secondStar.anchorMin = new Vector2(secondStar.anchorMin.x, secondStarNormalized);
        this.secondStar.anchorMax = new Vector2(secondStar.anchorMax.x, secondStarNormalized);
	}
}
