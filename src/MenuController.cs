/*
 * Manages the map menu buttons. The offer icon is hidden on Awake and shown a frame after Start if
 * an in-app offer is active. The lives and coins buttons, and the wheel button once the wheel is
 * active and level 7 is reached, are scaled in either at once or along two curves. The static
 * menuShowed becomes true when the buttons finish showing, and MapUIController reads it to decide
 * whether the special-offer popup opens right away.
 */
using UnityEngine;
using System.Collections;

public class MenuController : MonoBehaviour {
	public GameObject LivesBtn;
	public GameObject CoinsBtn;
	public GameObject OfferIcon;
	public GameObject WheelBtn;
	public GameObject Others;
	public AnimationCurve sizeCurveX;
	public AnimationCurve sizeCurveY;
	public float timeAnimation;
	
	public GameObject villagersParent;
	
	public static bool menuShowed = false;
	
	void Awake(){
        OfferIcon.SetActive(false);
	}
	
	IEnumerator Start(){
		yield return null;
		ShowOfferIcon();
	}
	
	public void SnowMenuButtons(bool animate){
		// The wheel button is enabled only when the wheel feature is active and the player's
		// highest level is at least 7; the same test gates its scaling.
		if (Singleton<WheelManager>.Instance.Active && Singleton<SaveManager>.Instance.User.MaxLevel >= 7) {
			WheelBtn.SetActive(true);
		}

		if (animate){
			StartCoroutine( animateButtons() );
		}else{
			Others.transform.localScale = Vector3.one;
			LivesBtn.transform.localScale = Vector3.one;
			if (Singleton<WheelManager>.Instance.Active && Singleton<SaveManager>.Instance.User.MaxLevel >= 7) {
				WheelBtn.transform.localScale = Vector3.one;
			}
			CoinsBtn.transform.localScale = Vector3.one;
			menuShowed = true;
		}
	}
	
	IEnumerator animateButtons(){
		float t = 0;
		
		// t advances before the curves are sampled, so the last frame can sample past 1; e.g.
		// timeAnimation 0.5 with a 0.2 s frame samples 0.4, then 0.8, then 1.2.
		while (t < timeAnimation) {
			t += Time.deltaTime;
			
			float scaleValueX = sizeCurveX.Evaluate(t / timeAnimation);
			float scaleValueY = sizeCurveY.Evaluate(t / timeAnimation);

			LivesBtn.transform.localScale = new Vector3(scaleValueX, scaleValueY, 1);	
			CoinsBtn.transform.localScale = new Vector3(scaleValueX, scaleValueY, 1);
			if (Singleton<WheelManager>.Instance.Active && Singleton<SaveManager>.Instance.User.MaxLevel >= 7) {
				WheelBtn.transform.localScale = new Vector3(scaleValueX, scaleValueY, 1);	
			}

			yield return null;
		}

		// Others is not animated; it snaps to full size after the loop.
		Others.transform.localScale = Vector3.one;
		menuShowed = true;
	}

	public void SwitchPeople(){
		villagersParent.SetActive(!villagersParent.activeSelf);
	}
	
	public void ShowOfferIcon(){
        // While special offers are on and one is stored, the in-app offer icon is left as it is.
        if (Singleton<AppConfig>.Instance.SpecialOffersActive && PlayerPrefs.HasKey("CurrentSpecialOffer")) {
            return;
        }
		if (Singleton<AppConfig>.Instance.InApps != null)
		{
			for (int i = 0; i < Singleton<AppConfig>.Instance.InApps.Count; i++) {
				if (Singleton<AppConfig>.Instance.InApps [i].offer != null && Singleton<AppConfig>.Instance.InApps [i].offer.IsOfferActive) {
					OfferIcon.SetActive(true);
					break;
				}
			}
		}
	}

    /// <summary>
    /// Showing the special offer button hides the in-app offer icon; hiding it reruns
    /// ShowOfferIcon.
    /// </summary>
    public void ShowSpecialOfferButton(bool show, SpecialOffer specialOffer = null) {
		if(show){
			OfferIcon.SetActive (false);
		}else{
			ShowOfferIcon ();
		}
    }
}
