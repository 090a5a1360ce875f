/*
 * A map button that grows as a spline trail passes it. At low quality it hides children whose
 * names contain Shadow and skips the resize in Start. Otherwise Start finds the trail on the same
 * spline, and each map drag rescales the button from the trail's progress and turns the pivot to
 * match the camera parent's direction.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResizableMapButton : MapButton
{
    public const float MAX_DISTANCE = 110;
    public const float MIN_DISTANCE = 100;
    public const float MAX_FOCUS_SCALE = 1.2f;
    public const float MIN_FOCUS_SCALE = 0.7f;
    public const float SEPARATION = 5.4f;

	public float canvasScaleFactor = 1;
	public float canvasScaleFocusWeight = 3;
	public SplineBase path;
	SplineTrail trail;
	public float extraSeparation = 0;
	[HideInInspector] public float distance;
	public Transform pivot;
	protected Vector3 _defaultCanvasScale;
	protected Vector3 _defaultScale;
    float remappedDistance;
    float focusScaleFactor;
    float previousScale;


	protected virtual void Awake () {
		_defaultScale = transform.localScale;
		if (AppConfig.Instance.Quality == QualityLevel.LOW) {
			var shadows = GetComponentsInChildren<Transform> ();
			for (int i = 0; i < shadows.Length; i++) {
				if (shadows[i].name.Contains("Shadow")) {
					shadows[i].gameObject.SetActive (false);
				}
			}
		}
	}

	protected override void Start ()
	{
		base.Start ();	
		GetTrail ();
		if (AppConfig.Instance.Quality != QualityLevel.LOW) {
			UpdateTransform ();
		}
	}
	


	protected override void OnMapDragged() {
		UpdateTransform ();
	}

	protected virtual void UpdateTransform() {
		if (path != null) {
			if (trail != null) {
                // The result is 0 before trail position (distance+5)/Length and 1 from
                // (distance+22)/Length: with Length 1000 and distance 100, a position of 0.1135
                // gives 0.5.
                remappedDistance = Mathf.InverseLerp((distance + 5f) / path.Length,
                    (distance + 22f) / path.Length, trail.Position);
                
                focusScaleFactor = 0.95000005f;
				transform.localScale = _defaultScale * focusScaleFactor * remappedDistance;
                
                // When the scale first leaves zero, every child Image is marked dirty so its
                // graphics are rebuilt.
                if (previousScale == 0)
                {
                    if (transform.localScale.x != 0)
                    {
                        var allImages = GetComponentsInChildren<Image>();
                        foreach (Image image in allImages)
                            image.SetAllDirty();
                    }
                }

				previousScale = transform.localScale.x;
				
			} else {
				GetTrail ();
			}
		}
		if (pivot != null) {
			pivot.forward = Camera.main.transform.parent.forward;
		}
	}
		

	void GetTrail() {
		var trails = GameObject.FindObjectsOfType<SplineTrail> ();
		foreach (var t in trails) {
			// If several trails match, the last one found is kept; if none match, trail stays null
			// and UpdateTransform retries.
			if (t.Spline == path) {
				trail = t;
			}
		}
	}
}
