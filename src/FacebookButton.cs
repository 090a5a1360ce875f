/*
 * Facebook login button whose label switches between localized login and logout texts by polling
 * the login state every frame. Start hides it. The handlers react to login, progress updates and
 * logout by closing the loading overlay, hiding or showing the button, and resetting the special
 * offer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FacebookButton : MonoBehaviour
{
	public Text buttonText = null;
	public bool deactivateOnLogin = true;

	private void Awake() {
		if (Application.isWebPlayer) {
			gameObject.SetActive(false);
		}
	}

	private void Start() {
		gameObject.SetActive(false);
	}

	private void Update() {
		if (FrozenPeggleFacebookManager.IsUserLogged) {
			buttonText.text = Singleton<Localization>.Instance.Get("facebook_logout");
		} else {
			buttonText.text = Singleton<Localization>.Instance.Get ("facebook_login");
		}
	}

	private void OnDestroy() {
	}

	public void ButtonClicked () {
	}
	public void Deactivate(bool subscribeToLogout = true) {
		gameObject.SetActive(false);
	}

	private void OnUserLoggedIn(bool loggedIn) {
		Messenger.Broadcast<Action>("CloseLoading", null);
	}

	private void UserProgresUpdated() {
		// When GameLandscape is open and the saved max level is below the selected level, the map
		// scene is loaded instead.
		if (SceneManager.GetActiveScene().name == "GameLandscape" && Singleton<SaveManager>.Instance.User.MaxLevel < Level.Instance.SelectedLevel.number) {
			Overlay.Instance.LoadLevel ("Castle_Zone_Water", null, false, true);
		} else {
			Messenger.Broadcast<Action> ("CloseLoading", null);
			
			// this != null uses Unity's overloaded check, which is false once the component has
			// been destroyed.
			if (deactivateOnLogin && this != null && gameObject != null) {
				Deactivate();
			}
			SpecialOffer.ResetSpecialOffer();
		}
	}

	private void OnUserLoggedOut(bool loggedOut) {
		if (gameObject != null) {
			gameObject.SetActive (true);
		}
		SpecialOffer.ResetSpecialOffer();
	}
}
