/*
 * Abstract behaviour for objects that fire can melt; it ends each melt by hitting or removing the
 * sibling CollisionableObject. Subclasses implement Melt and StopMelt and call Melted when a melt
 * completes. Melted either spends one more of a mortal object's lives, or it plays a sound, spawns
 * particles, spreads fire when a ball caused the melt, and removes the object. The memento only
 * records that the object was active.
 */
using UnityEngine;
using System.Collections;
using System;

public abstract class Meltable : Originator
{
    public GameObject meltParticles;
    public GameObject spreadingFireParticles;

    public float maxMeltPower = 0.6f;
    public float meltTime = 0.5f;

    public bool isBurning;
    public bool isGoal;

    protected CollisionableObject _collisionableObject;

    private float origin;

    // Flag indicating if there has been a ball touching the object in the previous frame
    protected bool _meltedByBall = false;

    protected override void Start()
    {
        base.Start();

        _collisionableObject = GetComponent<CollisionableObject>();
    }

    public abstract void Melt(int heat, bool meltedByBall = true);

    public abstract void StopMelt();

    protected virtual void Melted()
    {
        MortalObject mortal = _collisionableObject as MortalObject;
        // if it's mortal, just hit it until it's destroyed
        if (mortal != null && mortal.GetLives - mortal.GetCurrentHits > 1)
        {
            _collisionableObject.Hit(null, Vector2.zero, Vector2.zero);
            StopMelt();
        }
        else
        {
            // FinishMelt
            if (SoundManager.Instance != null && SoundManager.Instance.GameSounds != null)
            {
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.fireMeltsBlock[UnityEngine.Random.Range(0, SoundManager.Instance.GameSounds.fireMeltsBlock.Count)], 1, 0, null);
            }

            // Instantiate particle effect
            if (Singleton<AppConfig>.Instance.Quality >= QualityLevel.LOW)
            {
                GameObject particles = GameObject.Instantiate(meltParticles);
                particles.transform.position = transform.position;

                if (gameObject.name.StartsWith("circle_"))
                {
                    SplineUtils.BendParticles(particles, GetComponent<MeshFilter>(), 2.7f, transform.rotation);
                }
            }

            // spawn circle particles
            if (_meltedByBall)
            {
                // Get the particles from the pool
                GameObject burnParticles = GameController.instance.GetPooledObject(spreadingFireParticles);
                if (burnParticles == null)
                {
                    burnParticles = GameObject.Instantiate(spreadingFireParticles);
                }

                // Move it to its position, activate it and drop flame drop
                burnParticles.transform.position = this.transform.position;
                burnParticles.SetActive(true);
                FlameDrop fd = burnParticles.GetComponent<FlameDrop>();
                fd.toIgnore = this.gameObject;
            }

            // The hit carries no ball, so MortalObject skips its ball-based particles and bounce
            // sound.
            _collisionableObject.Hit(null, Vector2.zero, Vector2.zero);
            if (_collisionableObject != null && _collisionableObject.IsCovered) // Not very nice...
            {
                _collisionableObject.cover.GetHit(null, Vector2.zero);
            }
            // HoleCover objects and non-mortal objects do not die here; instead, their renderer
            // object is switched off one frame later.
            if (mortal != null && mortal is HoleCover == false)
            {
                mortal.Die(0);
            }
            else
            {
                StartCoroutine(WaitOneFrame(delegate
                {
                    _collisionableObject.renderer.gameObject.SetActive(false);
                }));
            }
        }
    }

    /// <summary>
    /// Runs the callback one frame after it starts. Unity stops coroutines when this GameObject is
    /// deactivated, so the callback then never runs.
    /// </summary>
    IEnumerator WaitOneFrame(Action callback)
    {
        yield return null;
        callback();
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // Only active objects add a memento; an empty one is enough, because restoring does
        // nothing with it.
        if (gameObject.activeSelf)
        {
            Memento memento = new Memento();
            caretaker.AddMemento(this, memento);
        }
    }

    public override void RestoreFromMemento(Memento memento)
    {
        // No need to restore
    }
}
