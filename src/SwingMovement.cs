/*
 * Swings its transform, or registered child rigidbodies, about z on a phase of _t / period,
 * pausing timeToStop at each swing end. GetNormalizedPos maps the phase to [-1, 1], blending
 * linear and sine curves by smoothness.
 */
using UnityEngine;

public class SwingMovement : Movement
{

    [Range(-1, 1)]
    public float offset;
    [Range(-1, 1)]
    public float startOffset;
    public float timeToStop;
    [Range(0, 360)]
    public int angle = 120;
    Quaternion _localRotation = Quaternion.identity;
    float _angle;
    int nextSwingEnd = 1;
    [Range(0, 1)]
    public float smoothness;
    public float period = 1;
    public bool clockwiseIfRepeat = true;
    public float startDelay;


    public bool repeat;

    protected override void Start()
    {
        base.Start();

        _localRotation = _myTransform.localRotation;
        _angle = angle;

        Wait(startDelay);
    }

    protected override void MovementUpdate()
    {
        // A nonzero _timeToWait acts as a pause. _timeWaited grows until it exceeds the wait, and
        // then motion resumes.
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

        // Phase 0.5 is the center. A startOffset of 1 starts at phase 0 and -1 starts at phase 1,
        // which are the two extremes.
        float angleBetween = _t / period + 0.5f - startOffset / 2;

        if (_myTransform != null)
        {
            if (moveRigidbodies)
            {
                foreach (var kvp in childRigidbodies)
                {
                    Vector3 posToRotate = kvp.Value;
                    kvp.Key.MovePosition(_myTransform.position + Quaternion.Euler(0f, 0f, -_angle * GetNormalizedPos(angleBetween) / 2f - _angle * offset / 2) * (posToRotate - _myTransform.position));
                }
            }
            else
            {
                // Example: angle 120 with offset 0 swings from -60 to 60 degrees. Offset 0.5
                // shifts this to -90 to 30.
                _myTransform.localRotation = _localRotation * Quaternion.Euler(0f, 0f, -_angle * GetNormalizedPos(angleBetween) / 2f - _angle * offset / 2);
            }
        }

        // Each time the phase passes the next whole number, one swing has finished;
        // nextSwingEnd counts swings so the pause fires once per swing.
        if (angleBetween > nextSwingEnd && _isMoving)
        {
            nextSwingEnd += 1;
            // Integer phases are where the ping-pong curve reaches ±1. _t is not advanced on this
            // frame.
            Wait(timeToStop);
        }
        else if (_isMoving)
        {
            _t += Time.deltaTime;
        }
    }

    public float GetNormalizedPos(float normalizedTime)
    {
        float triangular;
        float sinusoidal;

        if (repeat)
        {
            // Sawtooth: it sweeps one way and jumps back each unit, and clockwiseIfRepeat flips
            // its sign.
            triangular = (Mathf.Repeat(normalizedTime, 1f) * 2f - 1f) * (clockwiseIfRepeat ? 1 : -1);

            sinusoidal = (Mathf.Sin((Mathf.Repeat(normalizedTime, 1f) - 0.5f) * Mathf.PI) + 1f - 1f) * (clockwiseIfRepeat ? 1 : -1);
        }
        else
        {
            triangular = Mathf.PingPong(normalizedTime, 1f) * 2f - 1f;

            sinusoidal = Mathf.Sin((normalizedTime - 0.5f) * Mathf.PI) + 1f - 1f;
        }

        return Mathf.Lerp(triangular, sinusoidal, smoothness);
    }

    public override Quaternion GetRotation()
    {
        if (transform.parent)
        {
            // For linear non-repeat motion, the inverted term equals the pose at _t = 0, so the
            // result is the rotation since the start.
            return Application.isPlaying ? transform.localRotation * Quaternion.Inverse(_localRotation * Quaternion.Euler(0, 0, _angle / 2 * startOffset - _angle * offset / 2)) * transform.parent.rotation : Quaternion.identity;
        }
        else
        {
            return Application.isPlaying ? transform.localRotation * Quaternion.Inverse(_localRotation * Quaternion.Euler(0, 0, _angle / 2 * startOffset - _angle * offset / 2)) : Quaternion.identity;
        }
    }
}
