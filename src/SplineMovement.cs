using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class provides linear movement that is dependent on time across a predefined spline curve. It can be configured through the inspector to move and rotate at specified times and see the z axis as the vertical, just as any
/// normal 2D sprite in the scene.
/// </summary>
public class SplineMovement : Movement
{

    public SplineBase spline;
    /// <summary>
    /// GREEN runs _t forward; any other end point runs it backward.
    /// </summary>
    public SplineBase.EndPoint direction;
    public float period = 1, timeToStop;

    [Range(-1, 1)]
    public float startOffset;
    private int i = 1;

    [Range(0, 1)]
    public float smoothness;

    public float startDelay;

    public bool pointForward;

    private Vector3 _origin;

    #region Lifecycle Methods
    /// <summary>
    /// Called when the object is instantiated and put in play. If the object is active in the scene, this is called before the first update. Movements start themselves with the game controller to
    /// have MovementUpdate called on each game update.
    /// </summary>
    override protected void Start()
    {
        base.Start();
        // A world position, unlike LinearMovement's local origin. Body offsets are measured from
        // it.
        _origin = _myTransform.position;
        Wait(startDelay);
    }
    #endregion

    /// <summary>
    /// Called by the game controller on each update if the game is running. Works out what frame of its motion the object should have and transforms the object to match.
    /// </summary>
    override protected void MovementUpdate()
    {
        // Without a spline nothing runs, including the wait timer.
        if (spline != null)
        {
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
            // Same start mapping as LinearMovement. When _t falls, normalizedTime never exceeds i,
            // so no stops occur.
            float normalizedTime = _t / period + 0.5f - startOffset/2;
            
            // A fraction of the spline length: it runs 0..1 and back on open splines and wraps on
            // closed ones.
            float normalizedPos = GetNormalizedPos(normalizedTime);
            if (_myTransform != null)
            {
                if (moveRigidbodies)
                {
                    foreach (KeyValuePair<Rigidbody2D, Vector3> pair in childRigidbodies)
                        pair.Key.MovePosition(spline.PositionAtDistance(normalizedPos * spline.Length) + (pair.Value - _origin));
                }
                else
                {
                    _myTransform.position = spline.PositionAtDistance(normalizedPos * spline.Length);
                    if (pointForward)
                    {
                        // Subtracts a point 1% of the length back (GREEN) or ahead, so the vector
                        // points along increasing or decreasing spline distance.
                        Vector3 direction = _myTransform.position - spline.PositionAtDistance(normalizedPos * spline.Length + (this.direction == SplineBase.EndPoint.GREEN ? -1f : 1f) * (spline.Length / 100));
                        // A zero vector has no look direction.
                        if (direction != Vector3.zero)
                        {
                            // Aims the z axis along that vector.
                            _myTransform.rotation = Quaternion.LookRotation(direction);
                        }
                    }
                }
            }

            if (normalizedTime > i && _isMoving)
            {
                i++;
                Wait(timeToStop);
            }
            else if (_isMoving)
            {
                if (this.direction == SplineBase.EndPoint.GREEN)
                    _t += Time.deltaTime;
                else
                    _t -= Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Gets the normalized position of the object, i.e. the interpolation value between 0 and 1 (taking it into the bounds of the spline that is being traversed.
    /// </summary>
    /// <param name="normalizedTime">The current frame of the animation cycle as a normalized value of period.</param>
    /// <returns>Float value between 0 and 1 inclusive of the normalized position of the object.</returns>
    public float GetNormalizedPos(float normalizedTime)
    {
        if (!spline.closed)
        {
            float linearGradient = Mathf.PingPong(normalizedTime, 1); // pingpongs around..
            // Eases over 0..1 and shares PingPong's period of 2: at 1.5 both give 0.5, and at 2
            // both give 0.
            float nonLinearGradient = (Mathf.Sin((normalizedTime - 0.5f) * Mathf.PI) / 2 + 0.5f);
            return Mathf.Lerp(linearGradient, nonLinearGradient, smoothness);
        }
        else
        {
            // Closed splines wrap and ignore smoothness.
            float linearGradient = Mathf.Repeat(normalizedTime, 1);
            return linearGradient; // just repeat..
        }
            
    }

    /// <summary>
    /// Always reports no rotation, even when pointForward turns the transform.
    /// </summary>
    override public Quaternion GetRotation()
    {
        return Quaternion.identity;
    }
}
