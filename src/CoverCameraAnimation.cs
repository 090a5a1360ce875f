/*
 * Plays the cover screen's camera tilt into the map. On the first load the camera is posed at
 * startingAngle, scrolling is disabled, and the component waits for the Play button. The button
 * starts a coroutine that tilts the camera toward endAngle and then ends the cover. Later loads
 * jump straight to the end pose and end the cover after 0.7 s. The static flags carry this state
 * across scene loads and are read by other code.
 */
using UnityEngine;
using System.Collections;
using ElmeNex.Core;

public class CoverCameraAnimation : MonoBehaviour {
	
	/// <summary>
	/// Statics outlive scene reloads; firstRun decides whether the intro is played at all.
	/// </summary>
	public static bool printBtn = true;
	public static bool inCover = true;
	public static bool firstRun = true;
	
	public Camera mainCamera;
	public GameObject cameraScrollCanvas;
	public AnimationCurve animationCurve;
	
	public float startingAngle	= -40f;
	public float endAngle;
	public float transitionTime	= 5f;
	public float allowScrollTime = 3f;
	public float checkDailySendLivesTime = 4f;
	
	public float x = 0.32f;
	public float y = 0.64f;
	public float w = 0.36f;
	public float h = 0.12f;
	
	public GameObject FacebookButton;
	public GameObject PlayButton;

	public static bool transitioning;
	
	void Awake() {
		inCover = true;
		transitioning = false;
	}
	
	void Start () {
		// The frame rate is raised to 60 during the cover and lowered to 30 once it ends.
		Application.targetFrameRate = 60;
		
		if (firstRun) {
			Vector3 euler 	 = mainCamera.transform.localRotation.eulerAngles;
			euler.x 		 = startingAngle;
			mainCamera.transform.localRotation = Quaternion.Euler(euler);
			cameraScrollCanvas.SetActive (false);
			firstRun = false;
			Singleton<AnalyticsManager>.Instance.PlayerInfo();
			Singleton<AnalyticsManager>.Instance.PageView("cover", string.Empty, string.Empty);
			(GameObject.Instantiate (Resources.Load ("CoverEffects")) as GameObject).transform.SetParent (transform, true);
			
			// SetAsLastSibling moves each button to the end of its parent's child list, so Unity
			// UI draws it on top.
			FacebookButton.transform.SetAsLastSibling ();
			PlayButton.transform.SetAsLastSibling ();
		} else {
			Vector3 euler 					= mainCamera.transform.localRotation.eulerAngles;
			euler.x 						= endAngle;
			mainCamera.transform.localRotation = Quaternion.Euler(euler);
			cameraScrollCanvas.SetActive (true);
			(UIController.Instance as MapUIController).ShowMenuButtons(false);
			Invoke ("BroadcastCoverAnimationEnded", 0.7f);
		}
	}
	
	/// <summary>
	/// Every way off the cover passes through here. It resets the flags and destroys this object,
	/// so it must be the last step.
	/// </summary>
	private void BroadcastCoverAnimationEnded() {
		Messenger.Broadcast ("CoverAnimationEnded");
		Application.targetFrameRate = 30;
		Singleton<AnalyticsManager>.Instance.PageView("main_map", string.Empty, string.Empty);	
		inCover = false;
		transitioning = false;
		Destroy (gameObject);
	}
	
	/// <summary>
	/// This guard ignores repeat taps so only one animation coroutine starts.
	/// </summary>
	bool playButtonAlreadyClicked = false;
	public void PlayButtonClicked() {
		if (playButtonAlreadyClicked)
			return;
		
		playButtonAlreadyClicked = true;
		transitioning = true;
		
		Messenger.Broadcast ("CoverPlayButtonClicked");
		
		printBtn = false;
		
		SoundManager.Instance.PlayOneShot (SoundManager.Instance.dailyRewardCollect, 1f, 0f);
		SoundManager.Instance.PlayOneShot (SoundManager.Instance.coverToMap, 1f, 0f);
		StartCoroutine (AnimateCoverCamera (this.transitionTime));
		Singleton<AnalyticsManager>.Instance.NavigationAction ("play_cover", "cover", "main_map", string.Empty);
	}
	
	private IEnumerator AnimateCoverCamera(float transitionTime) {
		float elapsedTime = 0.0f;
		while(elapsedTime < transitionTime) {
			Vector3 rotation =  mainCamera.transform.localRotation.eulerAngles;
			// elapsedTime / transitionTime runs from 0 to 1; at 2.5 s of 5 s, the curve is sampled
			// at 0.5 and the result blends the two angles.
			rotation.x 		 = Mathf.Lerp(startingAngle, endAngle, animationCurve.Evaluate(elapsedTime / transitionTime));
			mainCamera.transform.localRotation = Quaternion.Euler(rotation);
			
			// Broadcast every frame so listeners react as if the camera had been dragged.
			Messenger.Broadcast ("CameraDrag");
			
			if (elapsedTime >= allowScrollTime)
				cameraScrollCanvas.SetActive (true);
			
			// Zeroing the field makes this fire only once; a value of 0 in the Inspector disables
			// it entirely.
			if (elapsedTime >= checkDailySendLivesTime && checkDailySendLivesTime != 0) {
				checkDailySendLivesTime = 0;
				Messenger.Broadcast("CoverCameraAnimEnded");
			}
			
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		// The last frame can stop short of 1, so the camera is snapped exactly to endAngle.
		Vector3 rot     = mainCamera.transform.localRotation.eulerAngles;
		rot.x           = endAngle;
		mainCamera.transform.localRotation = Quaternion.Euler(rot);
		(UIController.Instance as MapUIController).ShowMenuButtons(true);
		BroadcastCoverAnimationEnded();
	}
}
