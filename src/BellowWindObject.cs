/*
 * Blows repeating gusts across a trigger box. A coroutine sweeps an active band from the
 * collider's max local x edge toward its min edge, and matches particle lifetime and speed to that
 * sweep. It then waits and restarts. BounceVelocityModifier reads the band edges (minZone,
 * maxZone) to push balls that touch inside the band.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BellowWindObject : TriggerUnbreakableObject
{

    public WindDirection windDirection;
    public float windForce;
    public float windAnimationTime;
    public float nextWindDelay;
    public ParticleSystem windParticles;
    public Transform minZoneGizmo;
    public Transform maxZoneGizmo;
    public bool activeGizmos;

    private BoxCollider2D windCollider;
    private float minZone;
    private float maxZone;

    protected override void Start()
    {
        base.Start();
        windCollider = GetComponent<BoxCollider2D>();
        StartCoroutine(WindAnimation());
        minZoneGizmo.gameObject.SetActive(activeGizmos);
        maxZoneGizmo.gameObject.SetActive(activeGizmos);
    }

    IEnumerator WindAnimation()
    {
        float time = 0;

        // This is the time for an edge to cross the box, so a stronger wind crosses faster.
        float completeTime = windCollider.bounds.size.x*0.15625f/windForce;
        windParticles.startLifetime = completeTime;
        windParticles.startSpeed = windForce*6.5f;
        windParticles.Play();

        float max = windCollider.offset.x + windCollider.size.x / 2;
        float min = windCollider.offset.x - windCollider.size.x / 2;
        while (time < windAnimationTime)
        {
            time += Time.deltaTime;
            // minZone leads from max to min. maxZone stays at max, because Lerp clamps a negative
            // t, until completeTime before the end. Example: with local width 4, windAnimationTime
            // 3 and completeTime 1, the band is [0, 2] at 0.5s and [-2, 0] at 2.5s.
            minZone = Mathf.Lerp(max, min, time / completeTime);
            maxZone = Mathf.Lerp(max, min, (time - (windAnimationTime - completeTime)) / completeTime);
            if (time > windAnimationTime-completeTime)
            {
                windParticles.Stop();
            }
            if (activeGizmos)
            {
                minZoneGizmo.localPosition = new Vector3(minZone, minZoneGizmo.localPosition.y, minZoneGizmo.localPosition.z);
                maxZoneGizmo.localPosition = new Vector3(maxZone, maxZoneGizmo.localPosition.y, maxZoneGizmo.localPosition.z);
            }
            yield return null;
        }
        yield return new WaitForSeconds(nextWindDelay);
        // Each cycle starts a fresh coroutine and lets the current one end.
        StartCoroutine(WindAnimation());
    }

    public override bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
    {
        // The contact is measured in local x, the same space as the collider offset and size the
        // band came from. Outside the band the velocity passes through unchanged.
        float x = transform.InverseTransformPoint(contactPoint).x;
        if (x >= minZone && x <= maxZone)
        {
            Vector2 windVelocity = windDirection == WindDirection.LEFT_WIND ? Vector2.left * windForce : Vector2.right * windForce;
            velocityResult = incomingVelocity + windVelocity;
            recalculatePrediction = true;
            return true;
        }
        else
        {
            velocityResult = incomingVelocity;
            recalculatePrediction = true;
            return true;
        }
    }

}
