/*
 * Runs a persistent overlay that covers scene changes with a fade image, a ray-blocking layer and
 * a loading tooltip panel. LoadLevel resets the error visuals, removes the old scene's EventSystem
 * and calls ShowLevel. ShowLevel shows the tooltip, waits for its animation and then loads the
 * target scene, going through BufferScene unless the load is additive. When "LevelLoaded" arrives
 * with a camera, OnLevelLoaded destroys the object given to LoadLevel and calls HideLevel, which
 * ends the panel and broadcasts "OverlayHidden".
 */
using ElmeNex.Core;
using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

public class Overlay : PersistentSingleton<Overlay> {

	public string loadedLevel;
	/// <summary>
	/// Length of a fade in unscaled seconds: AnimateFade measures it with
	/// Time.realtimeSinceStartup, so fades still run while Time.timeScale is zero.
	/// </summary>
	public float transitionTime;
	public float tooltipWait = 2f;
	public string tooltipPanelPrefabPath;
	public string tooltipPanelBonusPrefabPath;
	public string assetBundleSliderPrefabPath;
	public string connectionErrorPrefabPath;
	public AnimatorOverrideController summerTransitionAnimatorLight;

	private GameObject _tooltipPanel, _summerTooltipPanel;
	private Animator _tooltipPanelAnimator;
	private GameObject _assetBundleSliderObj, _connectionErrorObj;
	private Canvas _canvas, _canvasSummer;
	private TextMesh _loadingText, _loadingTextSummer;
	private Slider _assetBundleSlider;
	private GameObject _toDestroy;
	private Image _fade;
	private CanvasGroup _levelRayBlocker;
	private string _level;
	private float _tooltipShowedTime;
	private bool isShowed;

	private Animator _dreamEffectsAnimator;

	void Awake () {
		DontDestroyOnLoad(gameObject);

		_tooltipPanel = Instantiate(Resources.Load(tooltipPanelPrefabPath), transform.TransformPoint(new Vector3(0f, 9.429595f, -3.68f)), Quaternion.identity) as GameObject;
		_tooltipPanel.transform.SetParent(transform);
		_tooltipPanel.SetActive(false);
		_tooltipPanelAnimator = _tooltipPanel.GetComponent<Animator>();
		// Child order is a precondition: child 0 must carry the fade Image and child 1 the
		// CanvasGroup that blocks rays.
		_fade = transform.GetChild(0).GetComponent<Image>();
		_levelRayBlocker = transform.GetChild(1).GetComponent<CanvasGroup>();
		// The tooltip panel is already inactive here, and this search skips inactive objects by
		// default, so the panel's Animator is not the one returned.
		_dreamEffectsAnimator = GetComponentInChildren<Animator>();

		loadedLevel = SceneManager.GetActiveScene().name;
		Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
		Messenger.MarkAsPermanent("LevelLoaded");

	}

	public override void OnDestroy () {
		base.OnDestroy();
		Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
	}

	public bool IsShowed {
		get { return isShowed; }
	}

	public void Show () {
		// Fades are started by name, so this stops a running fade and two fades do not overlap.
		StopCoroutine("AnimateFade");
		_levelRayBlocker.gameObject.SetActive(false);

		StartCoroutine("AnimateFade", 0.6f);
	}

	public void Hide () {
		StartCoroutine("AnimateFade", 0f);
	}

	public void ShowLevel (bool additive = true, bool showEffect = true) {
		// Stops a running fade and any earlier tooltip or load sequence on this object, so only
		// the new sequence runs.
		StopAllCoroutines();
		_levelRayBlocker.gameObject.SetActive(true);
		StartCoroutine(ShowTooltip(additive, showEffect));
		isShowed = true;
	}

	public void HideLevel () {
		if (_summerTooltipPanel != null) {
			_summerTooltipPanel.GetComponent<Animator>().SetTrigger("End");
		} else if (_tooltipPanelAnimator.isInitialized) {
			_tooltipPanelAnimator.SetTrigger("End");
		}

		_levelRayBlocker.gameObject.SetActive(false);
		isShowed = false;
		Messenger.Broadcast("OverlayHidden");
	}

