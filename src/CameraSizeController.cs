/*
 * Fits the orthographic and perspective cameras to the screen aspect ratio. It interpolates size,
 * height and depth linearly between tuned values for the widest and narrowest aspects. Awake
 * applies them once, and Update reapplies them whenever the orthographic camera's aspect changes.
 * The orthographic size and position are also stored in static fields that other code can read.
 */
using UnityEngine;

public class CameraSizeController : MonoBehaviour 
{
    // Max aspect is S5 ---- 16:9
    private const float maxAspect = 1.7777778f;
    // Min aspect is IPAD --- 4:3
    private const float minAspect = 4f / 3f;

    public Camera ortographicCamera;
    public Camera perspectiveCamera;
    public static float ortographicCameraSize = 0f;
    public static Vector3 ortographicCameraPosition = Vector3.zero;

    private float previousAspect;

    // Ortographic
    public float maxAspectSize = 5.761809f;
    public float maxAspectPosition = 9.98f;
    public float maxAspectDepth = -21.08f;

    public float minAspectSize = 6.31f; 
    public float minAspectPosition = 9.43f;
    public float minAspectDepth = -22.71f;
    	
    public bool allowChange = true;

    void Awake()
    {
        // Fills the static fields even when allowChange is false, because the change methods skip
        // that step then.
        UpdateOrtographicPositionAndSize();
        previousAspect = ortographicCamera.aspect;
        ChangeOrtographicCamera(ortographicCamera.aspect);
        ChangePerspectiveCamera(ortographicCamera.aspect);
    }
    
    void Update() 
    {
        if(previousAspect != ortographicCamera.aspect)
        {
            ChangeOrtographicCamera(ortographicCamera.aspect);
            ChangePerspectiveCamera(ortographicCamera.aspect);
            previousAspect = ortographicCamera.aspect;
        }
    }

    private void ChangeOrtographicCamera(float aspect)
    {
        if (allowChange && ortographicCamera != null)
        {
            UpdateOrtographicPositionAndSize();
            ortographicCamera.orthographicSize = ortographicCameraSize;
            ortographicCamera.transform.position = ortographicCameraPosition;
        }
    }

    private void ChangePerspectiveCamera(float aspect)
    {
        if (allowChange && perspectiveCamera != null)
        {
            // Only y and z follow the aspect; x stays where it is.
            perspectiveCamera.transform.position = new Vector3(perspectiveCamera.transform.position.x, GetParamValue(ortographicCamera.aspect, maxAspectPosition, minAspectPosition), GetParamValue(ortographicCamera.aspect, maxAspectDepth, minAspectDepth));
        }
    }

    /// <summary>
    /// The line runs through (minAspect, minParam) and (maxAspect, maxParam) and extends past both
    /// ends with no clamp. For size at aspect 1.5: m = (5.761809 - 6.31) / (1.7777778 - 1.3333333)
    /// ≈ -1.2334, which gives about 6.104, three eighths of the way from 6.31 toward 5.762.
    /// </summary>
    public static float GetParamValue(float actualAspectRatio, float maxAspectParam, float minAspectParam)
    {
        // y = mx + b
        float m = (maxAspectParam - minAspectParam) / (maxAspect - minAspect);
        float b = maxAspectParam - m * maxAspect;
        return actualAspectRatio * m + b;
    }

    private void UpdateOrtographicPositionAndSize()
    {
        ortographicCameraSize = GetParamValue(ortographicCamera.aspect, maxAspectSize, minAspectSize);
        ortographicCameraPosition = new Vector3(ortographicCamera.transform.position.x, GetParamValue(ortographicCamera.aspect, maxAspectPosition, minAspectPosition), ortographicCamera.transform.position.z);
    }
}
