/*
 * Shows and settles an opened treasure chest. Show displays the chest with its localized message.
 * AnimElements builds one icon per reward in a one-, two- or three-slot layout and plays the
 * matching animation. Collect grants the rewards, saves the user and clears the icons.
 * TreasureChestOpened must be set before these calls, and numElems, written by AnimElements,
 * decides which slots HideElements and DestroyElems clear later.
 */
using UnityEngine;
using ElmeNex.Core;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class TreasureChestController : MonoBehaviour
{
		public static TreasureChestController instance;
		public GameObject Treasure, Shine;
		public Animator ElementsAnimator;
		public Text Message;
		public GameObject CoinsElement, SnowgiesElement, SuperAimElement, UndoElement, AirDropElement, SunBlastElement, FireballElement, GrowingBallElement, DoubleBallElement, InfiniteLivesElement;

		public GameObject Anim1Center, 
						  Anim2Left,  Anim2Right,
						  Anim3Left,  Anim3Center, Anim3Right;

		public GameObject ElemParticlesIdle, ElemParticlesOff;
		private int numElems; 
		/// <summary>
		/// Set by Collect and reset by Show, so each shown chest grants its rewards once, however
		/// often Collect is called.
		/// </summary>
		private bool hasBeenCollected = false;

		void Awake()
		{
				instance = this;
		}

		[HideInInspector]
		public TreasureChest TreasureChestOpened;

		public void Collect ()
		{
				if (hasBeenCollected) {
						return;
				}
				hasBeenCollected = true;
				SoundManager.Instance.PlayOneShot (SoundManager.Instance.dailyRewardCollect);

				FrozenUser user = Singleton<SaveManager>.Instance.User;
				// Each reward adds its quantity to the user property of the same name.
				foreach (TreasureElement element in TreasureChestOpened.Treasure.elements) {
						user.IncreaseProperty (element.name, element.quantity);
				}
	
		
				// Marks this chest's id with 1 in the user's progress prefs before saving, then
				// refreshes the active level buttons.
				user.SetIntProgressPref (TreasureChestOpened.id, 1);
				Singleton<SaveManager>.Instance.SaveUser ();
				LevelButton.InitAllActiveLevelButtons ();
				HideElements ();		
		}

		public void Show ()
		{
				hasBeenCollected = false;
				Treasure.SetActive (true);
		
				Message.text = Singleton<Localization>.Instance.Get (TreasureChestOpened.Treasure.message);
				// Replaces the "<coins>" placeholder in the localized text with the chest's coin
				// total.
				if (Message.text.Contains ("<coins>")) {
						Message.text = Message.text.Replace ("<coins>", TreasureChestOpened.Treasure.GetCoins ().ToString ());
				}

				Singleton<AnalyticsManager>.Instance.GameAction (TreasureChestOpened.Treasure.QuantitiesToString (), "chest_unlocked", TreasureChestOpened.Treasure.ToString (), string.Empty, TreasureChestOpened.Treasure.branch);
		}

		public void Hide ()
		{
				Treasure.SetActive (false);
		}

		public void ShowOverlay ()
		{
				ElmeNex.Core.PersistentSingleton<Overlay>.Instance.Show ();
		}

		public void HideOverlay ()
		{
				ElmeNex.Core.PersistentSingleton<Overlay>.Instance.Hide ();
		
		}

		public void ShowShine ()
		{
				StartCoroutine (showShine ());
		}

		private IEnumerator showShine ()
		{
				Shine.SetActive (true);
				Color actualColor = Shine.GetComponent<RawImage> ().color;
				float time = 0;	
				// Fades the shine's alpha from 0 to 1 over 0.2 seconds while keeping its color;
				// after 0.1 seconds the alpha is 0.5.
				while (time < 0.2f) {
						yield return null;
						time += Time.deltaTime;
						Shine.GetComponent<RawImage> ().color = new Color (actualColor.r, actualColor.g, actualColor.b, time / 0.2f);
				}
		}

		public void HideShine ()
		{
				StartCoroutine (hideShine ());
		}
	
		private IEnumerator hideShine ()
		{
				Color actualColor = Shine.GetComponent<RawImage> ().color;
				float time = 0;	
				while (time < 0.2f) {
						yield return null;
						time += Time.deltaTime;
						Shine.GetComponent<RawImage> ().color = new Color (actualColor.r, actualColor.g, actualColor.b, 1 - (time / 0.2f));
				}
				// Deactivated only after the fade to transparent finishes.
				Shine.SetActive (false);
		}

		public void AnimElements (TreasureElement[] elements)
		{
				numElems = elements.Length; 
				int i = 0;
				foreach(TreasureElement element in elements)
				{
						// i counts from 1 and picks the slot within the layout chosen by numElems.
						i++;
						GameObject go = null;
						// The fireball and pre-level fireball names share one prefab.
						if (element.name == "Coins")
								go = Instantiate (CoinsElement);
						else if(element.name == "SnowgiesPowerUps")
								go = Instantiate (SnowgiesElement);
						else if(element.name == "SuperAimPowerUps")
								go = Instantiate (SuperAimElement);
						else if(element.name == "UndoPowerUps")
								go = Instantiate (UndoElement);
						else if(element.name == "BoostersPackPowerUps")
								go = Instantiate (AirDropElement);
						else if (element.name == "SunBlastPowerUps")
                                go = Instantiate (SunBlastElement);
						else if(element.name == "FireballPowerUps" || element.name == "FireballPreLevelPowerUps")
								go = Instantiate (FireballElement);
                        else if (element.name == "GrowingBallPreLevelPowerUps")
								go = Instantiate (GrowingBallElement);
                        else if (element.name == "DoubleBallPreLevelPowerUps")
								go = Instantiate (DoubleBallElement);
						else if(element.name == "InfiniteLives")
								go = Instantiate (InfiniteLivesElement);

						Text txt = go.GetComponentInChildren<Text>();
						if(txt != null)
						{
							// The infinite lives quantity is divided by 60 with integer division:
							// 120 shows "2" and 90 shows "1", followed by the localized hour
							// abbreviation.
							txt.text = element.name == "InfiniteLives" ? (element.quantity/60).ToString() + Singleton<Localization>.Instance.Get("hour_abbr") : element.quantity.ToString();
						} 
				
						if(numElems == 1)
								go.transform.SetParent (Anim1Center.transform);
				
						else if (numElems == 2) {
								if (i == 1)
										go.transform.SetParent (Anim2Left.transform);
								else
										go.transform.SetParent (Anim2Right.transform);
						}
						else if (numElems == 3) {
								if (i == 1) {
										go.transform.SetParent (Anim3Left.transform);
								} else if (i == 2) {
										go.transform.SetParent (Anim3Center.transform);
								} else {
										go.transform.SetParent (Anim3Right.transform);
								}
						}
						// Resets the transform inside its slot; with a zero sizeDelta, the
						// RectTransform's size comes from its anchors alone.
						go.transform.localPosition = Vector3.zero;
						go.transform.localScale = Vector3.one;
						go.transform.localRotation = Quaternion.Euler(Vector3.zero);
						go.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
				}
	
				// The animation clip is chosen by the element count, matching the slots filled
				// above.
				if(numElems == 1)
						ElementsAnimator.Play ("Animation_elements01");
				else if(numElems == 2)
						ElementsAnimator.Play ("Animation_elements02");
				else if(numElems == 3)
						ElementsAnimator.Play ("Animation_elements03");
		}

		private void HideElements()
		{
				if(numElems == 1)
				{
						CreateElemParticle(Anim1Center);
				}
				else if (numElems == 2) {
						CreateElemParticle(Anim2Left);
						CreateElemParticle(Anim2Right);
				} 
				else if (numElems == 3) {
							CreateElemParticle(Anim3Left);
							CreateElemParticle(Anim3Center);
							CreateElemParticle(Anim3Right);				
						
				}
				
				// The off-state particles stay visible through the one-second wait in
				// DestroyElems, after which the slots are emptied and the chest is hidden.
				StartCoroutine(DestroyElems());

		}

		private void CreateElemParticle(GameObject parent)
		{
				GameObject go = Instantiate (ElemParticlesOff);
				go.transform.SetParent (parent.transform);
				go.transform.localPosition = Vector3.zero;
				// Child 0 is the slot's first child, the reward element placed by AnimElements.
				// Destroy is deferred until after the current Update loop, so the reward is
				// removed while the new particle remains.
				Destroy (parent.transform.GetChild (0).gameObject);
		}

		private IEnumerator DestroyElems()
		{
				yield return new WaitForSeconds(1f);
				if(numElems == 1)
				{
						DestroyChildren(Anim1Center);
				}
				else if (numElems == 2) 
				{
						DestroyChildren(Anim2Left);
						DestroyChildren(Anim2Right);
				} 
				else if (numElems == 3) 
				{
						DestroyChildren(Anim3Left);
						DestroyChildren(Anim3Center);
						DestroyChildren(Anim3Right);				
					
				}

				TreasureChestOpened.Hide();
		}

		private void DestroyChildren(GameObject parent)
		{
				// Destroy takes effect only after the current Update loop, so childCount stays the
				// same during this loop and every child is reached.
				for(int i = 0; i < parent.transform.childCount; i++)
				{
						Transform child = parent.transform.GetChild(i);
						Destroy(child.gameObject);
				}
		}
	
}
