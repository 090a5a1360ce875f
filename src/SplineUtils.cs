using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public static class SplineUtils
{
    private const int MIN_SEGMENTS = 2;
    private const int MAX_SEGMENTS = 8;
    private const float SEGMENTS_PER_DEGREE = 1f;
    private const float COLLIDER_SEGMENT_FACTOR = .6f;

    private static Spline redrawStartedAt;
    private static bool showSlideInfo = false;
    private static bool redraw = true;

    public static void DrawBezierCurve(BezierCurve bezierSection, float step, SplineBase.Plane plane)
    {
        // The start point is transformed to world space while later points come from GetPoint
        // directly; both are then mapped through ToPlane.
        Vector3 beginningPointLocal = bezierSection.spline.transform.TransformPoint(bezierSection.p0);
        // Stepping stops below t = 1, so the last segment ends up to one step short of p3.
        for (float t = step; t < 1; t += step)
        {
            Vector2 newPointLocal = bezierSection.GetPoint(t);
            Vector3 newPoint = new Vector3(newPointLocal.x, newPointLocal.y, bezierSection.spline.transform.position.z);

            if (bezierSection.spline is Spline)
            {
                if (bezierSection.spline.closed)
                {
                    Gizmos.color = Color.Lerp(Color.white, Color.cyan, COLLIDER_SEGMENT_FACTOR);
                }
                else
                {
                    Gizmos.color = Color.Lerp(Color.white, Color.yellow, .2f);
                }
            }
            else
            {
                if (bezierSection.spline.closed)
                {
                    Gizmos.color = Color.Lerp(Color.white, Color.blue, COLLIDER_SEGMENT_FACTOR);
                }
                else
                {
                    Gizmos.color = Gizmos.color = Color.white;
                }
            }
            Gizmos.DrawLine(ToPlane(beginningPointLocal, plane), ToPlane(newPoint, plane));

            beginningPointLocal = newPoint;
        }
    }

    public static bool ShowSlideInfo
    {
        get
        {
            return showSlideInfo;
        }
        set
        {
            showSlideInfo = value;
        }
    }

    public static void DrawSlideInfo(Spline spline, float redrawTime = 5f)
    {
        // When the loop returns to the spline that started a forced redraw, every spline has been
        // drawn once and forced redraws stop.
        if (redrawStartedAt != null && spline == redrawStartedAt)
        {
            redrawStartedAt = null;
            redraw = false;
        }

        if (spline != null && spline.pointsArray != null && showSlideInfo)
        {

            // Otherwise a spline is redrawn only after its lines have expired, since each line
            // lasts redrawTime seconds.
            if (redraw || Time.realtimeSinceStartup - spline.drawedTime >= redrawTime)
            {
                for (int i = 0; i < spline.pointsArray.Length - 1; i++)
                {
                    Debug.DrawLine(
                        spline.transform.TransformPoint(spline.pointsArray[i]),
                        spline.transform.TransformPoint(spline.pointsArray[i + 1]),
                        (i % 2 == 0) ? Color.yellow : Color.blue,
                        redrawTime
                    );
                    // pointsInConcaveSurface is read with the same indices, so it must be at least
                    // as long as pointsArray.
                    Debug.DrawLine(
                        spline.transform.TransformPoint(spline.pointsInConcaveSurface[i]),
                        spline.transform.TransformPoint(spline.pointsInConcaveSurface[i + 1]),
                        (i % 2 == 0) ? Color.yellow : Color.blue,
                        redrawTime
                    );
                }
                spline.drawedTime = Time.realtimeSinceStartup;
                // The first spline drawn during a forced redraw marks where the cycle closes.
                if (redraw && redrawStartedAt == null)
                {
                    redrawStartedAt = spline;
                }
            }
        }
    }

    public static List<SplinePoint> CalculatePiecePositions(Spline spline, GameElement piece, float gap, bool scaling)
    {
        List<SplinePoint> positions = new List<SplinePoint>();
        float curLength = 0;

        float newLength = GameElementsPrefabUtility.EnumToWidth(piece);

        // The first piece is centred half a piece plus half a gap from the start, so there is a
        // half gap before it.
        float pos = (newLength + gap) / 2;


        Gizmos.color = Color.white;
        foreach (BezierCurve bc in spline.bezierCurves)
        {
            float bcLength = (float)bc.CalculateLength();

            float scaleFactor = 1;

            if (scaling)
            {
                // With scaling each curve holds a whole number of pieces; e.g. length 10, width 2,
                // gap 0.5 gives round(4) = 4 pieces of (10 - 2) / 4 = 2 each.
                int numElements = Mathf.Max(1, Mathf.RoundToInt((bcLength / (newLength + gap))));
                // If the curve is shorter than half a piece plus gap the count is kept at 1, so
                // this never divides by zero.
                float elemSpace = (bcLength - gap * numElements) / numElements;
                scaleFactor = elemSpace / newLength;
                // The new width carries into later curves as the base width for their count.
                newLength = elemSpace;
                // Scaling restarts placement at this curve's start, so pieces never straddle two
                // curves.
                pos = curLength + (elemSpace + gap) / 2;
            }

            // pos is measured from the spline start, so subtracting curLength tests it against
            // this curve alone.
            while (pos - curLength < bcLength)
            {
                float param = 0;
                BezierCurve param_bc;
                spline.GetParamAtDistancePrecise(pos, out param_bc, out param);
                Vector2 tangent = param_bc.GetTangentVectorAt(param);
                float angle = Vector2.Angle(Vector2.right, tangent);
                // Vector2.Angle is unsigned (0..180); the tangent's y sign turns it into a signed
                // angle.
                angle = ((tangent.y < 0) ? -angle : angle);

                // we create new splinepoint and save it to list
                SplinePoint sp = new SplinePoint(positions.Count, param_bc, angle, scaleFactor, pos);
                positions.Add(sp);
                // increment distance pos in spline
                pos += newLength + gap;
            }
            curLength += bcLength;
        }

        return positions;
    }

    /// <summary>
    /// Calculates intersection point and intersection parameter(s) between a line and a specific
    /// bezier section of the spline.
    /// </summary>
    /// <param name="curve">BezierCurve to find intersections with.</param>
    /// <param name="point">Start point of the line.</param>
    /// <param name="direction">director vector of line (going to form + infinite direction).</param>
    /// <returns>IntersectionData containing intersection information (point and param of the intersection)</returns>
    public static IntersectionData IntersectionWithLine(BezierCurve curve, Vector2 point, Vector2 direction,
        out BezierCurve intersectedWith, int sourceIndex = -1)
    {
        Vector3[] intersections = GetAllIntersectionsWithLine(curve, point, direction);
        float param = -1;
        // Start far away so the first candidate always counts as closer.
        Vector2 intersection = Vector2.up * float.MaxValue;

        for (int i = 0; i < intersections.Length; i++)
        {
            // First pass keeps only roots inside [0,1], so a hit on this curve wins over a closer
            // hit on its extension.
            if (intersections[i].z >= 0 && intersections[i].z <= 1)
            {
                Vector2 temp_intersection = intersections[i];
                if (Vector2.Distance(temp_intersection, point) < Vector2.Distance(intersection, point))
                {
                    intersection = temp_intersection;
                    param = intersections[i].z;
                }
            }
        }

        // No root lies in [0,1]; fall back to the closest root of any value, whose sign or excess
        // then decides which neighbour curve to try.
        if (param == -1)
        {
            for (int i = 0; i < intersections.Length; i++)
            {
                Vector2 temp_intersection = intersections[i];
                if (Vector2.Distance(temp_intersection, point) < Vector2.Distance(intersection, point))
                {
                    intersection = temp_intersection;
                    param = intersections[i].z;
                }
            }
        }


        int index = curve.spline.bezierCurves.IndexOf(curve);
        // A negative parameter means the line meets the extension before this curve, so the search
        // moves to the previous curve.
        if (param < 0 && index > 0)
        {
            // sourceIndex stops two neighbours from sending the search back and forth forever.
            if (sourceIndex == -1 || index - 1 != sourceIndex)
            {
                IntersectionData res=IntersectionWithLine(curve.spline.bezierCurves[index - 1], point, direction, out intersectedWith, index);
                intersectedWith = curve.spline.bezierCurves[index - 1];
                return res;
            }
        }

        // A parameter above 1 points past the end, so the search moves to the next curve.
        if (param > 1 && index < curve.spline.bezierCurves.Count - 1)
        {
            if (sourceIndex == -1 || index + 1 != sourceIndex)
            {
                IntersectionData res = IntersectionWithLine(curve.spline.bezierCurves[curve.spline.bezierCurves.IndexOf(curve) + 1],
                    point, direction, out intersectedWith, index);
                intersectedWith = curve.spline.bezierCurves[index + 1];
                return res;
            }
        }
        // When the hit lies on the curve passed in, intersectedWith is returned as null rather
        // than that curve.
        intersectedWith = null;
        return new IntersectionData(param, intersection, intersectedWith);
    }

    /// <summary>
    /// Calculates intersection point and intersection parameter(s) between a line and a specific
    /// bezier section of the spline.
    /// </summary>
    /// <param name="curve">BezierCurve to find intersections with.</param>
    /// <param name="point">Start point of the line.</param>
    /// <param name="direction">director vector of line (going to form + infinite direction).</param>
    /// <returns>Parameter of the intersection closest to line origin</returns>
    public static float IntersectionParamWithLine(BezierCurve curve, Vector2 point, Vector2 direction, out BezierCurve intersectedWith)
    {
        return IntersectionWithLine(curve, point, direction, out intersectedWith, -1).parameter;
    }

    /// <summary>
    /// Calculates intersection point and intersection parameter(s) between a line and a specific
    /// bezier section of the spline.
    /// </summary>
    /// <param name="curve">BezierCurve to find intersections with.</param>
    /// <param name="point">Start point of the line.</param>
    /// <param name="direction">director vector of line (going to form + infinite direction).</param>
    /// <returns>Parameter of the intersection closest to line origin</returns>
    public static float IntersectionParamWithLine(BezierCurve curve, Vector2 point, Vector2 direction)
    {
        BezierCurve intersectedWith = null;
        return IntersectionWithLine(curve, point, direction, out intersectedWith, -1).parameter;
    }

    /// <summary>
    /// Calculates intersection point and intersection parameter(s) between a line and a specific
    /// bezier section of the spline.
    /// </summary>
    /// <param name="curve">BezierCurve to find intersections with.</param>
    /// <param name="point">Start point of the line.</param>
    /// <param name="direction">director vector of line (going to form + infinite direction).</param>
    /// <returns>Intersection point closest to line origin</returns>
    public static Vector2 IntersectionPointWithLine(BezierCurve curve, Vector2 point, Vector2 direction, out BezierCurve intersectedWith)
    {
        return IntersectionWithLine(curve, point, direction, out intersectedWith,-1).point;
    }

    /// <summary>
    /// Calculates intersection point and intersection parameter(s) between a line and a specific
    /// bezier section of the spline.
    /// </summary>
    /// <param name="curve">BezierCurve to find intersections with.</param>
    /// <param name="point">Start point of the line.</param>
    /// <param name="direction">director vector of line (going to form + infinite direction).</param>
    /// <returns>Intersection point closest to line origin</returns>
    public static Vector2 IntersectionPointWithLine(BezierCurve curve, Vector2 point, Vector2 direction)
    {
        BezierCurve intersectedWith = null;
        return IntersectionWithLine(curve, point, direction, out intersectedWith, -1).point;
    }

    /// <summary>
    /// Calculates all the intersections found between a specific spline section and
    /// a line.
    /// </summary>
    /// <param name="curve">BezierCurve to find intersections with.</param>
    /// <param name="point">Start point of the line.</param>
    /// <param name="direction">director vector of line (going to form + infinite direction).</param> 
    /// <returns>Array of vector3 containing xy=position of intersection, and z =
    /// param in which the intersection is found</returns>
    public static Vector3[] GetAllIntersectionsWithLine(BezierCurve curve, Vector2 point, Vector2 direction)
    {
        // bring point and direction to our coordinates system
        point = curve.spline.transform.InverseTransformPoint(point);
        direction = curve.spline.transform.InverseTransformDirection(direction);

        // we get the coefficients of bidimensional (x=f(), y=f()) cubic function as vectors
        Vector2[] coeffs = BidimensionalCubicCoeffs(curve.p0, curve.p1, curve.p2, curve.p3);

        /* we calculate coefficents of a unique variable cubic function (bc) result of applying how far is
         * each point of the curve from our line*/
        float[] secCoeffs = new float[4];/*Coeffs of distance equation*/
        float A = direction.y;
        float B = -direction.x;
        // Implicit line form A*x + B*y + C = 0 with normal (direction.y, -direction.x); C makes
        // the given point satisfy it, so substituting the curve gives its signed distance (scaled
        // by |direction|) from the line.
        float C = point.x * -direction.y + point.y * direction.x;
        for (int i = 0; i < 4; i++)
        {
            // Each power of t combines x and y coefficients independently, so the result stays a
            // single cubic in t.
            secCoeffs[i] = A * coeffs[i].x + B * coeffs[i].y;
        }
        // Only the constant term of the curve gets C, because the line offset does not depend on
        // t.
        secCoeffs[3] += C;

        // we calculate roots (times/params in which the result is 0) 
        float[] roots = CubicRoots(secCoeffs);
        // we create and array for all intersections
        Vector3[] intersections = new Vector3[3];
        // for each root we calculate the coordinates of the intersection, bring them to global
        //coordinates and save in the array, we also add the param in which the intersection has been found in its z coord
        for (int i = 0; i < 3; i++)
        {
            // The z value written by TransformPoint is replaced by the root, so z carries the
            // curve parameter, not depth.
            intersections[i] = curve.spline.transform.TransformPoint(ParamToCartesian(coeffs, roots[i]));
            intersections[i].z = roots[i];
        }

        return intersections; // we return the array
    }

    /// <summary>
    /// Given a point in certain area of a spline bezier curve, we calculate the parameter pointing
    /// to the nearest point belonging to this curve to the given point.
    /// </summary>
    /// <param name="curve">BezierCurve to find in.</param>
    /// <param name="point">Point to get param from.</param>
    /// <returns>Parameter/time of the point in the given bezier curve.</returns>
    public static float GetParameterFromPoint(BezierCurve curve, Vector3 point)
    {
        // we get points (vectors) of the curve
        Vector2 point0 = curve.p0;
        Vector2 point1 = curve.p1;
        Vector2 point2 = curve.p2;
        Vector2 point3 = curve.p3;

        // we get the (bidimensional) cubic coeffs as vectors
        Vector2[] cubicCoeffs = BidimensionalCubicCoeffs(point0, point1, point2, point3);
        // we change the independent term to result in coefficienst of equation = point - f(t)         
        cubicCoeffs[3] -= (Vector2)curve.spline.transform.InverseTransformPoint(ToPlane(point, curve.spline.plane, true));

        // we get roots (times/params in which the result is 0) of both x and y cubic coeffs
        float[] roots_x = CubicRoots(new float[] { cubicCoeffs[0].x,
            cubicCoeffs[1].x, cubicCoeffs[2].x, cubicCoeffs[3].x });

        float[] roots_y = CubicRoots(new float[] { cubicCoeffs[0].y,
            cubicCoeffs[1].y, cubicCoeffs[2].y, cubicCoeffs[3].y });

        // we create a vector with all 9 possible params
        Vector2[] intersections = new Vector2[9];
        // for each root we create an intersection and save it to possible params
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                // Each pairing of an x root and a y root gives a candidate t (their mean) and a
                // mismatch (their difference); a point on the curve has both roots equal.
                intersections[3 * i + j] = new Vector2((roots_x[i] + roots_y[j]) / 2,
                    Mathf.Abs((roots_x[i] - roots_y[j])));
            }
        }

        // we initialize a minor_intersection param to biggest value posible (+inf)
        Vector2 minor_intersection = Vector2.one * float.MaxValue;
        // for each of 9 possible params
        for (int i = 0; i < 9; i++)
        {
            // if the difference between the parameters is lower than minor found till now
            // (it's an accepted root) and the param is valid (>0), save it to minor_intersection
            if (intersections[i].y < minor_intersection.y && intersections[i].x > 0)
            {
                minor_intersection = intersections[i];
            }
        }

        // we return the param of minor_intersection
        return minor_intersection.x;
    }

    /// <summary>
    /// Gets the side the point is located in comparing it to a spline_curve_point.
    /// </summary>
    /// <param name="position">Position of the point (global coordinates).</param>
    /// <param name="curvePoint">Spline point (bezier curve and piece) to compare with.</param>
    /// <returns>Side: 1 or -1 depending on the side of the point, 0 if the spline point has no curve or piece</returns>
    public static int GetSide(Vector2 position, SplinePoint curvePoint)
    {

        // A point without curve or piece cannot be compared, so 0 means no side.
        if (curvePoint.bezier == null || curvePoint.piece == null)
        {
            return 0;
        }
        BezierCurve bc;
        // The line runs from the position away from the piece centre, so it crosses the curve near
        // the piece.
        float param = IntersectionWithLine(curvePoint.bezier, position,
    position - (Vector2)curvePoint.piece.transform.position, out bc).parameter;



        Vector2 normalVector = curvePoint.bezier.GetNormalVectorAt(param);
        Vector2 pointVector = position - curvePoint.bezier.GetPoint(param);

        int side;

        // Angle above 90 degrees means the point lies opposite the curve normal.
        if (Vector2.Angle(normalVector, pointVector) > 90)
        {
            side = -1;
        }
        else
        {
            side = 1;
        }

        // The side is taken relative to the piece's own up axis, so a piece rotated against the
        // curve normal flips the sign.
        if (Vector2.Angle(normalVector, curvePoint.piece.transform.up) > 90)
        {
            side *= -1;
        }
        return side;
    }

    public static int GetIndexFromPosition(Spline spline, Vector2 position)
    {
        // With a null spline or no piece points the index stays 0.
        int index=0;
        if (spline!=null)
        {
            float minDistance=float.MaxValue;
            for (int i=0; i<spline.piecePoints.Count; i++)
            {
                // Squared distance keeps the ordering and skips the square root.
                float distance=(position-(Vector2)spline.PositionAtDistancePrecise(spline.piecePoints[i].distance)).sqrMagnitude;
                if (distance<minDistance)
                {
                    minDistance=distance;
                    index=i;
                }
            }
        }

        return index;

    }

    /// <summary>
    /// Apply to tranform.Position a bend deformation for a sprite and adds a collider we move to all
    /// curved surface
    /// </summary>
    /// <param name="go">GameObject holding the sprite to bend.</param>
    /// <param name="curvePoint">Spline point where the sprite is placed.</param>
    /// <param name="duplicateMesh">Already bent mesh to reuse instead of bending again.</param>
    /// <param name="duplicateSprite">Sprite to use in the new renderer instead of the original one.</param>
    public static void Bend(GameObject go, SplinePoint curvePoint, Mesh duplicateMesh = null, Sprite duplicateSprite = null)
    {
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        Sprite s = sr.sprite;
        Color c = sr.color;
        Material mat = sr.sharedMaterial;
        int id = sr.sortingLayerID;
        int order = sr.sortingOrder;
        if (duplicateMesh == null)
        {
            SplineBase spline = curvePoint.bezier.spline;
            BezierCurve initialCurve;
            float initialParam;
            spline.GetParamAtDistance(curvePoint.distance, out initialCurve, out initialParam);
            BezierCurve secondCurve;
            float secondParam;
            // A second sample 0.1 units further on measures how much the normal turns, which sets
            // the segment count.
            spline.GetParamAtDistance((curvePoint.distance + 0.1f) /*calculate radius of rotation*/, out secondCurve, out secondParam);
            // calcule bc indexes
            int initialIndex = spline.bezierCurves.IndexOf(initialCurve);
            int finalIndex = spline.bezierCurves.IndexOf(secondCurve);
            // we check not to get jumps of points

            if (secondParam < initialParam)
            {
                if (finalIndex <= initialIndex && initialIndex + 1 < spline.bezierCurves.Count)
                {
                    secondCurve = spline.bezierCurves[initialIndex + 1];
                }
            }
            else
            {
                // A later curve with a larger parameter is treated as a lookup error and the
                // sample stays on the first curve.
                if (finalIndex > initialIndex)
                {
                    secondCurve = spline.bezierCurves[initialIndex];
                }
            }

            // we calc angle beetween initial and second vectors
            float totAngle = Vector2.Angle(initialCurve.GetNormalVectorAt(initialParam), secondCurve.GetNormalVectorAt(secondParam));
            // we calculate segments of the rotation
            int segments = Mathf.Clamp((int)(totAngle * SEGMENTS_PER_DEGREE), 2, 8);
            // we create arrays with points and normals
            Vector2[] centralPoints = new Vector2[segments + 1];
            Vector2[] centralPointsNormals = new Vector2[segments + 1];
            // we calculate starting ending points of the sprite (static width size * scale)
            float width = (sr.sprite.bounds.size.x) * go.transform.lossyScale.x;
            float height = (sr.sprite.bounds.size.y) * go.transform.lossyScale.y;
            // For collisionable objects the spline records half the sprite height as the surface
            // offset.
            if (go.GetComponent<CollisionableObject>() != null)
            {
                (spline as Spline).distanceToSurface = height / 2;
            }
            // Sample points run from half a width before the piece centre to half a width after
            // it.
            float startPoint = curvePoint.distance - width / 2;
            float segmentsPoints = width / segments;

            // we init the loop param to the initial
            float loopParam = initialParam;
            float param_old = initialParam;
            int loopPointOut = 0;

            // we iterate all segments points
            for (int i = 0; i < segments + 1; i++)
            {
                // we get param of the point as it's necesary to instantiate upper and lower points
                float point = startPoint + segmentsPoints * i;
                spline.GetParamAtDistance(point, out initialCurve, out loopParam);
                initialIndex = spline.bezierCurves.IndexOf(initialCurve);
                if (i > 0)
                {
                    // Same jump correction as above, applied to each sample against the previous
                    // one.
                    if (loopParam < param_old)
                    {
                        if (initialIndex <= loopPointOut && loopPointOut + 1 < spline.bezierCurves.Count)
                        {
                            initialCurve = spline.bezierCurves[loopPointOut + 1];
                        }
                    }
                    else
                    {
                        if (initialIndex > loopPointOut)
                        {
                            initialCurve = spline.bezierCurves[loopPointOut];
                        }
                    }
                }
                // refresh param_old
                param_old = loopParam;
                // refresh point out
                loopPointOut = spline.bezierCurves.IndexOf(initialCurve);
                // maybe some won't enter any curve (cause they are ot the endpoints of anything)

                // we create and init default extra vector
                Vector2 extraVector = Vector2.zero;
                float length = spline.Length;
                // Past the spline end the point is pushed along the end tangent by the overshoot,
                // so the mesh keeps its full width.
                if (point > length)
                {
                    extraVector = (point - length) * (initialCurve.GetTangentVectorAt(loopParam).normalized);
                }


                // Points and normals go into the object's local space because the mesh and
                // collider are local.
                centralPoints[i] = go.transform.InverseTransformPoint(initialCurve.GetPoint(loopParam) + extraVector);
                // we calculate the points where normal lines corsses (normal lines are parallel to normal vector)
                centralPointsNormals[i] = go.transform.InverseTransformVector(initialCurve.GetNormalVectorAt(loopParam) * height / 2);
            }

            bool flip = false;
            // If the middle normal points downward the UVs are flipped so the sprite is not drawn
            // upside down.
            if (Vector2.Angle(centralPointsNormals[(segments + 1) / 2], Vector2.up) > 90)
            {
                flip = true;
            }
            // we desintegrate the sprite as we weon't be using it anymore (we will use the quad)
            GameObject.DestroyImmediate(sr);

            // we add the mesh filter component
            MeshFilter mf = go.AddComponent<MeshFilter>();
            // we assign the mesh to it
            mf.mesh = GenerateCurvedMesh(segments, centralPoints, centralPointsNormals, flip);
            Collider2D[] collidersColl = go.GetComponents<Collider2D>();
            if (collidersColl.Length > 0)
            {

                // Here we generate the collider
                segments = Mathf.CeilToInt(segments * COLLIDER_SEGMENT_FACTOR);

                centralPoints = new Vector2[segments + 1];
                centralPointsNormals = new Vector2[segments + 1];
                segmentsPoints = width / segments;



                // we iterate all segments points
                for (int i = 0; i < segments + 1; i++)
                {
                    // we get param of the point as it's necesary to instantiate upper and lower points
                    float point = startPoint + segmentsPoints * i;
                    spline.GetParamAtDistance(point, out initialCurve, out loopParam);
                    initialIndex = spline.bezierCurves.IndexOf(initialCurve);
                    if (i > 0)
                    {
                        if (loopParam < param_old)
                        {
                            if (initialIndex <= loopPointOut && loopPointOut + 1 < spline.bezierCurves.Count)
                            {
                                initialCurve = spline.bezierCurves[loopPointOut + 1];
                            }
                        }
                        else
                        {
                            if (initialIndex > loopPointOut)
                            {
                                initialCurve = spline.bezierCurves[loopPointOut];
                            }
                        }
                    }
                    // refresh param_old
                    param_old = loopParam;
                    // refresh point out
                    loopPointOut = spline.bezierCurves.IndexOf(initialCurve);
                    // maybe some won't enter any curve (cause they are ot the endpoints of anything)

                    // we create and init default extra vector
                    Vector2 extraVector = Vector2.zero;
                    float length = spline.Length;
                    if (point > length)
                    {
                        extraVector = (point - length) * (initialCurve.GetTangentVectorAt(loopParam).normalized);
                    }


                    centralPoints[i] = go.transform.InverseTransformPoint(initialCurve.GetPoint(loopParam) + extraVector);
                    // we calculate the points where normal lines corsses (normal lines are parallel to normal vector)
                    centralPointsNormals[i] = go.transform.InverseTransformVector(initialCurve.GetNormalVectorAt(loopParam) * height / 2);
                }

                // we destroy the present collider
                PhysicsMaterial2D oldMaterial = null;
                // Only the first collider's physics material is kept for the new polygon.
                if (collidersColl[0] != null)
                {
                    oldMaterial = collidersColl[0].sharedMaterial;
                }
                foreach (Collider2D collider in collidersColl)
                {
                    GameObject.DestroyImmediate(collider);
                }

                // we add new polygon collider
                PolygonCollider2D pc = go.AddComponent<PolygonCollider2D>();
                // The collider stays disabled while its points are set and is enabled afterwards.
                pc.enabled = false;
                pc.points = GenerateCurvedPolygon(segments, centralPoints, centralPointsNormals);
                pc.sharedMaterial = oldMaterial;
                pc.enabled = true;
            }
        }
        else
        { // we just bend the mesh
            GameObject.DestroyImmediate(sr);

            // The duplicate mesh is copied before its UVs are changed so the shared source stays
            // as it is.
            Mesh normalizedMesh = NormalizeTileUVs(UnityEngine.Object.Instantiate(duplicateMesh));
            MeshFilter mf = go.AddComponent<MeshFilter>();
            mf.mesh = normalizedMesh;
        }
        MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
        meshRenderer.material = mat;
        SpriteMeshRenderer spriteMeshRenderer = go.AddComponent<SpriteMeshRenderer>();
        if (duplicateSprite != null)
        {
            spriteMeshRenderer.sprite = duplicateSprite;
        }
        else
        {
            spriteMeshRenderer.sprite = s;
        }
        spriteMeshRenderer.tint = c;
        spriteMeshRenderer.layerId = id;
        spriteMeshRenderer.orderInLayer = order;
        // A canvas object's first child is bent with the parent's mesh so the two match.
        if (go.GetComponent<CanvasObject>())
        {
            Bend(go.transform.GetChild(0).gameObject, curvePoint, go.GetComponent<MeshFilter>().sharedMesh);
            go.transform.GetChild(0).localScale = Vector3.one;
        }
    }

    public static Mesh NormalizeTileUVs(Mesh original)
    {
        Vector2[] uvs = original.uv;
        // We asume that the first UV item contains bottom-left coord and the third middle-right
        Rect originalBoundsRect = new Rect(uvs[0].x, uvs[0].y, uvs[uvs.Length - 2].x - uvs[0].x, uvs[1].y - uvs[0].y);

        for (int i = 0; i < uvs.Length; i++)
        {
            // Maps that rect to 0..1; e.g. u 0.25 in a rect from 0.2 to 0.4 becomes 0.25.
            uvs[i] = Vector2.Scale(uvs[i] - originalBoundsRect.position, new Vector2(1 / originalBoundsRect.size.x, 1 / originalBoundsRect.size.y));
        }
        original.uv = uvs;
        return original;
    }

    /// <summary>
    /// Vertices come in pairs per sample, lower at even index and upper at odd; centralPoints and
    /// normals need segments + 1 entries.
    /// </summary>
    private static Mesh GenerateCurvedMesh(int segments, Vector2[] centralPoints, Vector2[] centralPointsNormals, bool flipUvs)
    {
        Mesh mesh = new Mesh();
        // we save vertices in a list
        List<Vector3> vertices = new List<Vector3>();
        // then we add lower and upper of the initial/final point
        vertices.AddRange(new Vector3[] {  centralPoints[0] - centralPointsNormals[0],
            centralPoints[0] + centralPointsNormals[0] });
        List<Vector2> uv = new List<Vector2>();

        if (!flipUvs)
        {
            uv.AddRange(new Vector2[] { new Vector2(0, 0), new Vector2(0, 1) });
        }
        else
        {
            uv.AddRange(new Vector2[] { new Vector2(0, 1), new Vector2(0, 0) });
        }

        // We create new triangles array, for future use
        List<int> triangles = new List<int>();
        // we iterate segments of rotation creating new points
        for (int i = 1; i <= segments; i++)
        {
            // we add upper and lower points
            vertices.AddRange(new Vector3[] { centralPoints[i] - centralPointsNormals[i],  centralPoints[i] + centralPointsNormals[i] });
            // we add uvs positionForNormals 
            float px = 1f / (float)(segments);
            if (!flipUvs)
            {
                uv.AddRange(new Vector2[] { new Vector2(px * i, 0), new Vector2(px * i, 1) });
            }
            else
            {
                uv.AddRange(new Vector2[] { new Vector2(px * i, 1), new Vector2(px * i, 0) });
            }
            // we add 2 triangles for each sprite concat
            triangles.AddRange(new int[] { (i - 1) * 2, (i - 1) * 2 + 1, (i - 1) * 2 + 2, i * 2 - 1, i * 2, i * 2 + 1 });
        }
        mesh.vertices = vertices.ToArray();
        mesh.uv = uv.ToArray();
        mesh.triangles = triangles.ToArray();
        return mesh;
    }

    /// <summary>
    /// Lower edge goes forward and upper edge backward, so the outline is one closed loop with no
    /// self-crossing.
    /// </summary>
    private static Vector2[] GenerateCurvedPolygon(int segments, Vector2[] centralPoints, Vector2[] centralPointsNormals)
    {
        List<Vector2> vertices = new List<Vector2>();
        // We add lower and upper points in order
        for (int i = 0; i <= segments; i++)
        {
            vertices.Add(centralPoints[i] - centralPointsNormals[i]);
        }
        // And now in reverse order to lower ones
        for (int i = segments; i >= 0; i--)
        {
            vertices.Add(centralPoints[i] + centralPointsNormals[i]);
        }
        // We returh in an array
        return vertices.ToArray();
    }

    /// <summary>
    /// Bends particles (particle prefab) correspondingly to spline_curve_point and scale factor
    /// and rotation (rotation of the particle emitter).
    /// </summary>
    /// <param name="particle">GameObject instance of the particle.</param>
    /// <param name="filter">MeshFilter of the particle piece.</param>
    /// <param name="scaleFactor">Scale Factor.</param>
    /// <param name="rotation">Rotation Factor.</param>
    public static void BendParticles(GameObject particle, MeshFilter filter, float scaleFactor, Quaternion rotation)
    {
        // If the filter isn't null
        if (filter != null)
        {
            // We obtain the mesh from filter.mesh
            Mesh mesh = filter.mesh;

            // We crate a new mesh (is necesary to use the same triangle array and vertices position)
            Mesh m = new Mesh();
            m.vertices = mesh.vertices;
            m.triangles = mesh.triangles;

            // We obtain number of segments
            int segments = (mesh.vertexCount / 2) - 1;
            // We create a list for uvs
            List<Vector2> uv = new List<Vector2>();
            uv.AddRange(new Vector2[] { new Vector2(0, 0), new Vector2(0, 1) });
            for (int i = 1; i <= segments; i++)
            {
                // We add uvs positionForNormals 
                float px = 1f / (float)(segments);
                uv.AddRange(new Vector2[] { new Vector2(px * i, 0), new Vector2(px * i, 1) });
            }
            // We change the uv for new ones
            m.uv = uv.ToArray();
            // Assign the scale factor from the base
            Vector3 scale = (Vector3)new Vector2(0.65f, 1) * scaleFactor;

            Vector3[] vertices = m.vertices;
            // Scale all vertices to match mesh with object scale (otherwise we would have to calc it)
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Scale(scale);
            }
            m.vertices = vertices;

            // Assign the new created mesh as mesh of the particle systems
            particle.transform.GetChild(1).GetComponent<ParticleSystemRenderer>().mesh = m;
            particle.transform.GetChild(2).GetComponent<ParticleSystemRenderer>().mesh = m;

        }
        // if we didn't need to bend the particle
        else
        {
            // we get the mesh from the base (quad mesh copy)
            Mesh mesh = particle.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().mesh;
            // and we asign it as mesh of the particle systems
            particle.transform.GetChild(1).GetComponent<ParticleSystemRenderer>().mesh = mesh;
            particle.transform.GetChild(2).GetComponent<ParticleSystemRenderer>().mesh = mesh;
        }
        // Lasty we rotate particles as they don't rotate on theit basis axis (forward)
        particle.transform.GetChild(1).rotation = rotation;
        particle.transform.GetChild(2).rotation = rotation;
    }

    // FUNCTIONS RELATED WITH MEAN MATH

    /// <summary>
    /// Calculates cubic coeffs of a (bidimensional) point of a bezier curve
    /// </summary>
    public static Vector2[] BidimensionalCubicCoeffs(Vector2 point0, Vector2 point1, Vector2 point2, Vector2 point3)
    {
        Vector2[] coeffs = new Vector2[4];
        // Power form of the cubic Bezier: coeffs[0]..[3] multiply t^3, t^2, t and 1.
        coeffs[0] = -point0 + 3f * point1 - 3f * point2 + point3;
        coeffs[1] = 3f * point0 - 6f * point1 + 3f * point2;
        coeffs[2] = -3f * point0 + 3f * point1;
        coeffs[3] = point0;
        return coeffs;
    }

    /// <summary>
    /// Calculated roots of a cubic function
    /// </summary>
    /// <param name="cubicCoeffs">Array of coefficients [Math.pow(3)*a, Math.pow(2)*b, c, d]</param>
    /// <returns>Returns 3 roots</returns>
    public static float[] CubicRoots(float[] cubicCoeffs)
    {
        // we get the coeficients
        double a = cubicCoeffs[0];
        double b = cubicCoeffs[1];
        double c = cubicCoeffs[2];
        double d = cubicCoeffs[3];
        // where we'll save results
        float[] responses = new float[3];

        // if it's not an inverse cubic root we can reverse it as:
        // ax3+bx2+cx+d=0 --> t3+pt+q=0 (just divide by a: x=t-b/3a)
        double p = (3 * c / a - b * b / (a * a)) / 3;
        double q = (2 * Math.Pow(b, 3) / Math.Pow(a, 3) - 9 * b * c / Math.Pow(a, 2) + 27 * d / (a)) / 27;

        // Discriminant: at or below zero gives three real roots, above zero gives one.
        double delta = Math.Pow(q, 2) / 4 + Math.Pow(p, 3) / 27;
        if (delta <= 0)
        {
            // reduced quadratic
            double det = Math.Pow(q, 2) / 4 - delta;
            double res1 = Math.Pow(det, 0.5);
            double res2 = Math.Pow(res1, 1d / 3d);
            double res3 = Math.Acos(-q / (2 * res1));
            // 3 solutions with p<0; 3 possible combinations of +i with Math.pow(3,.5)
            double res_1 = res2 * -1;
            double res_2 = Math.Cos(res3 / 3);
            double res_3 = Math.Pow(3, 0.5) * Math.Sin(res3 / 3);
            double res_4 = b / (3 * a) * -1;
            // Trigonometric form: the three roots are 2 r cos((phi + 2k pi)/3) - b/(3a); the other
            // two are written as -r (cos ± sqrt3 sin).
            double realPart = 2 * res2 * Math.Cos(res3 / 3) - b / (3 * a);
            // save it in the array
            responses[0] = (float)realPart;
            double ans = res_1 * (res_2 + res_3) + res_4;
            // save it in the array
            responses[1] = (float)ans;
            double ans2 = res_1 * (res_2 - res_3) + res_4;
            // save it in the arra
            responses[2] = (float)ans2;
        }
        // there are 2 complex solutions, c+di and 1 real solution
        else if (delta > 0)
        {
            // we calc reduced quadratic
            double resqr = -q;
            // Cardano's terms u = -q/2 + sqrt(delta) and v = -q/2 - sqrt(delta); Math.Pow returns
            // NaN for negative bases, so each sign is taken out before the cube root.
            double ups_1 = resqr / 2 + Math.Pow(delta, .5);
            // if the part under root is positive solution is easier
            if (ups_1 >= 0)
            {
                // easier with positive values
                double ups = Math.Pow(ups_1, 1d / 3d);
                double res = ups;
                double ups_2 = resqr / 2 - Math.Pow(delta, 0.5);
                // just to asign correctly (complex +i)
                if (ups_2 < 0)
                {
                    double ups2 = Math.Pow((0 - ups_2), (1d / 3d));
                    double res1_gen = res - ups2 - b / (3 * a);
                    responses[0] = (float)res1_gen;
                    // -1 marks missing roots; callers treat negative parameters as outside the
                    // curve.
                    responses[1] = -1;
                    responses[2] = -1;
                }
                // if it's not lower than 0 it's easy
                else if (ups_2 >= 0)
                {
                    double ups2 = Math.Pow(0f - (0f - ups_2), 1d / 3d);
                    double res1_gen = res + ups2 - b / (3 * a);
                    responses[0] = (float)res1_gen;
                    responses[1] = -1;
                    responses[2] = -1;
                }
            }
            // if the part under root is negative solution is more complicated
            else if (ups_1 < 0)
            {
                double ups_1_2 = Math.Pow(0.0d - ups_1, 1d / 3d);
                double ups_2 = 0f - ups_1_2;
                double ups_3 = resqr / 2 - Math.Pow(delta, 0.5);
                if (ups_3 < 0)
                {
                    double ups = Math.Pow(0f - ups_3, 1d / 3d);
                    double res = ups;
                    double res1_gen = ups_2 - res - b / (3 * a);
                    responses[0] = (float)res1_gen;
                    responses[1] = -1;
                    responses[2] = -1;
                }
                else if (ups_3 >= 0)
                {
                    double ups = Math.Pow(0f - (0f - ups_3), 1d / 3d);
                    double res = ups;
                    double res1_gen = ups_2 + res - b / (3 * a);
                    responses[0] = (float)res1_gen;
                    responses[1] = -1;
                    responses[2] = -1;
                }
            }
        }
        // Triple root case; it runs after the earlier branches and overwrites their results.
        if (delta == 0 && p == 0 && q == 0)
        {
            double res = (Math.Pow((d / a), 1d / 3d)) * -1;
            responses[0] = (float)res;
            responses[1] = (float)res;
            responses[2] = (float)(res);
        }
        return responses;
    }

    /// <summary>
    /// Calculates the (bidimensional) point of a bezier curve given cubic coeffs and a param
    /// </summary>
    /// <param name="cubicCoeffs">cubic coeffs (gets get by funct "BidimensionalCubicCoeffs")</param>
    /// <param name="t">Param of the point</param>
    /// <returns>Vector 2 with desired point</returns>
    public static Vector2 ParamToCartesian(Vector2[] cubicCoeffs, float t)
    {
        return cubicCoeffs[0] * t * t * t + cubicCoeffs[1] * t * t + cubicCoeffs[2] * t + cubicCoeffs[3];
    }

    /// <summary>
    /// Simply converts a 3D point (eg. mouse position) to 2 axis taking into the account the plane
    /// where 2d objects like sprites are placed, to generalise functions (one point vs another_if
    /// eg. ).
    /// </summary>
    public static Vector3 ToPlane(this Vector3 vector, SplineBase.Plane plane, bool inverse = false)
    {
        Vector3 result = vector;

        switch (plane)
        {
            case SplineBase.Plane.XZ:
                // XZ and YZ splines are rotated into the XY plane, and inverse rotates back the
                // other way; other planes pass through unchanged.
                result = inverse ? Quaternion.AngleAxis(-90f, Vector3.right) * result : Quaternion.AngleAxis(90f, Vector3.right) * result;
                break;
            case SplineBase.Plane.YZ:
                result = inverse ? Quaternion.AngleAxis(90f, Vector3.up) * result : Quaternion.AngleAxis(-90f, Vector3.up) * result;
                break;
        }
        return result;
    }
}
