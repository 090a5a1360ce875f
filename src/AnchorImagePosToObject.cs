/*
 * Each frame, places this UI element over a world-space anchor. The anchor's position is converted
 * to viewport coordinates (0 to 1) with the main camera, then scaled by the canvas size to give
 * anchoredPosition.
 */
using UnityEngine;

public class AnchorImagePosToObject : MonoBehaviour {
    //'RED' VARIABLES
    public Transform anchor;
    RectTransform _transform;
    RectTransform _canvas;
    Camera mainCamera;
    Vector2 canvasSize;

    public bool undoTutorial = false;

    //UNITY FUNCTIONS
    //************************************************************************
    void Start () {
        _transform = (RectTransform)transform;
        _canvas = (RectTransform)GetComponentInParent<Canvas>().transform;
        mainCamera = Camera.main;
    }
    
    void Update () {
        if(anchor != null) {
            canvasSize.y = _canvas.rect.height;
            // With undoTutorial, width is derived from height at a 1366:768 ratio. A canvas 768
            // high gives width 1366 whatever its real width is.
            canvasSize.x = undoTutorial ? canvasSize.y * (1366/768f) : _canvas.rect.width;
            _transform.anchoredPosition = Vector2.Scale(mainCamera.WorldToViewportPoint(anchor.position), canvasSize);
        }
    }
}
