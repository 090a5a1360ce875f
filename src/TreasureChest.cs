/**
 * Controls the behaviour of TreasureChest.
 */

using System.Collections;
using UnityEngine;

public class TreasureChest : MapButton{
	/// <summary>
	/// Camera distances for the scale ramp in UpdateChest: scale factor 0 at MAX_DISTANCE or
	/// farther, 1 at MIN_DISTANCE or closer.
	/// </summary>
	public const float MAX_DISTANCE = 110f;
	public const float MIN_DISTANCE = 100f;
	public const float MAX_FOCUS_SCALE = 1.2f;
	public const float MIN_FOCUS_SCALE = 0.7f;
	/// <summary>
	/// Seconds after the open clip starts before ShowElements runs; the longer value applies when
	/// the child Chest has enableSnowgies set.
	/// </summary>
	private const float showElementsDelay = 1.1f;
	private const float showElementsWithSnowgiesDelay = 1.53f;

	
	protected MapUIController mapUIController;

	public string id;
	public GameObject idleParticles;
	public GameObject readyParticles;
	public GameObject clickParticles;
	public GameObject openParticles;
	public Animator animator;
	public GameObject OpenedElements;
	public Renderer boxChestRenderer;
	public float travelTime = 1f;

	private Treasure treasure;
	private bool initialized;
	private int openState = 0;  // 0 - not opened , 1 - could be opened, 2 - already opened

	private Transform originalParent;
	private Vector3 originalPos;
	private Quaternion originalRotation;
	protected Vector3 defaultScale;
	private float remappedDistance = 0f;
	private float focusScaleFactor = 1f;
	/// <summary>
	/// Set in InitTreasureChest from the idle or ready particle set. It is not assigned for an
	/// opened chest, so it can stay null, and SetParticleSystemState then does nothing.
	/// </summary>
	private ParticleSystem[] particleSystemList;
	private int indexAux;
	/// <summary>
	/// True from the start of the opening flight until the chest is back in place; while set,
	/// UpdateChest leaves the scale alone.
	/// </summary>
	private bool inOpeningAnim = false;

	public Treasure Treasure { get { return treasure; } }

	protected override void Start() {
		base.Start();
			
		mapUIController = UIController.Instance as MapUIController;

		interactable = true;

		Messenger.AddListener("UserInfoLoaded", InitTreasureChest);

		// On LOW the chest does not follow camera drags, so UpdateChest runs only from this Start
		// and shows the chest at its default scale.
		if(Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW) {
			Messenger.AddListener("CameraDrag", UpdateChest);
		}
		Messenger.AddListener("BranchUnlockAnimationEnded", BranchUnlocked);
		originalParent = transform.parent;
		originalPos = transform.localPosition;
		originalRotation = transform.localRotation;
		defaultScale = transform.localScale;
		// The chest starts at zero scale with its animator off; UpdateChest decides when it
		// appears.
		transform.localScale = Vector3.zero;
		animator.enabled = false;
		
		// InitTreasureChest also runs on "UserInfoLoaded", so it can be called more than once.
		InitTreasureChest();
		UpdateChest();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		Messenger.RemoveListener("UserInfoLoaded", InitTreasureChest);

		Messenger.RemoveListener("CameraDrag", UpdateChest);
		Messenger.RemoveListener("BranchUnlockAnimationEnded", BranchUnlocked);
	}

	private void UpdateChest() {
		if(inOpeningAnim) {
			return;
		}

		if(initialized) {
			//scales properly the TC regarding the Camera position (distance between the TC and the center of the screen)
			if(Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW) {
				idleParticles.SetActive(false);
				readyParticles.SetActive(false);
				transform.localScale = defaultScale;
				animator.enabled = true;
			} else {
				// only enable animator if is in front of camera (to avoid lags due to registering colliders
				if(gameObject.transform.position.z > Camera.main.transform.position.z + 30) {
					if(gameObject.transform.position.z < Camera.main.transform.position.z + MAX_DISTANCE - 5) {
						if(!animator.enabled) {
							animator.enabled = true;
							SetParticleSystemState(true);
						}
						
						// Uses the full 3D distance. Example: at 105 units InverseLerp gives 0.5,
						// so the scale is defaultScale × 0.95 × 0.5, about 0.475 of default.
						remappedDistance = Mathf.InverseLerp(MAX_DISTANCE, MIN_DISTANCE, Vector3.Distance(transform.position, Camera.main.transform.position));
						focusScaleFactor = MAX_FOCUS_SCALE - 0.25f;
						transform.localScale = (defaultScale * focusScaleFactor) * remappedDistance;
						return;
					}
				}

				// Acts only on the transition out of view, so repeated drags outside the band do
				// not restart the particle coroutines.
				if(animator.enabled) {
					SetParticleSystemState(false);	
					animator.enabled = false;
					transform.localScale = Vector3.zero;
				}
			}
		}
	}
	
	
	private void SetParticleSystemState(bool active) {
		// it's necessary to stop and start again the particles so Shuriken can draw them properly
		// the display problem can be seen when shured is in the middle/bottom of the screen and the player
		// drags the map to make the TC visible
		if(particleSystemList != null) {
			if(active) {
				for(indexAux = 0; indexAux < particleSystemList.Length; indexAux++) {
					StartCoroutine(EnableParticleSystem(particleSystemList[indexAux]));
				}
			} else {
				for(indexAux = 0; indexAux < particleSystemList.Length; indexAux++) {
					StartCoroutine(DisableParticleSystem(particleSystemList[indexAux]));
				}
			}
		}
	}

