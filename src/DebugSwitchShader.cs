/*
 * Debug button that swaps a material between its starting shader and a shader found by name, and
 * labels itself with the material's name.
 */
using UnityEngine;
using ElmeNex;
using ElmeNex.Core.Utilities;
using UnityEngine.UI;

public class DebugSwitchShader : MonoBehaviour {

	public Material material;
	public string shaderName;

	private Text myText;
	private Shader originalShader;

	// Use this for initialization
	void Start () {
		myText = GetComponentInChildren<Text>();
		myText.text = material.name;

		originalShader = material.shader;
	}
	
	public void Switch() {
		// Any shader other than the starting one, including one set from elsewhere, counts as
		// swapped and is replaced by the original.
		if(material.shader != originalShader){
			material.shader = originalShader;
		} else {
			material.shader = Shader.Find(shaderName);

		}
	}
}
