/*
 * Loops its object along the drawer's current trajectory points, advancing a fractional point
 * index by speed points per second. It polls until GameController exists before taking the
 * cannon's drawer, and does nothing while there are no points. Each frame it measures how far the
 * trajectory's last point moved since the previous frame. A large move switches emission off and
 * clears the live particles, a moderate one fades their start colour, and a small one shows them
 * fully, so the trail reacts to aim changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TraverseTrajectory : MonoBehaviour
{
    public float speed = 20f;
    public float offset = 0;
    public bool faceDirection = false;
    public float
        opaqueDeltaPos = 0.001f,
        transparentDeltaPos = 0.01f;
    /// <summary>
    /// The integer part selects the segment end point and the fraction the position within it: 2.5
    /// lies midway between points 1 and 2. Start adds offset to shift the starting point.
    /// </summary>
    float fIndex = 1;
    TrajectoryDrawer drawer;
    ParticleSystem[] particleSystems;
    private ParticleSystem.Particle[] particles;
    bool disabledEmission = false;
    Vector2 lastPosition;

    Vector2 newPosition;
    float deltaPos;
    Color transparentWhite = new Color(1, 1, 1, 0);
    ParticleSystem.EmissionModule em;

    private void Start()
    {
        particleSystems = GetComponentsInChildren<ParticleSystem>();
        particles = new ParticleSystem.Particle[0];
        fIndex += offset;
        StartCoroutine(WaitForDrawerInit());
    }

    private IEnumerator WaitForDrawerInit()
    {
        while (GameController.instance == null)
        {
            yield return new WaitForSeconds(0.1f);
        }
        drawer = GameController.instance.cannon.drawer;
    }

    // Update is called once per frame
    void Update()
    {
        if (drawer == null || drawer.CurrentDrawerPoints == null || drawer.CurrentDrawerPoints.Count == 0)
        {
            return;
        }

        // On passing the last point, restarts at index 1 and snaps to the first point with
        // emission off, so no trail is drawn across the jump.
        if ((int)fIndex >= drawer.CurrentDrawerPoints.Count)
        {
            fIndex = 1;
            newPosition = drawer.CurrentDrawerPoints[0];
            disabledEmission = true;
            for (int i = 0; i < particleSystems.Length; ++i)
            {
                em = particleSystems[i].emission;
                em.enabled = false;
            }
        }
        else
        {
            newPosition = Vector2.Lerp(
                drawer.CurrentDrawerPoints[(int)fIndex - 1],
                drawer.CurrentDrawerPoints[(int)fIndex],
                Mathf.Repeat(fIndex, 1)
            );

            // With thresholds 0.001 and 0.01, a move above 0.01 stops emission and clears
            // particles. A move of 0.0055 gives InverseLerp 0.5, a half-transparent start colour.
            // A move below 0.001 gives opaque white.
            deltaPos = ((Vector2)drawer.CurrentDrawerPoints[drawer.CurrentDrawerPoints.Count - 1] - lastPosition).magnitude;
            if (deltaPos > transparentDeltaPos)
            {
                disabledEmission = true;
                for (int i = 0; i < particleSystems.Length; ++i)
                {
                    em = particleSystems[i].emission;
                    em.enabled = false;

                    // Get the particles which are currently alive
                    if (particles.Length < particleSystems[i].particleCount)
                        particles = new ParticleSystem.Particle[particleSystems[i].particleCount];
                    int amount = particleSystems[i].GetParticles(particles);

                    for (int j = 0; j < amount; j++)
                    {
                        // Zero remaining lifetime makes every live particle die, clearing the old
                        // trail at once.
                        particles[j].lifetime = 0;
                    }

                    particleSystems[i].SetParticles(particles, amount);
                }
            }
            else if (deltaPos > opaqueDeltaPos)
            {
                if (disabledEmission)
                {
                    disabledEmission = false;
                    for (int i = 0; i < particleSystems.Length; ++i)
                    {
                        em = particleSystems[i].emission;
                        em.enabled = true;
                        // Starts transparent; the fade below then sets the actual colour in the
                        // same frame.
                        particleSystems[i].startColor = Color.clear;
                    }

                }

                for (int i = 0; i < particleSystems.Length; ++i)
                {
                    particleSystems[i].startColor = Color.Lerp(
                        Color.white,
                        transparentWhite,
                        Mathf.InverseLerp(opaqueDeltaPos, transparentDeltaPos, deltaPos)
                    );
                }
            }
            else
            {
                if (disabledEmission)
                {
                    disabledEmission = false;
                    for (int i = 0; i < particleSystems.Length; ++i)
                    {
                        em = particleSystems[i].emission;
                        em.enabled = true;
                        particleSystems[i].startColor = Color.white;
                    }
                }
            }
        }

	    if (faceDirection)
	    {
	        var dir = newPosition - (Vector2)transform.position;
            // The direction is taken before moving; a zero vector is skipped because it gives no
            // facing.
            if (dir != Vector2.zero)
                transform.rotation = Quaternion.LookRotation(dir);
	    }

        base.transform.position = newPosition;
        // Recorded on every drawn frame, including a wrap, so the next delta compares consecutive
        // frames.
        lastPosition = drawer.CurrentDrawerPoints[drawer.CurrentDrawerPoints.Count - 1];
        fIndex += (Time.deltaTime * speed);
    }
}
