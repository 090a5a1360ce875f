/*
 * Wall and ceiling boundaries of a level, which record the level's horizontal extent and react to
 * hits with a sound and particles. Start writes the left wall's x into xMin and the right wall's x
 * into xMax. Other classes pass these values to Remap to pan their sounds. A hit picks a volume
 * from the incoming speed, pans the sound by the contact x, and spawns particles turned to match
 * the wall that was struck.
 */
using UnityEngine;

public class LevelLimitObject : UnbreakableObject
{
    /// <summary>
    /// Static, so every instance shares them; they are only valid after both wall objects have run
    /// Start.
    /// </summary>
    public static float xMin;
    public static float xMax;

    public Limit limit;
    
    public GameObject hitParticles;
    
    public enum Limit { leftWall, ceil, rightWall };

    protected override void Start ()
    {
        base.Start();

        // Obtain the limits of the level
        if (limit == Limit.leftWall)
        {
            xMin = transform.position.x;
        }
        else if (limit == Limit.rightWall)
        {
            xMax = transform.position.x;
        }
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        base.Hit(ball, contactPoint, incomingVelocity);

        float volumeFactor = 1;
        // Volume steps with speed: above 12 gives 1, above 7 gives 0.8, above 5 gives 0.6,
        // anything lower gives 0.4. For example, a speed of 6 gives 0.6.
        if (incomingVelocity.magnitude > 12)
        {
            volumeFactor = 1f;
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
        if (SoundManager.Instance.GameSounds != null)
        {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.boundary, volumeFactor, MathUtils.Remap(contactPoint.x, xMin, xMax, -0.5f, 0.5f), null);
        }

        // Spawn particles
        GameObject spawnedHitParticles = GameObject.Instantiate(hitParticles);
        ParticleSystem ps = spawnedHitParticles.GetComponent<ParticleSystem>();
        ps.transform.position = new Vector3(contactPoint.x, contactPoint.y, 0);
        // The left wall keeps the prefab's orientation. The ceiling turns the particles by 90
        // degrees and the right wall by 180, through both startRotation and the transform.
        switch (limit)
        {
            case Limit.ceil:
                ps.startRotation = Mathf.PI * 0.5f;
                ps.transform.Rotate(0, 90, 0);
                break;

            case Limit.rightWall:
                ps.startRotation = Mathf.PI;
                ps.transform.Rotate(0, 180, 0);
                break;
            default:
                break;
        }
    }
}
