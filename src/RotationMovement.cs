using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class provides rotational movement that is dependent on time. It can be configured through the inspector to move at a specified speed and see the z axis as the vertical, just as any
/// normal 2D sprite in the scene.
/// </summary>
public class RotationMovement : Movement
{

    public enum Direction { AntiClockwise, Clockwise }
    public Direction direction;
    [Range(1, 60)]
    public int rpm = 45;

    /* for local use \/ */
    private int _direction = 1;
    private Quaternion _localRotation;
    private float _speed;

    /// <summary>
    /// Called when the object is instantiated and put in play. If the object is active in the scene, this is called before the first update. Movements start themselves with the game controller to
    /// have MovementUpdate called on each game update.
    /// </summary>
    override protected void Start()
    {
        base.Start();
        _localRotation = _myTransform.localRotation;
        // Positive z angles turn anticlockwise, so Clockwise negates them.
        if (direction == Direction.Clockwise)
            _direction = -1;
        // Integer math is exact here: the result is rpm * 6 degrees per second, e.g. 45 rpm gives
        // 270.
        _speed = rpm * 360 / 60;
    }

    /// <summary>
    /// Called by the game controller on each update if the game is running. Works out what frame of its motion the object should have and transforms the object to match. Rotational motion
    /// simply takes into account the passing of time to transform the object.
    /// </summary>
    override protected void MovementUpdate()
    {
        // The angle comes from total _t rather than per-frame steps. _isMoving and waits are never
        // read here, so time always advances.
        if (_myTransform != null)
        {
            // Bodies orbit the transform's current position from their Start offsets. The
            // transform itself is not rotated.
            if (moveRigidbodies)
            {
                foreach (KeyValuePair<Rigidbody2D, Vector3> pair in childRigidbodies)
                    pair.Key.MovePosition(_myTransform.position + Quaternion.Euler(0, 0, _direction * _speed * _t) * (pair.Value - _myTransform.position));
            }
            else
                _myTransform.localRotation = _localRotation * Quaternion.Euler(0, 0, _direction * _speed * _t);
        }
        _t += Time.deltaTime;
    }

    /// <summary>
    /// Gets the current rotation of the rotational object. Supports current rotation regardless of parent object.
    /// </summary>
    /// <returns>Quaternion of the object's rotation.</returns>
    override public Quaternion GetRotation()
    {
        return transform.parent ? (Application.isPlaying ? _localRotation * transform.parent.rotation : transform.localRotation * transform.parent.rotation) : (Application.isPlaying ? _localRotation : transform.localRotation);
    }

}
