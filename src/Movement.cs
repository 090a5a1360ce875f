using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This is an abstract component that others (LinearMovement, RotationMovement etc.) extend to provide specific types of movement. Movement is a standard part of a game model and this 
/// provides a wrapper for the various types. It also provides various utility functions that specific ones can use.
/// </summary>
public abstract class Movement : MonoBehaviour
{
	public bool moveRigidbodies;
	protected Transform _myTransform;

	/// <summary>
	/// Seconds of elapsed motion. Subclasses advance it and decide whether pauses stop it.
	/// </summary>
	protected float _t;
    protected float _timeWaited;
    protected float _timeToWait;

    protected bool _isMoving = true;
    /// <summary>
    /// Holds the Start-time world positions of every Rigidbody2D in this hierarchy, including one
    /// on this object. These are used as fixed bases.
    /// </summary>
    protected Dictionary<Rigidbody2D, Vector3> childRigidbodies = new Dictionary<Rigidbody2D, Vector3>();
		    
    /// <summary>
    /// Called by the game controller on each update if the game is running. This is where the actual code for movement should be implemented.
    /// </summary>
	protected abstract void MovementUpdate();

    /// <summary>
    /// Gets the current rotation of the model. Some movements will alter rotation, others will not.
    /// </summary>
    /// <returns>A quaternion representing the rotational state of the model at this point in time.</returns>
    public abstract Quaternion GetRotation();

	#region Lifecycle Methods
    /// <summary>
    /// Called when the object is instantiated and put in play. If the object is active in the scene, this is called before the first update. Movements start themselves with the game controller to
    /// have MovementUpdate called on each game update.
    /// </summary>
    protected virtual void Start()
    {
        _myTransform = transform;
        // GameController takes priority over MapController, and OnDestroy checks them in the same
        // order so it removes the same subscription. With neither present, MovementUpdate is never
        // called.
        if (GameController.instance != null)
            GameController.instance.movementCallback += MovementUpdate;
        else if (MapController.instance != null)
            MapController.instance.movementCallback += MovementUpdate;

        foreach (Rigidbody2D rb in GetComponentsInChildren<Rigidbody2D>())
            childRigidbodies[rb] = rb.transform.position;

	}

    /// <summary>
    /// Called when the object is removed from the scene. Movements remove themselves as callbacks from the game controller to avoid exceptions in update.
    /// </summary>
    protected void OnDestroy()
    {
        if (GameController.instance != null)
            GameController.instance.movementCallback -= MovementUpdate;
        else if (MapController.instance != null)
            MapController.instance.movementCallback -= MovementUpdate;
    }
    #endregion

    /// <summary>
    /// Use this to pause movement. Simply call this method with a time in seconds to halt movement for the specified period.
    /// </summary>
    /// <param name="time">The period of time to halt motion for.</param>
    protected void Wait(float time)
    {
        // Zero is ignored so no pause starts, and subclasses treat a zero _timeToWait as not
        // waiting.
        if (time != 0)
        {
            _timeWaited = 0;
            _timeToWait = time;
            _isMoving = false;
        }
    }
}