	public void LoadLevel (string level, GameObject toDestroy, bool additive = false, bool showEffect = true) {
		ResetItems();

		// The rest of toDestroy lives until OnLevelLoaded; only its EventSystem is removed now.
		_toDestroy = toDestroy;
		_level = level;
		loadedLevel = level;

		if (toDestroy != null) {
			EventSystem toDestroyEventSystem = toDestroy.GetComponentInChildren<EventSystem>();
			if (toDestroyEventSystem != null) {
				Destroy(toDestroyEventSystem.gameObject);
			}
		}

		// Turn off summer light
		if (Level.Instance.SelectedLevel.branch > 0) {
			// Branches above zero switch off the SummerFlare, but only when leaving GameLandscape;
			// branch zero or below plays the transition sound instead.
			bool showBonusStuff = false;
			showBonusStuff = SceneManager.GetActiveScene().name == "GameLandscape";

			if (showBonusStuff) {
				SummerFlare summerFlare = FindObjectOfType<SummerFlare>();
				if (summerFlare != null) {
					summerFlare.LightOff();
				} else {
					Debug.LogWarning("Overlay: summerFlare is null");
				}
			}
		} else {
			// Play SFX
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.mapToLevelTransition);
		}

		ShowLevel(additive, showEffect);
	}

	private void OnLevelLoaded (Camera newCamera) {
		// With _level cleared, a later LoadLevel coroutine, such as the one ShowEffects starts,
		// loads nothing.
		_level = null;

		if (_toDestroy != null) {
			Destroy(_toDestroy);
		}

		_fade.canvas.worldCamera = newCamera;
		_fade.enabled = false;
		HideLevel();
	}

	public void ShowEffects () {
		StartCoroutine(ShowTooltip(false, true));
	}

	public void HideEffects () {
		_dreamEffectsAnimator.Play("Hide");
	}

  /*===========================
  *
  * COROUTINES
  *
  ============================*/

  Color originalFadeColor;
	float from;
	float initialTime;
	float t;
	float normalizedTime;
  
	private IEnumerator AnimateFade (float to) {

		if (to > 0f) {
			isShowed = true;
		}
		
		_fade.enabled = true;
		originalFadeColor = _fade.color;
		from = _fade.color.a;
		initialTime = Time.realtimeSinceStartup;
		t = 0f;
		

		// Example: transitionTime 0.5, from 0, to 0.6; after 0.25 s normalizedTime is 0.5 and
		// alpha 0.3. If transitionTime is zero the loop is skipped and alpha jumps to the target.
		while (t < transitionTime) {
			normalizedTime = Mathf.Clamp01(t / transitionTime);
			originalFadeColor.a = Mathf.Lerp(from, to, normalizedTime);
			_fade.color = originalFadeColor;

			yield return new WaitForSecondsRealtime(1f / 60f);
			t = Time.realtimeSinceStartup - initialTime;
		}

		// The loop exits before reaching the end value, so the exact target alpha is set here.
		originalFadeColor.a = to;
		_fade.color = originalFadeColor;
      
		// Only a fade to fully clear disables the image and reports the overlay hidden; a fade up
		// leaves isShowed true.
		if (to == 0f) {
			Color toColor = _fade.color;
			toColor.a = to;
			_fade.color = toColor;
			_fade.enabled = false;
			isShowed = false;
			Messenger.Broadcast("OverlayHidden");
		} 
	}
	
	private IEnumerator ShowTooltip(bool additive, bool showEffect = true) {
		isShowed = true;
		// Load Day prefab
		if (Level.Instance.SelectedLevel.branch <= 0) {
			// Deactivating and reactivating the panel restarts its Animator when showEffect is
			// set.
			if (showEffect){
				_tooltipPanel.SetActive(false);
			}
			_tooltipPanel.SetActive(true);
		} else {
			// Load summer DnD
			_summerTooltipPanel = Instantiate(Resources.Load(tooltipPanelBonusPrefabPath), transform.TransformPoint(new Vector3(0f, 9.429595f, -3.68f)), Quaternion.identity) as GameObject;
			_summerTooltipPanel.transform.SetParent(transform);

			if (AppConfig.Instance.Quality == QualityLevel.LOW) {
				_summerTooltipPanel.GetComponent<Animator>().runtimeAnimatorController = summerTransitionAnimatorLight;
			}
		}

		yield return new WaitForSeconds(Level.Instance.SelectedLevel.branch <= 0 ? 0.4f : 1.24f); // 1.24f = tiempo de la animación del tooltip

		_tooltipShowedTime = Time.time;
		StartCoroutine(LoadLevel(additive));
	}

	private IEnumerator WaitForTooltipTime (System.Action callback) {
		while (Time.time - _tooltipShowedTime < tooltipWait) {
			yield return null;
		}

		callback();
	}

	private IEnumerator LoadLevel (bool additive) {
		if (_level != null) {
			if (!additive) {
				// A full load passes through BufferScene and unloads unused assets before loading
				// the target.
				AsyncOperation asyncOp = SceneManager.LoadSceneAsync("BufferScene");
				while(!asyncOp.isDone) {
					yield return null;
				}

				_fade.color = Color.clear;

				yield return Resources.UnloadUnusedAssets();
			}
			// This coroutine does not wait for the target load; OnLevelLoaded does the cleanup
			// once LevelLoaded arrives.
			SceneManager.LoadSceneAsync(_level, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
			_fade.color = Color.clear;
		}

	}
	
	public void SetFadeColor (Color newFadeColor) {
		// Keeps the current alpha so recolouring does not disturb a fade: with alpha 0.6, passing
		// opaque red gives red at 0.6.
		newFadeColor.a = _fade.color.a;
		_fade.color = newFadeColor;
	}

	public void DestroyTooltipPanel () {
		if (_summerTooltipPanel != null) {
			Destroy(_summerTooltipPanel);
			_summerTooltipPanel = null;
			Resources.UnloadUnusedAssets();
		}

		if (_assetBundleSliderObj != null) {
			Destroy(_assetBundleSliderObj);
			// The destroyed slider is not set to null, but Unity's null check treats a destroyed
			// object as null, so the next progress call builds a new one.
			_assetBundleSlider = null;
		}

		_tooltipPanel.SetActive(false);
	}

	public void SetProgressAssetBundleLoading (float progress) {
		if (_assetBundleSliderObj == null) {
			_assetBundleSliderObj = Instantiate(Resources.Load(assetBundleSliderPrefabPath), transform.TransformPoint(new Vector3(0f, 9.429595f, -3.68f)), Quaternion.identity) as GameObject;
			_assetBundleSliderObj.transform.SetParent(transform);
			_assetBundleSlider = _assetBundleSliderObj.GetComponentInChildren<Slider>();
		}

		// Example: 0.5 fills half the slider; 1 or more fills it and hides the object, which stays
		// cached.
		_assetBundleSlider.value = progress;

		if (progress >= 1f) {
			_assetBundleSliderObj.SetActive(false);
		}
	}

	public void ShowGenericError () {
		Messenger.Broadcast("ShowMessage", Localization.Instance.Get("error_alert"), (Action)(() => {}));
	}

	public void ShowConnectionError () {
		Messenger.Broadcast("ShowMessage", Localization.Instance.Get("connection_error")+". "+Localization.Instance.Get("connection_error_detail"), (Action)(() => {}));
	}

	public void ShowLevelNotDownloadedError () {
		if (_summerTooltipPanel != null) {
			// Caches the canvas and text of whichever panel is current so ResetItems can restore
			// them.
			_canvasSummer = _summerTooltipPanel.GetComponentInChildren<Canvas>();
			_loadingTextSummer = _summerTooltipPanel.GetComponentInChildren<TextMesh>();
		} else {
			_canvas = _tooltipPanel.GetComponentInChildren<Canvas>();
			_loadingText = _tooltipPanel.GetComponentInChildren<TextMesh>();
		}
		
		if(_canvas != null) {
			_canvas.gameObject.SetActive(false);
		}

		if(_canvasSummer != null) {
			_canvasSummer.gameObject.SetActive(false);
		}

		if(_loadingText != null) {
			_loadingText.gameObject.SetActive(false);
		}

		if(_loadingTextSummer != null) {
			_loadingTextSummer.gameObject.SetActive(false);
		}

		if (_assetBundleSliderObj != null) {
			_assetBundleSliderObj.SetActive(false);
		}

		if (_connectionErrorObj == null) {
			_connectionErrorObj = Instantiate(Resources.Load(connectionErrorPrefabPath), transform.TransformPoint(new Vector3(0f, 9.429595f, -3.68f)), Quaternion.identity) as GameObject;
			_connectionErrorObj.transform.SetParent(transform);
		}

		_connectionErrorObj.SetActive(true);
	}

	private void ResetItems () {
		// Undoes ShowLevelNotDownloadedError; LoadLevel calls this first so each load starts with
		// loading visuals shown and the error panel hidden.
		if(_canvas != null) {
			_canvas.gameObject.SetActive(true);
		}

		if(_canvasSummer != null) {
			_canvasSummer.gameObject.SetActive(true);
		}

		if(_loadingText != null) {
			_loadingText.gameObject.SetActive(true);
		}

		if(_loadingTextSummer != null) {
			_loadingTextSummer.gameObject.SetActive(true);
		}

		if (_connectionErrorObj != null) {
			_connectionErrorObj.SetActive(false);
		}
	}
}
