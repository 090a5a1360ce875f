/*
 * Before each cull, publishes this camera's camera-to-world and world-to-camera matrices as global
 * shader matrices under those two names.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraTransformationMatrices : MonoBehaviour {

    void OnPreCull()
    {
        Shader.SetGlobalMatrix("_Camera2World", GetComponent<Camera>().cameraToWorldMatrix);
        Shader.SetGlobalMatrix("_World2Camera", GetComponent<Camera>().worldToCameraMatrix);
    }
}
