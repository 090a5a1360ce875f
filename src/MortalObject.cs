/*
 * Breakable objects that count hits against a resistance. When the count reaches it, they light
 * up, tell nearby balls they have left, and deactivate after a delay. Hit adds one, or the given
 * power, to the count and broadcasts ObjectHit. It then either calls the GetHit hook or starts
 * dying. Die starts a countdown that advances only while physics is unpaused; DelayedDeath then
 * shows particles unless the object is burning, disables it, and broadcasts ObjectDestroyed. The
 * memento pairs the hit state with the renderer state so that restoring can revive a dead object.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class MortalObjectMemento : CollisionableObjectMemento
{
    public bool illuminated;

    public int hits;
    public bool hitSent;

    public bool deathInvoked;
}

public class MortalObject : IlluminableObject
{
    public GameObject deathParticles;
    public GameObject soulParticles;

    // Time to apply the 'Death' method
    public float timeToDie = 0.5f;

    protected int _hits;
    protected bool _hitSent;
    protected bool _deathInvoked;
    private Coroutine _dyingCoroutine;

    /// <summary>
    /// Set from GetLives in Awake, so a subclass that overrides GetLives changes how many hits
    /// destroy the object.
    /// </summary>
    public virtual int hitsResistance { get; set; }

    protected virtual void Awake()
    {
        hitsResistance = GetLives;
    }

    public bool IsDying
    {
        get
        {
            return IsAlive && _deathInvoked;
        }
    }

    public bool IsMelting
    {
        get
        {
            Meltable meltable = GetComponent<Meltable>();
            if (meltable != null && meltable.isBurning)
            {
                return true;
            }
            return false;
        }
    }

    public int GetCurrentHits
    {
        get
        {
            return _hits;
        }
    }

    public virtual int GetLives
    {
        get
        {
            return 1;
        }
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        // Once the count has reached the resistance, further hits are ignored entirely, including
        // the ObjectHit broadcast.
        if (_hits >= hitsResistance)
        {
            return;
        }

        // A hitPower of zero or less counts as one hit. Example: resistance 3, hits 1 and hitPower
        // 5 give hits 6, which overshoots the resistance and kills the object in one blow.
        if (hitPower <= 0)
        {
            _hits++;
        }
        else
        {
            _hits += hitPower;
        }

        Messenger.Broadcast<CollisionableObject, Ball>("ObjectHit", this, ball);

        // Particles and the bounce sound play only for hits with a ball on objects that no bomb
        // has lit.
        if (illuminatedByBomb == false)
        {
            if (ball != null)
            {
                // Spawn particles
                CollisionEffect(ball, contactPoint);

                // Play the 'bounce' sound
                BounceSoundEffect(contactPoint, incomingVelocity);
            }
        }

        if (_hits < hitsResistance)
        {
            GetHit();
        }
        else if (_hits >= hitsResistance)
        {
            if (cover != null)
            {
                cover.GetHit(ball, contactPoint);
            }

            // Record that we hit this object
            _hitSent = true;

            // Generate object destruction effect
            Illuminate();
            
            // Die
            Die();
        }
    }

    protected virtual void CollisionEffect(Ball ball, Vector2 contactPoint)
    {
        if (ball.bouncingParticle != null)
        {
            // Takes pooled particles when available and instantiates them otherwise, then gives
            // them a random z rotation in [0, 360).
            GameObject particles = GameController.instance.GetPooledObject(ball.bouncingParticle);
            if (particles == null)
            {
                particles = GameObject.Instantiate(ball.bouncingParticle);
            }

            particles.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f));
            particles.transform.position = new Vector3(contactPoint.x, contactPoint.y, 0);
        }
    }

    protected virtual void BounceSoundEffect(Vector2 contactPoint, Vector2 incomingVelocity)
    {
        float volumeFactor = 1;
        if (incomingVelocity.magnitude > 12)
        {
            volumeFactor = 1;
        }
        else if (incomingVelocity.magnitude > 7)
        {
            volumeFactor = 0.8f;
        }
        else if (incomingVelocity.magnitude > 5)
        {
            volumeFactor = 0.6f;
        }
        else
        {
            volumeFactor = 0.4f;
        }

        // Play the bounce sound
        SoundManager.Instance.PlayBounceSound(isGoal, volumeFactor, MathUtils.Remap(contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f));
    }

    protected virtual void GetHit()
    {
        // Nothing happens, to be overrided
    }

    public virtual void Die(float delay = -1)
    {
        // Does nothing until the hit count reaches the resistance, so a direct call cannot kill an
        // object that has lives left.
        if (_hits < hitsResistance) return;

        // Every ball registered in the proximity areas gets a SmallAreaLeft or BigAreaLeft
        // broadcast before the area is emptied.
        foreach (var item in inSmallArea)
        {
            Messenger.Broadcast<CollisionableObject, Ball>("SmallAreaLeft", this, item);
        }
        inSmallArea.Clear();

        foreach (var item in inBigArea)
        {
            Messenger.Broadcast<CollisionableObject, Ball>("BigAreaLeft", this, item);
        }
        inBigArea.Clear();

        canBeCovered = false;

        _deathInvoked = true;
        // An inactive object starts no countdown, so _deathInvoked stays set and DelayedDeath is
        // not reached from here.
        if (gameObject.activeInHierarchy)
        {
            // A negative delay, the default, means timeToDie is used. With a delay of 0, as Melted
            // passes, the loop never yields, so DelayedDeath runs at once inside StartCoroutine.
            _dyingCoroutine = StartCoroutine(CoroutineInvoke(DelayedDeath, (delay < 0) ? timeToDie : delay));
        }
    }

    IEnumerator CoroutineInvoke(Action method, float time)
    {
        // Time accumulates only while physics is unpaused, so pausing freezes the countdown.
        // Example: a timeToDie of 0.5 at 60 fps takes about 30 unpaused frames.
        float t = 0;
        while (t < time)
        {
            if (GameController.instance.physicsPaused == false) t += Time.deltaTime;
            yield return null;
        }
        method();
    }

    public void StopDying()
    {
        // RestoreFromMemento calls this first, so an old countdown cannot switch off a revived
        // object.
        if (_dyingCoroutine != null) StopCoroutine(_dyingCoroutine);
        _dyingCoroutine = null;
    }

    protected virtual void DelayedDeath()
    {
        // If the object is not already burning, replace it w/ an ashes object and show particles
        Meltable meltable = GetComponent<Meltable>();
        // A burning object skips both the soul particles and the death particles here.
        if (!meltable || (meltable && !meltable.isBurning))
        {
            // particles are only needed if quality > lowest, also call it soul particles
            if (isGoal && Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST && soulParticles != null)
            {
                // Get the particles from the pool
                GameObject charSoulParticles = GameController.instance.GetPooledObject(soulParticles);
                if (charSoulParticles == null)
                {
                    charSoulParticles = GameObject.Instantiate(soulParticles);
                }

                charSoulParticles.transform.position = this.transform.position;
                TravellingParticles tp = charSoulParticles.GetComponent<TravellingParticles>();

                if (tp != null)
                {
                    tp.Travel(this.transform.position, GameController.instance.goalContainer.singleYellow.transform.position);
                }
            }
            ShowDeathParticles();
        }

        gameObject.SetActive(false);

        // Deactivate the mesh renderer if previously it has been activated
        if (_renderer != null && _renderer.gameObject.activeSelf)
        {
            _renderer.gameObject.SetActive(false);
        }

        Messenger.Broadcast<MortalObject>("ObjectDestroyed", this);
        _deathInvoked = false;
    }

    protected virtual void ShowDeathParticles()
    {
        // Show collision particles
        if (deathParticles != null)
        {
            // Get the particles from the pool
            GameObject particles = GameController.instance.GetPooledObject(deathParticles);
            if (particles == null)
            {
                particles = GameObject.Instantiate(deathParticles);
            }

            particles.transform.position = transform.position;

            if (gameObject.name.StartsWith("circle_"))
            {
                SplineUtils.BendParticles(particles, GetComponent<MeshFilter>(), 2.1f, transform.rotation);
            }
        }
    }

    public override void Unilluminate()
    {
        if (_hits >= hitsResistance) return;
        base.Unilluminate();
    }

    public override void Explode()
    {
        if (IsDying) return;
        // Just die
        _hits = hitsResistance - 1;
        Hit(null, Vector2.zero, Vector2.zero);
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        if (IsAlive && !IsDying)
        {
            MortalObjectMemento memento = new MortalObjectMemento();
            // With a lit sprite, the current sprite and colour are saved; otherwise, the
            // material's main texture is saved.
            if (illuminated != null)
            {
                if (_spriteRenderer != null)
                {
                    memento.defaultSprite = _spriteRenderer.sprite;
                    memento.defaultColor = _spriteRenderer.color;
                }
                else if (_spriteMeshRenderer != null)
                {
                    memento.defaultSprite = _spriteMeshRenderer.sprite;
                    memento.defaultColor = _spriteMeshRenderer.tint;
                }
            }
            else if (_renderer != null)
            {
                memento.defaultTexture = _renderer.material.GetTexture("_MainTex");
            }
            memento.illuminated = _illuminated;

            memento.hits = _hits;
            memento.hitSent = _hitSent;
            memento.deathInvoked = _deathInvoked;

            memento.isCovered = this.IsCovered;

            caretaker.AddMemento(this, memento);
        }
    }

    public override void RestoreFromMemento(Memento memento)
    {
        StopDying(); // stop the sequence of death if the object is in that state

        MortalObjectMemento mortalObjectMemento = memento as MortalObjectMemento;

        // Restores whichever visual was saved. When neither a sprite nor a texture was saved, only
        // the sprite renderer's colour is reset.
        if (mortalObjectMemento.defaultSprite != null)
        {
            if (_spriteRenderer != null)
            {
                _spriteRenderer.sprite = mortalObjectMemento.defaultSprite;
            }
            else if (_spriteMeshRenderer != null)
            {
                _spriteMeshRenderer.sprite = mortalObjectMemento.defaultSprite;
            }
        }
        else if (mortalObjectMemento.defaultTexture != null)
        {
            _renderer.material.SetTexture("_MainTex", mortalObjectMemento.defaultTexture);
        }
        else if (_spriteRenderer != null)
        {
            _spriteRenderer.color = mortalObjectMemento.defaultColor;
        }
        
        _illuminated = mortalObjectMemento.illuminated;

        _hits = mortalObjectMemento.hits;
        _hitSent = mortalObjectMemento.hitSent;
        _deathInvoked = mortalObjectMemento.deathInvoked;

        // This only removes a cover added after the save; it never recreates one.
        if (mortalObjectMemento.isCovered == false && this.IsCovered)
        {
            DeleteCover();
        }

        gameObject.SetActive(true);
    }
}