	private IEnumerator EnableParticleSystem(ParticleSystem particleSystem) {
		// Runs at ten times speed for 0.2 s so the effect fills in quickly, then returns to normal
		// speed.
		particleSystem.playbackSpeed = 10f;
		particleSystem.Play();
		yield return new WaitForSeconds(0.2f);
		particleSystem.playbackSpeed = 1f;
	}
	
	private IEnumerator DisableParticleSystem(ParticleSystem particleSystem) {
		particleSystem.playbackSpeed = 10f;
		yield return new WaitForSeconds(0.2f);
		particleSystem.Stop();
	}

	private void SetActiveFalse() {
		gameObject.SetActive(false);
	}

	private void InitTreasureChest() {
		treasure = Singleton<AppConfig>.Instance.GetTreasure(id);
		if(treasure == null) {
			gameObject.SetActive(false);
			return;
		}
		initialized = true;

		// A progress pref of 1 under the treasure id marks the chest as opened, and this check
		// comes before CanBeOpened.
		if(Singleton<SaveManager>.Instance.User.GetIntProgressPref(treasure.id, 0) == 1) {
			if(animator != null) {
				animator.Play("idle_open");
			}
			idleParticles.SetActive(false);
			readyParticles.SetActive(false);
			openState = 2;
		} else if(CanBeOpened) {
			if(animator != null) {
				animator.Play("cofre_closed");
			}
			idleParticles.SetActive(false);
			readyParticles.SetActive(true);
			openState = 1;
		} else {
			// The chest on the branch right after the level just won on branch 0 starts without
			// idle particles; BranchUnlocked turns them on when the unlock animation ends.
			if(MapController.LevelWon.Number + 1 == treasure.branch && MapController.LevelWon.Branch == 0) {
				if(animator != null) {
					animator.Play("cofre_closed");
				}
				idleParticles.SetActive(false);
				readyParticles.SetActive(false);
			} else {
				if(animator != null) {
					animator.Play("cofre_closed");
				}
				idleParticles.SetActive(true);
				readyParticles.SetActive(false);
			}
		}

		if(openState == 0) {
			particleSystemList = idleParticles.GetComponentsInChildren<ParticleSystem>();
		} else if(openState == 1) {
			particleSystemList = readyParticles.GetComponentsInChildren<ParticleSystem>();
		}
	}

	private void BranchUnlocked() {
		idleParticles.SetActive(true);
	}

	public override bool OnClick(bool ignoreBlock = false) {
		if(base.OnClick(ignoreBlock)) {
			// openState is set to 2 before the opening coroutine starts, so a second tap during the
			// animation returns false.
			if(CanBeOpened && openState != 2) {
				openState = 2;
				TreasureChestController.instance.TreasureChestOpened = this;
				readyParticles.SetActive(false);
				// Needs an object named "TreasureChestContainer" in the scene, which becomes the
				// chest's parent during the flight.
				StartCoroutine(Open(GameObject.Find("TreasureChestContainer").transform));
				return true;
			} else {
				return false;
			}
		}
		return false;
	}

	private bool CanBeOpened {
		get {
			if(treasure != null) {
				// Example: a treasure on level 5, branch 0 checks the score at index (4, 0); a
				// positive score with no opened pref means the chest can be opened.
				Level.LevelIndex levelIndex = new Level.LevelIndex(treasure.level -1, treasure.branch);
				int levelScore = Singleton<SaveManager>.Instance.User.GetScore(levelIndex.CodifiedIndex);
				return (levelScore > 0 && Singleton<SaveManager>.Instance.User.GetIntProgressPref(treasure.id, 0) != 1);
			} else {
				return false;
			}
		}
	}


