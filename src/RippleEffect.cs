/*
 * Full-screen ripple post-effect on the attached camera. Each frame is copied through a material
 * built from rippleShader, after extent, frequency, ripple count and strength are pushed to the
 * shader.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof (Camera))]
public class RippleEffect : MonoBehaviour
{
	public float extent = 1f;
	
	public float frequency = 5f;
	
	public float ripples = 100f;
	
	public float strength = 0.5f;
	
	public Shader rippleShader;
	
	private Material material;

	private void Start()
	{
		// The material is created once in Start and reused every frame, so OnRenderImage depends
		// on Start having run.
		this.material = new Material(this.rippleShader);
	}

	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		// A strength of exactly 0 copies source straight to destination without the ripple
		// material on that frame.
		if (this.strength == 0f)
		{
			Graphics.Blit(source, destination);
			return;
		}
		this.material.SetFloat("_Extent", this.extent);
		this.material.SetFloat("_Frequency", this.frequency);
		this.material.SetFloat("_Ripples", this.ripples);
		this.material.SetFloat("_Strength", this.strength);
		Graphics.Blit(source, destination, this.material);
	}
}
