/*
 * Fire-type ball that plays a fire sound loop while enabled. Through DropFire it keeps dropping
 * pooled fire particles at random intervals, each tagged with this ball and its paint colour.
 * GoingThroughObject, called from FireballIceDetector triggers, melts Meltable objects and paints
 * canvases. Die detaches and winds down the flame particles so they outlive the ball.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fireball : Ball {
	public GameObject flameParticles;
	public GameObject spreadingFireParticles;

    [Range(0.1f, 10f)]
    public float minTimeBetweenDrops = 1.0f;
    [Range(0.1f, 10f)]
    public float maxTimeBetweenDrops = 3.0f;

    bool droppingFire = false;

    void OnEnable()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayFireLoop();
        }

        // OnEnable can run again after a disable; the flag keeps a second DropFire loop from
        // starting. It is cleared on disable, since disabling the object stops the coroutine.
        if (!droppingFire) {
            StartCoroutine(DropFire());
        }
    }

    void OnDisable()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.StopFireLoop();
        }
        droppingFire = false;
    }

    protected override void FallsIntoWater()
    {
        // Pans the splash sound by x position: xMin maps to -0.5 and xMax to 0.5.
        SoundManager.Instance.PlayFallIntoWaterSound(
                    MathUtils.Remap(transform.position.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f), true);
        // The splash spawns at the bottom of the collider, shifted 10 units lower in z.
        Instantiate(splashParticle, transform.position - new Vector3(0, GetComponent<Collider2D>().bounds.extents.y, 10), Quaternion.identity);
    }

    /// <summary>
    /// Overridden with an empty body, so this ball does not evaporate on contact.
    /// </summary>
    protected override void Evaporate(Vector2 contactPoint) {}

	public virtual void GoingThroughObject(GameObject other, int heat) {
        Meltable meltable = other.GetComponent<Meltable>();
        if (meltable != null) {
            meltable.Melt(heat, true);
            // The CoverMelted message is sent only in the FightTheFreezing game mode.
            if (GameController.instance.gameMode is GameModeFightTheFreezing) {
                Messenger.Broadcast<Ball, GameObject>("CoverMelted", this, meltable.gameObject);
            }
        }
        
        if (IsPainted) {
            CanvasObject canvas = other.GetComponent<CanvasObject>();
            if (canvas != null) {
                canvas.Paint(PaintedColor.Value);
            }
        }
    }

    public override void Die(GameObject particle) {
        if (flameParticles != null)
        {
            // Unparented so the flames survive the ball. Emission stops so the existing particles
            // fade out, and the object is destroyed after 2 seconds.
            flameParticles.transform.parent = null;
            ParticleSystem[] flameParticlesList = flameParticles.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < flameParticlesList.Length; i++)
            {
                ParticleSystem.EmissionModule em = flameParticlesList[i].emission;
                em.enabled = false;
            }
            Destroy(flameParticles, 2);
        }
        base.Die(particle);
    }

    IEnumerator DropFire()
    {
        droppingFire = true;
        while (true)
        {
            // Equal or inverted limits fall back to a fixed wait of minTimeBetweenDrops, so min 3
            // and max 1 always waits 3 seconds. WaitForSeconds follows scaled time, so slow motion
            // stretches the gaps.
            if (minTimeBetweenDrops < maxTimeBetweenDrops)
                yield return new WaitForSeconds(Random.Range(minTimeBetweenDrops, maxTimeBetweenDrops));
            else
                yield return new WaitForSeconds(minTimeBetweenDrops);
            // While physics is paused the drop is skipped, but the loop keeps timing.
            if (!physicsPaused) {
                GameObject fireParticle = GameController.instance.GetPooledObject(spreadingFireParticles);
                // A pooled particle is reused when one is available; otherwise a new one is
                // created.
                if (fireParticle == null) {
                    fireParticle = Instantiate(spreadingFireParticles);
                }
                fireParticle.transform.position = transform.position;
                fireParticle.SetActive(true);
                FlameDrop flameDrop = fireParticle.GetComponent<FlameDrop>();
                if (flameDrop != null) {
                    flameDrop.parentFireball = this;
                }
                flameDrop.toIgnore = this.gameObject;
                flameDrop.paintedColor = IsPainted ? PaintedColor : null;
            }
        }
    }
}