	private IEnumerator Open(Transform targetTransform) {
		clickParticles.SetActive(true);
		yield return new WaitForSeconds(0.35f);
		TreasureChestController.instance.ShowOverlay();
		mapUIController.HideMenu();
		StartCoroutine(OpenCoroutine(targetTransform));
	}

	private IEnumerator OpenCoroutine(Transform targetTransform) {
		boxChestRenderer.sortingLayerName = "Foreground";
		boxChestRenderer.sortingOrder = 1;
		inOpeningAnim = true;
		transform.SetParent(targetTransform);
		bool inIdle = false;
		float time = 0f;
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestTravels);
		while(time < travelTime) {
			yield return null;
			time += Time.deltaTime;
			// Each frame lerps from the current value with a rising factor, so the chest closes in
			// faster than linearly. Once time reaches travelTime the factor is at least 1, and the
			// assignments after the loop snap it to the target.
			transform.localPosition = Vector3.Lerp(transform.localPosition, Vector3.zero, time/travelTime);
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, time/travelTime);
			transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.identity, time/travelTime);
			if(time > 0.1f && !inIdle) {
				inIdle = true;
				animator.enabled = true;
				animator.Play("idle_transition");
			}
		}
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		animator.enabled = true;
		animator.Play("cofre_anim_open");
		// A Chest component must be found among the children here, and renaming ShowElements
		// requires changing this string.
		Invoke("ShowElements", GetComponentInChildren<Chest>().enableSnowgies ? showElementsWithSnowgiesDelay : showElementsDelay);
		Messenger.Broadcast("OpenTreasureChest");
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestOpens);
		yield return new WaitForSeconds(1f);
		// Open particles are skipped on LOW; OpenedElements appears 1.1 s after the open clip
		// starts.
		if(Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW) {
			openParticles.SetActive(true);
		}
		yield return new WaitForSeconds(0.1f);
		OpenedElements.SetActive(true);
	}

	private void ShowElements() {
		TreasureChestController.instance.AnimElements(treasure.elements);
		Messenger.Broadcast("TreasureChestOpened");
		StartCoroutine(ShowTreasureChestUI());
	}

	private IEnumerator ShowTreasureChestUI() {
		// Waits 0.3 s per element plus 1 s; for example, three elements wait 1.9 s.
		yield return new WaitForSeconds(0.3f*treasure.elements.Length + 1f);
		TreasureChestController.instance.Show();
	}

	
	/// <summary>
	/// Reverses the opening and sets openState back to 0; CanBeOpened still reads the saved
	/// progress pref.
	/// </summary>
	public void Hide() {
		TreasureChestController.instance.Hide();
		TreasureChestController.instance.HideShine();
		StartCoroutine(hideChest());
		TreasureChestController.instance.HideOverlay();
		mapUIController.ShowMenu();
		OpenedElements.SetActive(false);
		openState = 0;
	}


	private IEnumerator hideChest() {
		boxChestRenderer.sortingLayerName = "Default";
		boxChestRenderer.sortingOrder = -3;
		transform.SetParent(originalParent);
		ParticleSystem[] particles = openParticles.GetComponentsInChildren<ParticleSystem>();
		for(int i = 0; i < particles.Length; ++i) {
			particles[i].Stop();
		}
		float time = 0f;
		// time × travelTimePercent is the fraction of the flight completed. "TreasureChestHidden"
		// fires once past 75%, for example after 0.75 s when travelTime is 1.
		float travelTimePercent = 1f/travelTime;
		bool broadcasted = false;
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestTravels);
		while(time < travelTime) {
			yield return null;
			time += Time.deltaTime;
			transform.localPosition = Vector3.Lerp(transform.localPosition, originalPos, time/travelTime);
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, time/travelTime);
			transform.localRotation = Quaternion.Lerp(transform.localRotation, originalRotation, time/travelTime);
			if(!broadcasted && time*travelTimePercent > 0.75f) {
				broadcasted = true;
				Messenger.Broadcast("TreasureChestHidden");
			}
		}
		openParticles.SetActive(false);
		transform.localPosition = originalPos;
		transform.localScale = Vector3.one;
		animator.Play("idle_open");
		// Clearing this lets camera drags rescale the chest again.
		inOpeningAnim = false;
	}

}
