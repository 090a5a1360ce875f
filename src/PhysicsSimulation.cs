using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ball's own flight, stepped as the 2D physics engine steps a body, so the predicted path,
/// the simulated ball and the engine agree. A time step of zero or less means
/// Time.fixedDeltaTime. Gravity is Physics2D.gravity times the ball's and the global scale, the
/// same value the ball gives its Rigidbody2D when the engine takes over.
/// </summary>
public static class PhysicsSimulation
{
    // Below this speed a bounce is treated as a stop, the same threshold the ball and the
    // predictor use to detect a ball at rest.
    private const float STOP_SPEED = 0.15f;
    // Physics2D.velocityThreshold: slower impacts do not bounce.
    private const float BOUNCE_THRESHOLD = 1f;

    // Centre line of the spline and the path of the ball's centre beside it, in world space.
    private static readonly List<Vector2> line = new List<Vector2>();
    private static readonly List<Vector2> path = new List<Vector2>();
    private static readonly List<float> pathDistance = new List<float>();

    private static float Step(float timeStep)
    {
        return timeStep > 0f ? timeStep : Time.fixedDeltaTime;
    }

    private static Vector2 Gravity(float gravityScale)
    {
        return Physics2D.gravity * (gravityScale * Ball.globalGravityScale);
    }

    /// <summary>
    /// Semi-implicit Euler, as the engine integrates: each step adds g*dt to the velocity, then
    /// moves by the new velocity. After n steps x = x0 + n*v0*dt + n(n+1)/2*g*dt^2. A fractional
    /// n covers the rest of a step after a hit.
    /// </summary>
    public static Vector2 CalculatePosition(Vector2 origin, Vector2 velocity, float steps, float timeStep = -1f, float gravityScale = 1f)
    {
        float dt = Step(timeStep);
        return origin + velocity * (steps * dt) + Gravity(gravityScale) * (steps * (steps + 1f) * 0.5f * dt * dt);
    }

    public static Vector2 AccummulatedVelocity(Vector2 velocity, float steps, float timeStep, float gravityScale)
    {
        return velocity + Gravity(gravityScale) * (steps * Step(timeStep));
    }

    /// <summary>
    /// The normal part of the velocity is reversed and scaled by the material's bounciness (none
    /// without a material, or below the engine's 1 unit/s bounce threshold); the tangential part
    /// is kept. A velocity already leaving the surface is returned as it is.
    /// </summary>
    public static Vector2 CalculateBounceVelocity(Vector2 normal, Vector2 incomingVelocity, PhysicsMaterial2D material)
    {
        Vector2 n = normal.normalized;
        float along = Vector2.Dot(incomingVelocity, n);
        if (along >= 0f)
        {
            return incomingVelocity;
        }
        float bounciness = material != null && -along >= BOUNCE_THRESHOLD ? material.bounciness : 0f;
        return incomingVelocity - n * (along * (1f + bounciness));
    }

    public static bool SimulateBounce(float gravityScale, Vector2 normal, Vector2 velocity, Vector2 point, Vector2 centroid, float fraction, float radius, PhysicsMaterial2D material, out Vector2 velocityResult, out Vector2 positionResult)
    {
        float distanceInSpline;
        int indexInSpline;
        bool incremental;
        return SimulateBounce(gravityScale, normal, velocity, point, centroid, fraction, radius, material, null, 0, out velocityResult, out positionResult, out distanceInSpline, out indexInSpline, out incremental, null, -1f);
    }

