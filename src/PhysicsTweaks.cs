/*
 * Runtime tuning panel for 2D physics. Start copies the current values from global gravity, static
 * tuning fields and shared PhysicsMaterial2D references into the sliders and labels. Each slider
 * callback writes its value back to the same source and refreshes its two-decimal label.
 * Heart-related changes also refresh every DroppableObject in the scene. Toggles choose which
 * panel of sliders is shown, and the show button flips the controls and the model together.
 */
using UnityEngine;

using UnityEngine.UI;

/// <summary>
/// Pairs a tab toggle with the panel it reveals; the class is serializable so an array of these
/// pairs can be filled in the inspector.
/// </summary>
[System.Serializable]
public class PhysicsTweaksPanels {
	public Toggle toggle;
	public GameObject panel;
}

public class PhysicsTweaks : MonoBehaviour
{
	public GameObject controls;
	public GameObject model;
	public PhysicsTweaksPanels[] panels;
	public Slider gravitySlider;
	public Slider ballGravitySlider;
	public Slider frictionSlider;
	public Slider bouncinessSlider;
	public Slider bouncerMaxSpeedSlider;
	public Slider holeBorderFrictionSlider;
	public Slider holeBorderBouncinessSlider;
	public Slider wallFrictionSlider;
	public Slider wallBouncinessSlider;
	public Slider heartFrictionSlider;
	public Slider heartBouncinessSlider;
	public Slider heartGravitySlider;
	public Slider snowCoverFrictionSlider;
	public Slider snowCoverBouncinessSlider;
	public Slider cannonMinPowerSlider;
	public Slider cannonMaxPowerSlider;

	public PhysicsMaterial2D defaultMaterial;
	public PhysicsMaterial2D holeBorderMaterial;
	public PhysicsMaterial2D wallMaterial;
	public PhysicsMaterial2D heartMaterial;
	public PhysicsMaterial2D snowCoverMaterial;
	public Text gravityValue;
	public Text ballGravityValue;
	public Text frictionValue;
	public Text bouncinessValue;
	public Text wallFrictionValue;
	public Text wallBouncinessValue;
	public Text holeBorderFrictionValue;
	public Text holeBorderBouncinessValue;
	public Text snowCoverFrictionValue;
	public Text snowCoverBouncinessValue;
	public Text heartsFrictionValue;
	public Text heartsBouncinessValue;
	public Text heartsGravityValue;
	public Text bouncerMaxSpeedValue;
	public Text cannonMinPowerValue;
	public Text cannonMaxPowerValue;

	/// <summary>
	/// Refilled on every heart change rather than reused between changes.
	/// </summary>
	private DroppableObject[] _droppableObjectsInGame;

	// Use this for initialization
	void Start ()
	{	
		// Assigning slider.value can fire the slider's change callback. A value outside the
		// slider's range is clamped, and that clamped value would then be written back to the
		// physics source.
		gravityValue.text = Physics2D.gravity.y.ToString("F2");
		gravitySlider.value = Physics2D.gravity.y;

		ballGravityValue.text = Ball.globalGravityScale.ToString("F2");
		ballGravitySlider.value = Ball.globalGravityScale;

		frictionValue.text = defaultMaterial.friction.ToString("F2");
		frictionSlider.value = defaultMaterial.friction;

		bouncinessValue.text = defaultMaterial.bounciness.ToString("F2");
		bouncinessSlider.value = defaultMaterial.bounciness;

		wallFrictionValue.text = wallMaterial.friction.ToString("F2");
		wallFrictionSlider.value = wallMaterial.friction;
		
		wallBouncinessValue.text = wallMaterial.bounciness.ToString("F2");
		wallBouncinessSlider.value = wallMaterial.bounciness;

		holeBorderFrictionValue.text = holeBorderMaterial.friction.ToString("F2");
		holeBorderFrictionSlider.value = holeBorderMaterial.friction;
		
		holeBorderBouncinessValue.text = holeBorderMaterial.bounciness.ToString("F2");
		holeBorderBouncinessSlider.value = holeBorderMaterial.bounciness;

		snowCoverFrictionValue.text = snowCoverMaterial.friction.ToString("F2");
		snowCoverFrictionSlider.value = snowCoverMaterial.friction;
		
		snowCoverBouncinessValue.text = snowCoverMaterial.bounciness.ToString("F2");
		snowCoverBouncinessSlider.value = snowCoverMaterial.bounciness;

		heartsFrictionValue.text = heartMaterial.friction.ToString("F2");
		heartFrictionSlider.value = heartMaterial.friction;
		
		heartsBouncinessValue.text = heartMaterial.bounciness.ToString("F2");
		heartBouncinessSlider.value = heartMaterial.bounciness;

		heartsGravityValue.text = DroppableObject.gravityScale.ToString("F2");
		heartGravitySlider.value = DroppableObject.gravityScale;

		bouncerMaxSpeedValue.text = BouncerObject.bounceSpeed.ToString("F2");
		bouncerMaxSpeedSlider.value = BouncerObject.bounceSpeed;

		// Both cannon sliders start from the single Cannon.FIREPOWER value, and both callbacks
		// write that same field, so whichever slider moved last sets it.
		cannonMinPowerValue.text = Cannon.FIREPOWER.ToString("F2");
		cannonMinPowerSlider.value = Cannon.FIREPOWER;
		
		cannonMaxPowerValue.text = Cannon.FIREPOWER.ToString("F2");
		cannonMaxPowerSlider.value = Cannon.FIREPOWER;
	}


