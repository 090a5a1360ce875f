/*
 * Renders a canvas through a private camera into a square texture each frame, and sets a
 * material's blur strength from how far a transform turned since the last frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RadialBlur : MonoBehaviour 
{
	public Transform rotator;
	public Material material;
	public float maxSpeed;
    public float amount;

	private Quaternion lastRotation;
	private RenderTexture renderTex;
    private Camera cam;
    private Canvas uiCanvas;

	void Start () 
	{
		material = Instantiate(material);
        GetComponentInChildren<RawImage>().material = material;
    
        renderTex = new RenderTexture(512, 512, 0);
        uiCanvas = GetComponentInParent<Canvas>();
        cam = gameObject.GetComponent<Camera>();
        cam.targetTexture = renderTex;
        // An aspect of 1.7 or wider gets a larger view, and the camera stays disabled so that only
        // the manual Render call in Update draws it.
        cam.orthographicSize = Camera.main.aspect >= 1.7f ? 1.75f : 1.45f;
        cam.aspect = 1.0f;
        cam.enabled = false;      

        material.SetTexture("_RenderTexture", renderTex);

		lastRotation = rotator.localRotation;
	}

    void OnEnable()
    {
        StartCoroutine(EnableAfterFrame());
    }

    IEnumerator EnableAfterFrame()
    {
        yield return new WaitForEndOfFrame();
        GetComponent<RawImage>().enabled = true;
    }

    void OnDisable()
    {
        GetComponent<RawImage>().enabled = false;
    }
	
	void Update () 
    {
        // The blur is the degrees turned since the last frame times amount times frame time,
        // capped at maxSpeed: 10 degrees with amount 0.5 and deltaTime 0.02 gives 0.1.
        material.SetFloat("_Blur", Mathf.Min(Quaternion.Angle(rotator.localRotation, lastRotation) * amount * Time.deltaTime, maxSpeed));
        lastRotation = rotator.localRotation;
        // The canvas uses the blur camera only for this render, then goes back to the main camera.
        uiCanvas.worldCamera = cam;
        cam.Render();
        uiCanvas.worldCamera = Camera.main;
    }

    void OnDestroy()
    {
        Destroy(cam.gameObject);
    }
}