    /// <summary>
    /// Bounces the ball whose centre is at centroid when it touches point, a fraction of the way
    /// through the step, and flies it through the rest of the step. A velocity set by the hit
    /// object (fixedVelocity) replaces the reflection. On a gapless curve, a fast grazing hit
    /// (speed above SLIDE_SPEED_THRESHOLD, within SLIDE_ANGLE of the surface) starts a slide: the
    /// outputs give the distance along the ball's path beside the spline, the path segment and
    /// the direction, for SimulateCurvedBounce to continue; otherwise distance and index are -1.
    /// Returns true when the ball comes out of the bounce at rest.
    /// </summary>
    public static bool SimulateBounce(float gravityScale, Vector2 normal, Vector2 velocity, Vector2 point, Vector2 centroid, float fraction, float radius, PhysicsMaterial2D material, Spline curve, int pieceIndex, out Vector2 velocityResult, out Vector2 positionResult, out float distanceInSpline, out int indexInSpline, out bool incremental, Vector2? fixedVelocity, float timeStep)
    {
        velocityResult = fixedVelocity.HasValue ? fixedVelocity.Value : CalculateBounceVelocity(normal, velocity, material);
        distanceInSpline = -1f;
        indexInSpline = -1;
        incremental = true;

        if (curve != null && !curve.hasGap && velocity.magnitude > CollisionableObject.SLIDE_SPEED_THRESHOLD
            && Mathf.Abs(Vector2.Angle(normal, velocityResult) - 90f) <= CollisionableObject.SLIDE_ANGLE && BuildPath(curve, centroid, radius))
        {
            // The nearest point of the centre path to the ball gives where the slide starts.
            float best = float.MaxValue;
            for (int i = 0; i < path.Count - 1; i++)
            {
                Vector2 segment = path[i + 1] - path[i];
                float t = segment.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(centroid - path[i], segment) / segment.sqrMagnitude) : 0f;
                float d = (path[i] + segment * t - centroid).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    indexInSpline = i;
                    distanceInSpline = Mathf.Lerp(pathDistance[i], pathDistance[i + 1], t);
                }
            }
            Vector2 tangent = (path[indexInSpline + 1] - path[indexInSpline]).normalized;
            incremental = Vector2.Dot(velocityResult, tangent) >= 0f;
            if (!fixedVelocity.HasValue)
            {
                velocityResult = tangent * ((incremental ? 1f : -1f) * velocity.magnitude * (1f - CollisionableObject.SLIDE_FRICTION_FACTOR));
            }
        }

        positionResult = CalculatePosition(centroid, velocityResult, 1f - fraction, timeStep, gravityScale);
        return velocityResult.magnitude < STOP_SPEED;
    }

    /// <summary>
    /// One step of a slide along the inside of a curve: the speed along the path gains the
    /// tangential part of gravity and the ball moves that far along the path beside the spline.
    /// Returns true (and asks for the rest of the step in free flight) when the ball leaves the
    /// curve: off an end of the spline, or where the surface would have to pull it back because
    /// gravity outweighs the turn.
    /// </summary>
    public static bool SimulateCurvedBounce(float gravityScale, Vector2 velocity, Vector2 position, float radius, float distanceInSpline, int indexInSpline, bool incremental, Spline curve, out Vector2 velocityResult, out Vector2 positionResult, out float lastDistanceInSpline, out int lastIndexInSpline, out bool continueRecursively, float timeStep)
    {
        velocityResult = velocity;
        positionResult = position;
        lastDistanceInSpline = distanceInSpline;
        lastIndexInSpline = indexInSpline;
        continueRecursively = true;
        if (curve == null || !BuildPath(curve, position, radius))
        {
            return true;
        }

        float dt = Step(timeStep);
        Vector2 gravity = Gravity(gravityScale);
        int i = SegmentAt(distanceInSpline);
        Vector2 tangent = (path[i + 1] - path[i]).normalized;
        float along = Vector2.Dot(velocity, tangent);
        float speed = velocity.magnitude * (along > 0f || (along == 0f && incremental) ? 1f : -1f) * (1f - CollisionableObject.SLIDE_FRICTION_FACTOR);
        speed += Vector2.Dot(gravity, tangent) * dt;

        float end = pathDistance[pathDistance.Count - 1];
        float distance = distanceInSpline + speed * dt;
        bool leaves = distance < 0f || distance > end;
        distance = Mathf.Clamp(distance, 0f, end);
        i = SegmentAt(distance);
        tangent = (path[i + 1] - path[i]).normalized;
        positionResult = Vector2.Lerp(path[i], path[i + 1], Mathf.InverseLerp(pathDistance[i], pathDistance[i + 1], distance));
        velocityResult = tangent * speed;
        lastDistanceInSpline = distance;
        lastIndexInSpline = i;

        if (!leaves)
        {
            // Turn of the path per unit length, positive toward the ball's side (concave). The
            // surface can only push: it holds the ball while speed^2 * curvature covers the part
            // of gravity pulling the ball off it.
            int a = Mathf.Max(i - 1, 0);
            int b = Mathf.Min(i + 1, path.Count - 2);
            Vector2 from = (path[a + 1] - path[a]).normalized;
            Vector2 to = (path[b + 1] - path[b]).normalized;
            float length = (pathDistance[b + 1] + pathDistance[b] - pathDistance[a + 1] - pathDistance[a]) * 0.5f;
            Vector2 normal = (path[i] + path[i + 1] - line[i] - line[i + 1]).normalized;
            float turn = Mathf.Atan2(from.x * to.y - from.y * to.x, Vector2.Dot(from, to)) * Mathf.Sign(tangent.x * normal.y - tangent.y * normal.x);
            float curvature = length > 0f ? turn / length : 0f;
            leaves = speed * speed * curvature < Vector2.Dot(gravity, normal);
        }
        if (leaves)
        {
            return true;
        }
        continueRecursively = false;
        return false;
    }

    /// <summary>
    /// Builds the path of the ball's centre: the spline's centre line offset by the tile's half
    /// height (distanceToSurface) plus the ball's radius, on the side where the ball is, with the
    /// distance along it at each sample.
    /// </summary>
    private static bool BuildPath(Spline curve, Vector2 ball, float radius)
    {
        line.Clear();
        path.Clear();
        pathDistance.Clear();
        Vector4[] points = curve.pointsArray;
        if (points == null || points.Length < 2)
        {
            return false;
        }

        int nearest = 0;
        for (int i = 0; i < points.Length; i++)
        {
            line.Add(curve.transform.TransformPoint(new Vector3(points[i].x, points[i].y, 0f)));
            if ((line[i] - ball).sqrMagnitude < (line[nearest] - ball).sqrMagnitude)
            {
                nearest = i;
            }
        }
        Vector2 nearestTangent = line[Mathf.Min(nearest + 1, line.Count - 1)] - line[Mathf.Max(nearest - 1, 0)];
        Vector2 toBall = ball - line[nearest];
        float side = nearestTangent.x * toBall.y - nearestTangent.y * toBall.x >= 0f ? 1f : -1f;
        float offset = curve.distanceToSurface + radius;

        for (int i = 0; i < line.Count; i++)
        {
            Vector2 tangent = (line[Mathf.Min(i + 1, line.Count - 1)] - line[Mathf.Max(i - 1, 0)]).normalized;
            path.Add(line[i] + new Vector2(-tangent.y, tangent.x) * (side * offset));
            pathDistance.Add(i == 0 ? 0f : pathDistance[i - 1] + Vector2.Distance(path[i], path[i - 1]));
        }
        return pathDistance[pathDistance.Count - 1] > 0f;
    }

    private static int SegmentAt(float distance)
    {
        int i = 0;
        while (i < pathDistance.Count - 2 && pathDistance[i + 1] < distance)
        {
            i++;
        }
        return i;
    }
}
