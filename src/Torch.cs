/*
 * Makes a torch that is put out when hit. Die turns off its collider, stops the flame, shows smoke
 * and, above low quality, shows a score. A hit by a Fireball also burns the wood, a timed sequence
 * that ends with the object deactivated. Restoring from a memento stops that sequence and resets
 * the flame, collider and burnt visuals from the saved hit count.
 */
using UnityEngine;
using System.Collections;

public class Torch : MortalObject
{
    public ParticleSystem fireParticle;
    public GameObject smokeParticle;
    public GameObject burnWoodParticles;

    private SpriteRenderer _myTorchSpriteRenderer;
    private bool burnWood;

    public override bool IsAlive
    {
        get
        {
            // A deactivated torch counts as dead whatever its hit count.
            return gameObject.activeSelf && _hits < hitsResistance;
        }
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        if (ball is Fireball)
        {
            // The renderer is cached only here, and BurnWood relies on it, so burning is only
            // possible after a fireball hit.
            burnWood = true;
            if (_myTorchSpriteRenderer == null)
            {
                _myTorchSpriteRenderer = GetComponent<SpriteRenderer>();
            }
        }

        if (IsAlive)
        {
            // Hits on an already dead torch skip base handling but can still start the burn below.
            base.Hit(ball, contactPoint, incomingVelocity);
        }

        if (burnWood && !IsAlive)
        {
            StartCoroutine(BurnWood());
        }
    }

    protected override void GetHit()
    {
        Die();
    }

    protected override void BounceSoundEffect(Vector2 contactPoint, Vector2 incomingVelocity)
    {
        if (SoundManager.Instance.GameSounds == null)
        {
            return;
        }
        // Pans by contact position across the level, e.g. x at xMin gives -0.5, the midpoint 0 and
        // xMax 0.5.
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.torchOff, 1f, MathUtils.Remap(contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f));
    }

    public override void Die(float delay = -1)
    {
        GetComponent<Collider2D>().enabled = false;
        fireParticle.Stop();
        smokeParticle.SetActive(true);

        if (Singleton<AppConfig>.Instance.Quality > QualityLevel.LOW)
        {
            GameController.instance.scoreManager.ShowScore(transform.position, GetScore(0));
        }

        if (burnWood)
        {
            StartCoroutine(BurnWood());
        }
    }

    /// <summary>
    /// Timeline: burn particles at 0 s, torch sprite hidden at 0.5 s, emission stopped at 1 s,
    /// object deactivated at 1.5 s.
    /// </summary>
    IEnumerator BurnWood()
    {
        burnWoodParticles.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        _myTorchSpriteRenderer.enabled = false;
        yield return new WaitForSeconds(0.5f);
        ParticleSystem.EmissionModule emission = burnWoodParticles.GetComponent<ParticleSystem>().emission;
        emission.enabled = false;
        yield return new WaitForSeconds(0.5f);
        gameObject.SetActive(false);
    }

    public override void Illuminate()
    {
    }

    public override void RestoreFromMemento(Memento memento)
    {
        MortalObjectMemento newMemento = memento as MortalObjectMemento;

        _hits = newMemento.hits;
        // Stops any pending burn so it cannot deactivate the torch after the restore.
        StopAllCoroutines();
        burnWood = false;

        bool alive = _hits < hitsResistance;
        GetComponent<Collider2D>().enabled = alive;
        if (alive)
        {
            fireParticle.Play();
        } else
        {
            fireParticle.Stop();
        }

        // The sprite and burn particles are reset only when a fireball hit has cached the
        // renderer.
        if (_myTorchSpriteRenderer != null)
        {
            _myTorchSpriteRenderer.enabled = true;

            if (burnWoodParticles != null)
            {
                burnWoodParticles.SetActive(false);
                ParticleSystem.EmissionModule emission = burnWoodParticles.GetComponent<ParticleSystem>().emission;
                emission.enabled = true;
            }
        }

        base.RestoreFromMemento(memento);
    }
}
