/*
 * Scrubs the CameraMoveTest animation on the attached Animator with vertical drag input, treating
 * the map position as the animation's normalized time. Drag events from the input manager update a
 * per-gesture offset while the finger moves, and on release fold it into currentMapPosition and
 * set an inertia value from recent motion. Update plays the animation at the live offset while
 * touching, and otherwise lets the inertia decay while it keeps moving the map.
 */
using UnityEngine;
using ElmeNex.Core;

[RequireComponent(typeof(Animator))]
public class MapTestController : MonoBehaviour
{
    [Header("Game Objects")]
    [Space(5)]
    public Animator animator;

    [Header("Map Settings")]
    [Space(5)]
    [Tooltip("Inverse speed, high number is more slow")]
    public float dragSpeed = 10;
    [Tooltip("Frames between previous position to current position")]
    public int frameCounter = 5;
    [Tooltip("The slowing speed of inertia")]
    public float inertiaSpeed = 2.0f;
    [Tooltip("The sensibility of the inertia displacement")]
    public float inertiaSensibility = 0.1f;
    public float currentMapPosition { get; set; }
    
    private bool isTouching;
    private float currentPositionY;
    private float lastPositionY;
    private float inertia;
    private float inertiaDisplacement;

    private void Awake()
    {
        PersistentSingleton<GeneraInputManager>.Instance.Drag += HandleDrag;
        inertia = 0;
        frameCounter = 0;
    }

    private void OnDestroy()
    {
        if (PersistentSingleton<GeneraInputManager>.Instance != null)
        {
            PersistentSingleton<GeneraInputManager>.Instance.Drag -= HandleDrag;
        }
    }

    private void HandleDrag(InputEventArgs args)
    {
        isTouching = true;
        if (args.gesture.Fingers[0].Phase == FingerGestures.FingerPhase.Moving)
        {
            // Counts Moving events so lastPositionY is refreshed on every sixth one, keeping a
            // sample from a few events back for the release velocity.
            if (frameCounter >= 5)
            {
                lastPositionY = currentPositionY;
                frameCounter = 0;
            }
            else
            {
                frameCounter++;
            }
            // Offset since the gesture began, as a fraction of screen height divided by dragSpeed:
            // a finger moved down half the screen with dragSpeed 10 gives 0.05.
            currentPositionY = ((args.gesture.StartPosition.y - args.gesture.Position.y) / Screen.height) / dragSpeed;
        }
        else if (args.gesture.Fingers[0].Phase == FingerGestures.FingerPhase.None)
        {
            isTouching = false;
            currentPositionY = ((args.gesture.StartPosition.y - args.gesture.Position.y) / Screen.height) / dragSpeed;
            currentMapPosition += currentPositionY;
            // The difference from the older sample, scaled by 100, becomes the starting inertia.
            inertia = (currentPositionY - lastPositionY) * 100;
            lastPositionY = currentPositionY = 0;
        }
    }

    private void Update()
    {
        if (isTouching)
        {
            // Normalized time is clamped just below 1 and the sum is not stored, so the committed
            // position changes only on release.
            animator.Play("CameraMoveTest", 0, Mathf.Clamp(currentMapPosition + currentPositionY, 0, 0.9999999f));
        }
        else
        {
            // Inertia decays toward zero at a rate set by inertiaSpeed, its scaled per-frame
            // amount is added to the map position, and the result is kept inside the animation.
            inertia = Mathf.Lerp(inertia, 0, Time.deltaTime * inertiaSpeed);
            inertiaDisplacement = inertia * inertiaSensibility * Time.deltaTime;
            currentMapPosition += inertiaDisplacement;
            currentMapPosition = Mathf.Clamp(currentMapPosition, 0, 0.9999999f);
            animator.Play("CameraMoveTest", 0, currentMapPosition);
        }
    }

    private void Reset()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
    }
}
