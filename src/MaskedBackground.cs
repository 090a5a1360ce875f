/*
 * Controls a mesh's material so a circle or square mask texture can be placed, scaled and shown or
 * hidden over a world or material-space point. SetConfiguration sets texture, scale and position
 * together and then shows or hides the mask. AnimateMask fades the material color's alpha and runs
 * an optional callback at the end.
 */
using UnityEngine;
using System.Collections;

public class MaskedBackground : MonoBehaviour {

    public enum MaskShape { CIRCLE, SQUARE };
    
	public Texture circleSprite;
	public Texture squareSprite;

    /// <summary>
    /// Cached by the MeshRenderer property; reading .material gives this renderer its own material
    /// instance, so changes stay on this object.
    /// </summary>
    protected MeshRenderer _meshRenderer;
	
	public Color BackgroundColor {
		get {
			return MeshRenderer.material.color;
		}
		set {
			MeshRenderer.material.color = value;
		}
	}
	
	private MeshRenderer MeshRenderer {
		get {
			if (_meshRenderer == null) {
				_meshRenderer = GetComponent<MeshRenderer>();
			}
			return _meshRenderer;
		}
	}
	
	public void SetConfiguration(Vector3 position, MaskShape shape, Vector2 scale, bool show = true, bool worldPosition = true) {
        SetMaskPosition(position, worldPosition);
        MeshRenderer.material.mainTexture = shape == MaskShape.CIRCLE ? circleSprite : squareSprite;
		MeshRenderer.material.SetVector("_Scale", scale);
		if (show) {
			ShowMask();
		} else {
			HideMask();
		}
	}

    public void SetMaskPosition(Vector3 position, bool worldPosition = true) {
        if (worldPosition) {
            // The world point goes to viewport space (0 to 1) and is passed to RemapVector with
            // the target range -aspect..aspect on x and -1..1 on y, which puts the viewport centre
            // 0.5, 0.5 at 0, 0.
            MeshRenderer.material.SetVector("_Position",
                MathUtils.RemapVector(Camera.main.WorldToViewportPoint(position),
                    new Vector3(0f, 0f, 0f),
                    new Vector3(1f, 1f, 1f),
                    new Vector3(-Camera.main.aspect, -1f, -1f),
                    new Vector3(Camera.main.aspect, 1f, 1f)
                )
            );
        }
        else {
            MeshRenderer.material.SetVector("_Position", position);
        }
    }
    
	public void HideMask() {
		// A zero texture scale hides the mask; ShowMask restores it with a scale of one.
		MeshRenderer.material.mainTextureScale = Vector2.zero;
	}
	
	public void ShowMask() {
		MeshRenderer.material.mainTextureScale = Vector2.one;
	}

	public void AnimateMask(float fromAlpha, float toAlpha, float animTime, System.Action callback = null) {
		// Stops any earlier fade so two fades do not fight over alpha; a stopped fade never runs
		// its callback.
		StopAllCoroutines();
		// Activated first, since a coroutine cannot start on an inactive object.
		gameObject.SetActive(true);
		StartCoroutine (AnimateMask_c(fromAlpha, toAlpha, animTime, callback));
	}

	/// <summary>
	/// Alpha is first set to fromAlpha, then lerped each frame by elapsedTime / animTime. With
	/// animTime 0 the loop is skipped and the callback runs at once, leaving alpha at fromAlpha.
	/// </summary>
	IEnumerator AnimateMask_c(float fromAlpha, float toAlpha, float animTime, System.Action callback) {
		float elapsedTime = 0;
		
		Color startColor = BackgroundColor;
		startColor.a = fromAlpha;
		BackgroundColor = startColor;

		while (elapsedTime < animTime) {
			yield return null;	
			
			Color newColor = BackgroundColor;
			newColor.a = Mathf.Lerp(fromAlpha, toAlpha, elapsedTime / animTime);
			BackgroundColor = newColor;
			elapsedTime += Time.deltaTime;
		}
		
		if (callback != null) {
			callback();
		}
	}
}
