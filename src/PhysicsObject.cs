/*
 * Free-moving rigidbody objects that broadcast Scored when a ball hits them, are disabled when
 * they touch the floor, and report whether they are still moving. Contacts gathered in each
 * physics step are compared in FixedUpdate with the previous step's contacts. Once the same
 * contacts have lasted sleepTime, the object counts as at rest. A physics pause stores velocity,
 * position and gravity, makes the body kinematic and disables the collider; resuming restores
 * them.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhysicsObjectMemento : Memento
{
    public Vector2 position;
    public float rotation;
}

public class PhysicsObject : Originator, IScoreObject
{
    public string category = "default";
    /// <summary>
    /// Seconds the same set of contacts must last before IsMoving turns false.
    /// </summary>
    public float sleepTime = 0.5f;

    [Range(0.1f, 100f)]
    public float bouncerPower = 10;
    [Range(0.1f, 15f)]
    public float maxSpeed = 10;

    public string Category
    {
        get { return category; }
    }

    public virtual int GetScore(int rebounds)
    {
        return ScoreManager.DefaultScoreMethod(this, rebounds);
    }

    protected Rigidbody2D _rigidbody2D;

    private Vector2 velocityCopy;
    private Vector2 positionCopy;
    private float gravityCopy;

    private CollisionableObject collisionable;

    private bool isMoving;
    public bool IsMoving
    {
        get
        {
            return isMoving && gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Contacts from the last FixedUpdate, and those gathered since. They are rotated each step to
    /// detect an unchanged contact set.
    /// </summary>
    private List<GameObject> previousObjectsCollided = new List<GameObject>();
    private List<GameObject> objectsCollided = new List<GameObject>();
    /// <summary>
    /// A value of -1 means no stable period is being timed.
    /// </summary>
    private float timeStamp = -1;

    protected override void Start()
    {
        base.Start();

        _rigidbody2D = GetComponent<Rigidbody2D>();

        Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Messenger.RemoveListener<bool>("PausePhysics", OnPausePhysics);
    }

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Floor"))
        {
            Die();
        }
        else
        {
            if (!objectsCollided.Contains(collision.gameObject))
            {
                objectsCollided.Add(collision.gameObject);
            }

            PlayBounceSound(collision.relativeVelocity);

            // A collision resets the rest timer; the next FixedUpdate decides again whether the
            // object is moving.
            timeStamp = -1;
            isMoving = false;

            Ball hitBall = collision.gameObject.GetComponent<Ball>();

            // If it is a ball
            if (hitBall != null)
            {
                Messenger.Broadcast<MonoBehaviour, Ball>("Scored", this, hitBall);
            }
            else
            {
                collisionable = collision.gameObject.GetComponent<CollisionableObject>();

                // A bouncer receives a ballless hit and launches this object along the first
                // contact normal at bouncerPower.
                if (collision.contacts.Length > 0 && collisionable is BouncerObject)
                {
                    collisionable.Hit(null, collision.contacts[0].point, _rigidbody2D.velocity);
                    _rigidbody2D.velocity = collision.contacts[0].normal * bouncerPower;
                }
            }
        }
    }

    protected virtual void OnCollisionStay2D(Collision2D collision)
    {
        if (!objectsCollided.Contains(collision.gameObject))
        {
            objectsCollided.Add(collision.gameObject);
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Hole"))
        {
            SoundManager.Instance.PlayFallIntoWaterSound(MathUtils.Remap(other.transform.position.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f));
        }
    }

    void FixedUpdate()
    {
        // The contacts count as stable when the count matches and every current contact was
        // present last step; no contacts at all is never stable. Example: previous {A,B} and
        // current {B,A} is stable, while {A} and then {A,B} is not.
        bool detected = previousObjectsCollided.Count == objectsCollided.Count && objectsCollided.Count > 0;

        foreach (GameObject item in objectsCollided)
        {
            detected = detected && previousObjectsCollided.Contains(item);
        }

        // The first stable step starts the timer, and a later stable step marks rest once
        // sleepTime has passed. Any change clears the timer and marks the object as moving.
        if (detected && timeStamp < 0)
        {
            timeStamp = Time.time;
        }
        else if (detected && Time.time - timeStamp >= sleepTime)
        {
            isMoving = false;
        }
        else if (!detected)
        {
            timeStamp = -1;
            isMoving = true;
        }

        // Update collisions detected
        previousObjectsCollided.Clear();
        previousObjectsCollided.AddRange(objectsCollided);
        objectsCollided.Clear();

        // Apply a velocity clamp
        if (_rigidbody2D.velocity.magnitude > maxSpeed)
        {
            _rigidbody2D.velocity = _rigidbody2D.velocity.normalized * maxSpeed;
        }
    }

    public virtual void Push(Vector2 forceToApply, Vector2 contactPoint)
    {
        // Resets the rest timer as a collision does.
        timeStamp = -1;
        isMoving = false;
        _rigidbody2D.AddForceAtPosition(forceToApply, contactPoint, ForceMode2D.Impulse);

        PlayBounceSound(forceToApply);
    }

    protected virtual void Die()
    {
        gameObject.SetActive(false);
    }

    protected virtual void PlayBounceSound(Vector2 incomingVelocity)
    {
        // Override this method to produce a sound
    }

    #region callbacks
    public void OnPausePhysics(bool pause)
    {
        if (pause)
        {
            velocityCopy = _rigidbody2D.velocity;
            positionCopy = _rigidbody2D.position;
            gravityCopy = _rigidbody2D.gravityScale;
            _rigidbody2D.isKinematic = true;
            GetComponent<Collider2D>().enabled = false;
        }
        else
        {
            // Restarting the timer on resume means stable contacts need a full sleepTime after the
            // pause before the object counts as at rest.
            timeStamp = Time.time;
            _rigidbody2D.velocity = velocityCopy;
            _rigidbody2D.position = positionCopy;
            _rigidbody2D.gravityScale = gravityCopy;
            _rigidbody2D.isKinematic = false;
            GetComponent<Collider2D>().enabled = true;
        }
    }
    #endregion

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // Only active objects are saved. Restoring sets the local position and z rotation and
        // reactivates the object; velocity is not part of the memento.
        if (gameObject.activeSelf)
        {
            PhysicsObjectMemento memento = new PhysicsObjectMemento();
            memento.position = transform.localPosition;
            memento.rotation = transform.localRotation.eulerAngles.z;
            caretaker.AddMemento(this, memento);
        }
    }

    public override void RestoreFromMemento(Memento memento)
    {
        PhysicsObjectMemento physicsObjectMemento = memento as PhysicsObjectMemento;
        transform.localPosition = physicsObjectMemento.position;
        transform.localRotation = Quaternion.AngleAxis(physicsObjectMemento.rotation, Vector3.forward);

        gameObject.SetActive(true);
    }
}
