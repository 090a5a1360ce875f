using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class provides linear movement that is dependent on time. It can be configured through the inspector to move and rotate at specified times and see the z axis as the vertical, just as any
/// normal 2D sprite in the scene.
/// </summary>
public class LinearMovement : Movement
{
	/// <summary>
	/// distance is the full travel: the object swings distance/2 either side of its origin, e.g. 4
	/// gives ±2. Each period covers one end-to-end leg.
	/// </summary>
	public float distance = 1, period = 1, timeToStop;
	[Range(0, 360)]
	public int angle;
	[Range(-1,1)]
	public float offset, startOffset;
	public bool pingPong = true;
    /// <summary>
    /// The next normalizedTime threshold. With pingPong on, crossing it lands at an end of travel
    /// and pauses for timeToStop.
    /// </summary>
    private int nextLegEnd = 1;
    [Range(0, 1)]
    public float smoothness;

    public float startDelay;

    private Quaternion _localRotation;
    private Vector3 _origin;

    #region Lifecycle Methods
    /// <summary>
    /// Start this instance. Overrides the 2D movement equivalent.
    /// </summary>
    override protected void Start()
    {
        base.Start();

        // store local rotation for the mapping operations on movement.
        _localRotation = _myTransform.localRotation;
        _origin = _myTransform.localPosition;
        Wait(startDelay);
    }
    #endregion

    /// <summary>
    /// Called by the game controller on each update if the game is running. Works out what frame of its motion the object should have and transforms the object to match.
    /// </summary>
    override protected void MovementUpdate()
	{
        // While waiting, the method returns before positioning, so the object holds still.
        if (_timeToWait != 0)
        {
            if (_timeWaited > _timeToWait)
            {
                _timeToWait = 0;
                _isMoving = true;
            }
            else
            {
                _timeWaited += Time.deltaTime;
                return;
            }
        }

        // With startOffset 0, _t 0 gives 0.5, the centre. A startOffset of 1 gives 0 and -1 gives
        // 1, the two ends.
        float normalizedTime = _t / period + 0.5f - startOffset/2;
	
		if (_myTransform != null)
        {
            // Bodies move from their Start world positions and ignore _localRotation. The
            // transform itself is not moved.
            if (moveRigidbodies)
            {
                foreach (KeyValuePair<Rigidbody2D, Vector3> pair in childRigidbodies)
                    pair.Key.MovePosition(pair.Value + Quaternion.Euler(0, 0, -angle) * Vector3.up * distance / 2 * GetNormalizedPos(normalizedTime));
            }
            else
                _myTransform.localPosition = _origin + _localRotation * Quaternion.Euler(0,0,-angle) * Vector3.up * distance / 2 * GetNormalizedPos(normalizedTime);
        }

        if (normalizedTime > nextLegEnd && _isMoving)
        {
            nextLegEnd++;
            Wait(timeToStop);
        }
        else if (_isMoving)
            _t += Time.deltaTime;
	}

    /// <summary>
    /// Gets the normalized position of the object, i.e. the interpolation value between -1 and 1, shifted by the offset.
    /// </summary>
    /// <param name="normalizedTime">The current frame of the animation cycle as a normalized value of period.</param>
    /// <returns>Float value between -1 and 1 inclusive (plus offset) of the normalized position of the object.</returns>
	public float GetNormalizedPos(float normalizedTime)
	{
        // Maps 0..1 to -1..1, e.g. 0.25 gives -0.5, then adds offset.
        float linearGradient = (pingPong ? Mathf.PingPong(normalizedTime, 1) : Mathf.Repeat(normalizedTime, 1))*2-1 + offset;
        // Sine easing over the same -1..1 range; the +1 - 1 cancels out. An input of 0.25 gives
        // about -0.707.
        float nonLinearGradient = (Mathf.Sin(((pingPong ? Mathf.PingPong(normalizedTime, 1) : Mathf.Repeat(normalizedTime, 1)) - 0.5f) * Mathf.PI))+1 - 1 + offset;
		// A smoothness of 0 is purely linear and 1 is purely eased.
		return Mathf.Lerp(linearGradient, nonLinearGradient, smoothness);
	}

    /// <summary>
    /// Gets the origin of the object.
    /// </summary>
    /// <returns>A vector centering on the origin</returns>
	public Vector3 GetOrigin()
	{
        Transform t = transform;
        // Outside play mode _origin is unset, so the current local position is used. Parent scale
        // is not applied.
        Vector3 remotePos = Application .isPlaying ? _origin : t.localPosition;
        while (t.parent)
        {
            remotePos = t.parent.localRotation * remotePos + t.parent.localPosition;
            t = t.parent;
        }
        return remotePos;
	}

    /// <summary>
    /// Gets the rotation of the object (rotates only around the z-axis.)
    /// </summary>
    /// <returns>Quaternion of the object's rotation.</returns>
    override public Quaternion GetRotation()
    {
        return transform.parent ? (Application.isPlaying ? _localRotation * transform.parent.rotation : transform.localRotation * transform.parent.rotation) : (Application.isPlaying ? _localRotation : transform.localRotation);
    }
}
