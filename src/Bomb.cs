/*
 * A bomb keeps a list of objects gathered while it sits in the level. ExplodeDelayed plays a sound
 * and spawns particles, then waits out the delay in a coroutine before Explode. Explode hits or
 * explodes each gathered object and removes the bomb 0.1 s later after broadcasting
 * "BombExploded". Deactivate cancels a bomb that has not started exploding. It restores the
 * gathered objects' lighting and broadcasts "BombDragFinished".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Bomb : MonoBehaviour {

    [HideInInspector]
    public float radius;
    public GameObject explosionParticles;

    [HideInInspector]
	public Ball ball;
    public bool IsExploding { get; set; }
    bool exploded = false;

    CircleCollider2D _collider;
    protected AudioClip explosionSound;

    [HideInInspector]
	public List<CollisionableObject> objectsToDestroy = new List<CollisionableObject>();

    void OnDrawGizmos()
    {
        // radius is assigned here from the collider, and the particle scaling in Start and
        // ExplodeDelayed divides it by 1.8: a radius of 3.6 gives a scale of 2.
        radius = GetComponent<CircleCollider2D>().radius;
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, radius);
    }

    protected virtual void Start()
    {
        _collider = GetComponent<CircleCollider2D>();

        if (SoundManager.Instance.GameSounds != null)
            explosionSound = SoundManager.Instance.GameSounds.shockWaveEffect;

        ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
        if (ps != null)
        {
            ps.transform.localScale = Vector3.one * (radius / 1.8f);
        }
    }

    public void ExplodeDelayed(float delay)
    {
        if (explosionSound == null)
        {
            // Runs Start again when the sound has not been cached yet, so that _collider and the
            // clip are set before use.
            Start();
        }
        SoundManager.Instance.PlayOneShot(explosionSound);
        GameObject particle = Instantiate(explosionParticles, transform.position, explosionParticles.transform.rotation);
        particle.transform.localScale = Vector3.one * (radius / 1.8f);
        IsExploding = true;
        StartCoroutine(DelayedExplode(delay));
    }

    IEnumerator DelayedExplode(float delay)
    {
        float elapsed = 0;
        // Time counts only while physics is not paused, so a pause stretches the delay.
        while(elapsed < delay)
        {
            if (!GameController.instance.physicsPaused)
                elapsed += Time.deltaTime;
            yield return null;
        }

        Explode();
    }

	public void Explode()
	{
        exploded = true;
        IsExploding = false;
        _collider.enabled = false;

        foreach (IlluminableObject illuminable in objectsToDestroy)
        {
            if (illuminable.IsCovered)
                illuminable.cover.GetHit(ball, new Vector2());

            // Shock-wave and score-multiplier boosters are triggered through Hit instead of
            // Explode.
            if (illuminable is ShockWaveObject || illuminable is ScoreMultiplierObject)
                (illuminable as BoosterObject).Hit(ball, new Vector2(), new Vector2());
            else
                illuminable.Explode();

        }
        
        Invoke("SendBombExploded", 0.1f);
	}

    public void Deactivate()
    {
        // Once exploding has begun, the bomb cannot be cancelled.
        if (!exploded && !IsExploding)
        {
            foreach (IlluminableObject illuminable in objectsToDestroy) 
            {
                illuminable.illuminatedByBomb = false;
                illuminable.Unilluminate();
            }
                
            objectsToDestroy.Clear();
            Messenger.Broadcast("BombDragFinished");
            Destroy(gameObject);
        }
    }

    public void AddObject(CollisionableObject colObject)
    {
        if(!exploded)
            objectsToDestroy.Add(colObject);
    }

    public void RemoveObject(CollisionableObject colObject)
    {
        // Removal is refused once exploding starts, so the list stays fixed for Explode.
        if(!exploded && !IsExploding)
            objectsToDestroy.Remove(colObject);
    }

    void SendBombExploded()
    {
        Messenger.Broadcast("BombExploded");
        Destroy(gameObject);
    }
}