	private void UpdateHearts() {
		// Update the hearts in the scene, found again on each change so that hearts spawned or
		// destroyed since the last one are taken into account
		_droppableObjectsInGame = FindObjectsOfType<DroppableObject>();
		
		foreach(DroppableObject heart in _droppableObjectsInGame) {
			// Gravity scale is stored on each rigidbody, so a new DroppableObject.gravityScale
			// reaches hearts already in the scene only through this loop.
			heart.GetComponent<Rigidbody2D>().gravityScale = DroppableObject.gravityScale;
			// Turning each collider off and on again makes the physics engine rebuild it, so edits
			// to the shared heart material take effect on colliders that already exist.
			heart.GetComponent<Collider2D>().enabled = false;
			heart.GetComponent<Collider2D>().enabled = true;
		}
	}

	/// <summary>
	/// Both objects are flipped, so if they start in matching states they stay matched, and if they
	/// start opposite they stay opposite.
	/// </summary>
	public void OnShowClicked() {
		controls.SetActive(!controls.activeSelf);
		model.SetActive(!model.activeSelf);
	}

	public void OnGravityValueChanged(float value) {
		// Only a vertical component is kept: a slider value of -9.81 gives gravity (0, -9.81), and
		// any horizontal gravity is dropped.
		Physics2D.gravity = Vector2.up * value;
		gravityValue.text = value.ToString("F2");
	}

	public void OnBallGravityValueChanged(float value) {
		Ball.globalGravityScale = value;
		ballGravityValue.text = value.ToString("F2");
	}

	/// <summary>
	/// These materials are shared by every collider that uses them; if they are project assets,
	/// edits made in the editor's play mode remain in them after play stops.
	/// </summary>
	public void OnFrictionValueChanged(float value) {
		defaultMaterial.friction = value;
		frictionValue.text = value.ToString("F2");
	}

	public void OnBouncinessValueChanged(float value) {
		defaultMaterial.bounciness = value;
		bouncinessValue.text = value.ToString("F2");
	}

	public void OnBouncerMaxSpeedValueChanged(float value) {
		BouncerObject.bounceSpeed = value;
		bouncerMaxSpeedValue.text = BouncerObject.bounceSpeed.ToString("F2");
	}

	public void OnHoleBorderFrictionValueChanged(float value) {
		holeBorderMaterial.friction = value;
		holeBorderFrictionValue.text = holeBorderMaterial.friction.ToString("F2");
	}

	public void OnHoleBorderBouncinessValueChanged(float value) {
		holeBorderMaterial.bounciness = value;
		holeBorderBouncinessValue.text = holeBorderMaterial.bounciness.ToString("F2");
	}

	public void OnWallFrictionValueChanged(float value) {
		wallMaterial.friction = value;
		wallFrictionValue.text = wallMaterial.friction.ToString("F2");
	}

	public void OnWallBouncinessValueChanged(float value) {
		wallMaterial.bounciness = value;
		wallBouncinessValue.text = wallMaterial.bounciness.ToString("F2");
	}

	public void OnHeartFrictionValueChanged(float value) {
		heartMaterial.friction = value;
		heartsFrictionValue.text = heartMaterial.friction.ToString("F2");
		UpdateHearts();
	}

	public void OnHeartBouncinessValueChanged(float value) {
		heartMaterial.bounciness = value;
		heartsBouncinessValue.text = heartMaterial.bounciness.ToString("F2");
		UpdateHearts();
	}

	/// <summary>
	/// The static value is what newly created hearts read, and UpdateHearts pushes it to the hearts
	/// that already exist.
	/// </summary>
	public void OnHeartGravityValueChanged(float value) {
		DroppableObject.gravityScale = value;
		heartsGravityValue.text = DroppableObject.gravityScale.ToString("F2");
		UpdateHearts();
	}

	public void OnSnowCoverFrictionValueChanged(float value)
	{
		snowCoverMaterial.friction = value;
		snowCoverFrictionValue.text = snowCoverMaterial.friction.ToString("F2");
	}

	public void OnSnowCoverBouncinessValueChanged(float value)
	{
		snowCoverMaterial.bounciness = value;
		snowCoverBouncinessValue.text = snowCoverMaterial.bounciness.ToString("F2");
	}
	
	public void OnCannonMinPowerValueChanged(float value)
	{
		Cannon.FIREPOWER = value;
		cannonMinPowerValue.text = Cannon.FIREPOWER.ToString("F2");
	}
	
	public void OnCannonMaxPowerValueChanged(float value)
	{
		Cannon.FIREPOWER = value;
		cannonMaxPowerValue.text = Cannon.FIREPOWER.ToString("F2");
	}

	public void OnToggleClicked(Toggle toggle) {
		// Shows only the panel whose toggle was passed in and hides all the others; a toggle that
		// is not in the list hides every panel.
		foreach(PhysicsTweaksPanels ptp in panels) {
			ptp.panel.SetActive(ptp.toggle==toggle);
		}
	}

}
