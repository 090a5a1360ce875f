/*
 * Maps five UI sliders onto three warp shader floats on a set of renderers and onto the main
 * camera's field of view and pitch. Start caches each slider's child Text label and positions each
 * slider at its default. The change handlers treat the slider value as a 0–1 fraction, turn it
 * back into a real value with Lerp over the inspector min/max, apply it and show it on the label.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarpMaterialSliders : MonoBehaviour
{
		public Renderer[]	renderers;
		public Slider		exponentSlider;
		public Slider		distanceSlider;
		public Slider		amountSlider;
		public Slider		fieldOfViewSlider;
		public Slider		cameraAngleSlider;

		Text exponentText;
		Text distanceText;
		Text amountText;
		Text fieldOfViewText;
		Text cameraAngleText;

		public float		minExponent;
		public float		maxExponent;

		public float		minDistance;
		public float		maxDistance;

		public float		minAmount;
		public float		maxAmount;

		public float		minFOV;
		public float		maxFOV;

		public float		minAngle;
		public float		maxAngle;

		/// <summary>
		/// Defaults are in real units, not slider positions; for example, with minFOV 30 and maxFOV
		/// 90, the 60 default becomes slider position 0.5.
		/// </summary>
		float	defaultExponent = 3.61f;
		float	defaultDistance = 88f;
		float	defaultAmount = 0.03f;
		float	defaultFieldOfView = 60f;
		float	defaultCameraAngle = 32;

		public void Start ()
		{
				exponentText = exponentSlider.GetComponentInChildren<Text> ();
				distanceText = distanceSlider.GetComponentInChildren<Text> ();
				amountText = amountSlider.GetComponentInChildren<Text> ();
				fieldOfViewText = fieldOfViewSlider.GetComponentInChildren<Text> ();
				cameraAngleText = cameraAngleSlider.GetComponentInChildren<Text> ();


				// InverseLerp clamps to 0–1, so a default outside its min/max range pins the
				// slider to that end.
				exponentSlider.value = Mathf.InverseLerp (minExponent, maxExponent, defaultExponent);
				distanceSlider.value = Mathf.InverseLerp (minDistance, maxDistance, defaultDistance);
				amountSlider.value = Mathf.InverseLerp (minAmount, maxAmount, defaultAmount);
				fieldOfViewSlider.value = Mathf.InverseLerp (minFOV, maxFOV, defaultFieldOfView);
				cameraAngleSlider.value = Mathf.InverseLerp (minAngle, maxAngle, defaultCameraAngle);
		}

		public void OnExponentValueChanged (float value)
		{
				float newValue = Mathf.Lerp (minExponent, maxExponent, value);

				// Renderer.material gives each renderer its own material instance, so the change
				// stays on these renderers rather than on the shared asset.
				for (int i = 0; i < renderers.Length; i++)
						renderers [i].material.SetFloat ("_WarpExponent", newValue);

				exponentText.text = newValue.ToString ("F2");
		}

		public void OnDistanceValueChanged (float value)
		{
				float newValue = Mathf.Lerp (minDistance, maxDistance, value);

				for (int i = 0; i < renderers.Length; i++)
						renderers [i].material.SetFloat ("_StartDistance", newValue);

				// The cast truncates, so a distance of 88.7 shows as "88".
				distanceText.text = ((int)newValue).ToString ();
		}

		public void OnAmountValueChanged (float value)
		{
				float newValue = Mathf.Lerp (minAmount, maxAmount, value);

				for (int i = 0; i < renderers.Length; i++)
						renderers [i].material.SetFloat ("_WarpAmount", newValue);

				amountText.text = newValue.ToString ("F2");
		}

		public void OnFOVValueChanged (float value)
		{
				Camera.main.fieldOfView = Mathf.Lerp (minFOV, maxFOV, value);

				fieldOfViewText.text = ((int)Camera.main.fieldOfView).ToString ();
		}

		public void OnCameraAngleValueChanged (float value)
		{
				float newValue = Mathf.Lerp (minAngle, maxAngle, value);

				// Only the x (pitch) angle is replaced; the camera's current y and z angles are
				// kept.
				Camera.main.transform.eulerAngles = new Vector3 (newValue, Camera.main.transform.eulerAngles.y, Camera.main.transform.eulerAngles.z);

				cameraAngleText.text = ((int)newValue).ToString ();
		}
}
