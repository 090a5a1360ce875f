/*
 * Predicts a ball's flight step by step. PhysicsSimulation gives positions, and a circle cast
 * between each pair of positions finds contacts, which are turned into bounces. Along the way it
 * records every position, each live goal touched, objects from checkIfClose passing near the path,
 * and objects a paint colour would reach. On request it also builds one drawable line segment per
 * bounce. The loop ends when the bounce or point budget runs out, the ball drops to y 2.83 or
 * below, a stopping object or hole is met, or the ball keeps bouncing slowly. After a plain
 * bounce, CalculateFinalPositionRecursively finishes the rest of that step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class TrajectoryPredictor
{
    /// <summary>
    /// This function does the same of the next GetTrajectoryData function, with the distinction that this one is used only by ball to predict
    /// its trajectory, but avoid the use of line vectors, which are used exclusively by the DistanceCalculator. For that reason, this function avoid
    /// the use of this kind of vectors, which save CPU and memory hardware resources.
    /// </summary>
    public static TrajectoryData GetTrajectory(float gravityScale, Vector3 origin, Vector3 initialVelocity, int steps, float ballRadius,
        LayerMask layerMask, int maxPoints = -1, List<CollisionableObject> checkIfClose = null, PaintColor? paintedColor = null, float timeStep = -1)
    {
        List<CollisionableObject> checkClose = checkIfClose;
        // Passes lineInfo false and drawingSteps -1, so no TrajectoryLineData is built.
        return GetTrajectoryData(gravityScale, origin, initialVelocity, steps, ballRadius, layerMask, maxPoints, false, -1, checkClose, paintedColor, timeStep);
    }

    /// <summary>
    /// This function executes the physics simulations and prediction of the ball hit prediction.
    /// The input parameters are:
    /// 
    /// * gravityScale -- Recent gravity scale applied to the ball.
    /// * origin -- Ball origin position.
    /// * initialVelocity -- Velocity with which the ball has been launched.
    /// * steps -- Number of bounces to simulate. Zero or less means no limit.
    /// * ballRadius -- Physic collision calculation for the circular ball.
    /// * layerMask -- Layer mask which should be used to ignore physics collisions of certain layers.
    /// * maxPoints -- Maximum number of points to calculate, for predicting while the ball is flying.
    /// * lineInfo -- Indicate if it is necessary to used helper lineVector for the DistanceCalculator.
    /// * drawingSteps -- From 0 to that value, does the path will be displayed. From that number on, will not be displayed, but usefull for heat calculation.
    /// * checkIfClose -- If some CollisionableObject get close to the ball trajectory, it returns that collisionable.
    /// * paintedColor -- If there is any selected paint, calculate any painted object during the predictor.
    /// * timeStep -- If set, means that it has been calculated the ball final position in time function.
    /// </summary>
    public static TrajectoryData GetTrajectoryData(float gravityScale, Vector3 origin, Vector3 initialVelocity, int steps, 
        float ballRadius, LayerMask layerMask, int maxPoints = -1, bool lineInfo = false, int drawingSteps = -1, 
        List<CollisionableObject> checkIfClose = null, PaintColor? paintedColor = null, float timeStep = -1)
    {
        // Reused as the out target of every modifier and bounce call; after a bounce it becomes
        // the new launch velocity.
        Vector2 deflectVelocityResult = new Vector2();
        var positionsArray = new List<Vector3>();
        var goalsList = new List<CollisionableObject>();
        var bouncesList = new List<CollisionableObject>();
        CollisionableObject lastGoal = null;
        var goalMarkerFound = -1;
        
        int bounceCount = 0; /** Number of bounces executed, compared against steps. */
        int steps_temp = 0; /** Steps number temporal variable, counted from the last bounce. */
        int i = 0; /** Number of total iterations of predictive steps */
        Vector2 lastPosition = origin, currentPosition;
        Vector2 startPosition = origin; /** Position from which the current flight segment is calculated. */
        // Holds the position one step ahead of currentPosition. The next iteration reuses it as
        // its current position, so each step is computed only once.
        Vector2 posResult = new Vector2();

        // Predictive calculation of trajectory during a curve
        CollisionableObject previousCurvedObject = null;
        // Iteration i of the latest curve hit. A curve hit within 5 iterations of it can count as
        // the same slide.
        int lastCurveIteration = 0;
        // -1 means the ball is not sliding along a spline; any value of 0 or more is the distance
        // travelled along it.
        float distanceInSpline = -1;
        // Direction of the spline slide: true adds each step's length to distanceInSpline, false
        // subtracts it.
        bool incrementalSlide = true;
        int indexInSpline = -1;
        bool recursion = false;

        CollisionableObject previousTriggerObject = null;

        // Counts consecutive bounces that leave the ball slower than 0.15.
        int constantMovementExecuted = 0;

        #region Violate turn's rules - checking what is going to be covered

        // Variables for violate turn's rules
        bool motionLess = false;

        #region Painted objects covered

        // One map per colour, from object to the iteration i at which it is painted. All four
        // colours are filled up front so lookups by paintedColor find a map.
        Dictionary<PaintColor, Dictionary<CollisionableObject, int>> paintedObjects = new Dictionary<PaintColor, Dictionary<CollisionableObject, int>>();
        paintedObjects[PaintColor.GREEN] = new Dictionary<CollisionableObject, int>();
        paintedObjects[PaintColor.RED] = new Dictionary<CollisionableObject, int>();
        paintedObjects[PaintColor.PURPLE] = new Dictionary<CollisionableObject, int>();
        paintedObjects[PaintColor.YELLOW] = new Dictionary<CollisionableObject, int>();

        #endregion        

        #endregion

        #region Creation of line vectors necessary for DistanceCalculator algorithm
        // These stay null unless lineInfo is set; every use below is guarded by lineInfo.
        List<List<Vector3>> linePoints = null;
        List<float> lineLength = null;
        List<int> lineStepChange = null;
        Vector2 lineLastPoint = origin;
        Vector2 lineLastStepCentroid = new Vector2();
        int lineIndex = 0;

        // If there is necessary a line info
        if (drawingSteps <= 0)
            drawingSteps = steps;
        // When drawingSteps is 0 or less it has just been set to steps. linePoints starts with one
        // segment holding the origin. lineLength and lineStepChange grow alongside it so the same
        // lineIndex addresses all three.
        if (lineInfo)
        {
            linePoints = new List<List<Vector3>>();
            lineLength = new List<float>();
            lineStepChange = new List<int>();

            lineIndex = 0;
            linePoints.Add(new List<Vector3>());
            linePoints[0].Add(lineLastPoint);
            lineLength.Add(0);
            lineStepChange.Add(0);
        }
        #endregion

        // Planning first raycast of distance to predict ball bounce against all level objects
        for (int j = 1; (steps <= 0 || bounceCount < steps) && (maxPoints <= 0 || positionsArray.Count < maxPoints) && lastPosition.y > 2.83f; lastPosition = currentPosition, j++)
        {
            // steps_temp is 0 at the start of a segment (the beginning or right after a bounce),
            // so the position is computed from startPosition; otherwise the previous iteration's
            // posResult is reused.
            if (steps_temp == 0)
                // cache position with 0 steps
                posResult = PhysicsSimulation.CalculatePosition(startPosition, (Vector2)initialVelocity, steps_temp, timeStep, gravityScale);
            
            currentPosition = posResult;

            // Calculate position with 1 more step, necessary for do the cast
            posResult = PhysicsSimulation.CalculatePosition(startPosition, (Vector2)initialVelocity, 
                steps_temp + 1, timeStep, gravityScale);

            // Every iteration records its position, including iterations that end in a contact.
            positionsArray.Add(currentPosition);

            // The cast is executed through a vector (velocity), not only by a directed ray
            Vector2 castDirection = new Vector2(posResult.x - currentPosition.x, posResult.y - currentPosition.y);
            // The cast sweeps the ball's radius from the current to the next position, so a hit
            // means contact within this step.
            RaycastHit2D castHit = Physics2D.CircleCast(currentPosition, ballRadius, castDirection, Vector2.Distance(currentPosition, posResult), (int)layerMask);

            // Triggers are ignored unless tagged Hole or CollisionableObject. A hit on the Ball
            // layer falls through to the plain-step code below.
            if (castHit.collider != null && (!castHit.collider.isTrigger ||
                castHit.collider.CompareTag("Hole") || castHit.collider.CompareTag("CollisionableObject")))
            {
                if (castHit.collider.gameObject.layer != LayerMask.NameToLayer("Ball"))
                {                    
                    var colObj = castHit.collider.gameObject.GetComponent<CollisionableObject>();

                    if (colObj != null)
                    {
                        #region Goals
                        // If this is a goal, mark it
                        if (!goalsList.Contains(colObj) && colObj.isGoal && colObj.IsAlive && (!(colObj is MortalObject) || !(colObj as MortalObject).IsDying))
                        {                            
                            goalsList.Add(colObj);
                            lastGoal = colObj;
                            goalMarkerFound = i;
                        }
                        #endregion

                        #region Bounces from objects
                        // If this object already is a bounce of any object, remove it
                        if (bouncesList.Contains(colObj))
                            bouncesList.Remove(colObj);
                        #endregion

                        #region Painted detection
                        // An unpainted object gets its iteration rewritten on every hit. An object
                        // painted another colour keeps its first recorded iteration.
                        if (paintedColor != null)
                            if (colObj is CanvasObject) // If it is an object that can be painted
                            {
                                var canvasObject = colObj as CanvasObject;                            

                                // but it is not painted yet, then add it to the current painted colour list
                                if (!canvasObject.IsPainted || (canvasObject.PaintedColor != paintedColor && !paintedObjects[(PaintColor)paintedColor].ContainsKey(colObj)))
                                    paintedObjects[(PaintColor)paintedColor][colObj] = i;
                            }
                        #endregion
                    }

                    // A bucket switches the colour for later hits in this same prediction. The
                    // bucket itself was checked with the old colour above.
                    if (colObj != null && colObj is PaintBucket)
                        paintedColor = (colObj as PaintBucket).paintColor;

                    #region Checks for violate rules - objects which will lead to predictor stop
                    // Torch, HoleCover and PortalObject end the prediction. With a positive steps,
                    // the iteration then skips the bounce and goes to the final-point block.
                    if (colObj != null)
                        if ((colObj is Torch ||
                            colObj is HoleCover || colObj is PortalObject))
                        {
                            bounceCount = steps;
                            maxPoints = positionsArray.Count;
                        }
                    #endregion

                    #region Checks if for predictor it is necessary it is a violate obj
                    // Rule - spikes ends predictor
                    if (castHit.collider.CompareTag("Spike"))
                    {
                        bounceCount = steps;
                        maxPoints = positionsArray.Count; 
                    }
                    #endregion

                    #region Checks if the object increments step counting
                    // The condition reads (not previous, not a neighbour and not this object) OR
                    // more than 5 iterations since the last curve hit. For example, a last hit at
                    // i=10 and now i=16 gives 15 < 16, so it counts as a new bounce even on the
                    // same curve.
                    bool isGoingThroughSameCurve = false;
                    if (colObj != null && colObj.Curve != null)
                    {
                        if (previousCurvedObject == null || (previousCurvedObject != colObj.Previous &&
                            previousCurvedObject != colObj.Next && 
                            previousCurvedObject != colObj || lastCurveIteration + 5 < i))
                        {                                
                            ++bounceCount;
                            distanceInSpline = -1;
                            indexInSpline = -1;
                        }
                        else
                        {
                            isGoingThroughSameCurve = true;
                        }
                        
                    } else if (!(colObj is TriggerUnbreakableObject))
                    {
                        ++bounceCount;
                        distanceInSpline = -1;
                        indexInSpline = -1;
                    }

                    // Non-curve hits reset this to 0, so the next curve hit after iteration 5
                    // always counts as new.
                    lastCurveIteration = 
                        colObj != null && colObj.Curve != null ? i : 0;
                    #endregion

                    // A bounce is simulated only while budget remains. Otherwise, and for holes,
                    // control reaches the ending block below.
                    if (bounceCount < steps || steps <= 0)
                    {
                        if (maxPoints < 0 || (maxPoints > 0 && positionsArray.Count <= maxPoints))
                        {
                            if (!castHit.collider.CompareTag("Hole"))
                            {
                                #region Deflection on collision
                                // Cast ray in each frame
                                if (bounceCount < drawingSteps)
                                {
                                    // If there is selected the use of lineVectors
                                    if (lineInfo)
                                    {
                                        // If the object isn't routed, then increment the size of linePoints
                                        if (!isGoingThroughSameCurve)
                                        {
                                            lineIndex++;
                                            lineLength.Add(0);
                                            lineStepChange.Add(0);
                                            linePoints.Add(new List<Vector3>());

                                            if (lineIndex < linePoints.Count)
                                            {
                                                linePoints[lineIndex - 1].Add((Vector3)currentPosition + j * Vector3.forward);
                                                linePoints[lineIndex].Add((Vector3)castHit.centroid + j * Vector3.forward);
                                            }
                                            else
                                                Debug.LogError("_lineIndex >= _linePoints.Count");
                                            if (lineIndex < lineLength.Count)
                                            {
                                                lineLength[lineIndex - 1] += Vector3.Distance(currentPosition, lineLastPoint); // Update distance from last point
                                                lineLength[lineIndex - 1] += Vector3.Distance(castHit.centroid, currentPosition);
                                            }
                                            else
                                                Debug.LogError("_lineIndex >= _lineLength.Count");
                                            lineLastPoint = castHit.centroid;
                                        }
                                        else
                                        {
                                            // Update distance
                                            if (lineIndex < linePoints.Count)
                                                linePoints[lineIndex].Add((Vector3)currentPosition + j * Vector3.forward);
                                            else
                                                Debug.LogError("_lineIndex >= _linePoints.Count");
                                            if (lineIndex < lineLength.Count)
                                                lineLength[lineIndex] += Vector3.Distance(currentPosition, lineLastPoint);
                                            else
                                                Debug.LogError("_lineIndex >= _lineLength.Count");
                                            lineLastPoint = currentPosition;
                                        }
                                    }
                                } else
                                // Last drawn step, close the current line
                                if (bounceCount == drawingSteps)
                                {
                                    if (lineInfo)
                                    {
                                        if (lineIndex < linePoints.Count)
                                            linePoints[lineIndex].Add((Vector3)currentPosition + j * Vector3.forward);
                                        else
                                            Debug.LogError("_lineIndex >= _linePoints.Count");
                                        if (lineIndex < lineLength.Count)
                                            lineLength[lineIndex] += Vector3.Distance(currentPosition, lineLastPoint);
                                        else
                                            Debug.LogError("_lineIndex >= _lineLength.Count");
                                    }

                                    if (lineLastStepCentroid == Vector2.zero)
                                        lineLastStepCentroid = castHit.centroid;
                                }

                                // Incoming velocity after steps_temp steps of this segment under
                                // gravity.
                                var accumulatedVelocity = PhysicsSimulation.AccummulatedVelocity((Vector2)initialVelocity, steps_temp, timeStep, gravityScale);

                                bool velocityModified = false;

                                if (colObj != null)
                                {
                                    bool sameCurveResult;
                                    // A cover's modifier takes precedence over the object's own. A
                                    // TriggerUnbreakableObject changes velocity only on the first
                                    // of consecutive hit iterations, because previousTriggerObject
                                    // is cleared only on plain steps.
                                    if (colObj.IsCovered && colObj.cover.BounceVelocityModifier(null, castHit.normal, accumulatedVelocity, castHit.point, out deflectVelocityResult))
                                    {
                                        velocityModified = !(colObj is TriggerUnbreakableObject) || previousTriggerObject != colObj;
                                    }
                                    else if (colObj.BounceVelocityModifier(null, castHit.normal, accumulatedVelocity, castHit.point, 
                                        previousCurvedObject, out deflectVelocityResult, out sameCurveResult))
                                    {                                           
                                        velocityModified = !(colObj is TriggerUnbreakableObject) || previousTriggerObject != colObj;
                                    }
                                }

                                #region Bounce predictions
                                // Updated only after the modifiers, which needed the previous
                                // curved object.
                                previousCurvedObject = colObj != null && colObj.Curve != null ? colObj : null;
                                previousTriggerObject = castHit.collider.isTrigger ? colObj : null;

                                // If it's a bounce for a curve object
                                if (isGoingThroughSameCurve && distanceInSpline >= 0)
                                {                                        
                                    recursion = PhysicsSimulation.SimulateCurvedBounce(gravityScale, 
                                        velocityModified ? deflectVelocityResult : accumulatedVelocity, currentPosition, 
                                        ballRadius, distanceInSpline, indexInSpline, incrementalSlide, 
                                        previousCurvedObject.Curve, out deflectVelocityResult, out posResult, 
                                        out distanceInSpline, out indexInSpline, out motionLess, -1);

                                    // Normalice the deflect velocity vector
                                    Vector2 dir = posResult - currentPosition;
                                    deflectVelocityResult = dir.normalized * deflectVelocityResult.magnitude;
                                }
                                // Launchers keep the modified velocity
                                else if (colObj is LauncherObject) {
                                    deflectVelocityResult = velocityModified ? deflectVelocityResult : accumulatedVelocity;
                                } else if (colObj is BellowWindObject)
                                {
                                    deflectVelocityResult = deflectVelocityResult;
                                }
                                else
                                {
                                    // The override velocity is passed only when a modifier changed
                                    // it. motionLess set to true asks for the rest of the step to
                                    // be recomputed below.
                                    recursion = PhysicsSimulation.SimulateBounce(gravityScale, castHit.normal, accumulatedVelocity,
                                    castHit.point, castHit.centroid, castHit.fraction, ballRadius, castHit.collider.sharedMaterial,
                                    colObj != null ? colObj.Curve : null, colObj != null && colObj.Index != null ? (int)colObj.Index : 0, 
                                    out deflectVelocityResult, out posResult, out distanceInSpline, out indexInSpline, out incrementalSlide,
                                    velocityModified ? (Vector2?)deflectVelocityResult : null, -1);

                                    motionLess = true;
                                }

                                // If there is a bounce, increment step count
                                if (recursion && distanceInSpline >= 0)
                                {
                                    ++bounceCount;
                                    distanceInSpline = -1;
                                    indexInSpline = -1;
                                }

                                #region Bounce Position - Bumpers and Bellow Wind updates
                                Vector2 bouncePosition;
                                // A position override replaces posResult and cancels the
                                // recomputation, since that would move the ball away from the
                                // forced spot.
                                if (colObj != null && colObj.BouncePositionModifier(null, castHit.normal, accumulatedVelocity, castHit.point, out bouncePosition))
                                {
                                    posResult = bouncePosition;

                                    // Must avoid any further calculation, since changes in position are not executed during
                                    // physics, in other cases it would need full recalculation
                                    motionLess = false;
                                }
                                #endregion

                                #region Restart step velocities and positions
                                // Redo the positions with the new velocity, after bouncing
                                if (motionLess)
                                {
                                    motionLess = false;

                                    // Calculate new position considering that already have consumed castHit.fraction
                                    if (CalculateFinalPositionRecursively(gravityScale /*This could be dangerous, since it would
                                            need to check any gravityScale changes in the game*/,
                                            castHit.point + (castHit.centroid - castHit.point).normalized * ballRadius, deflectVelocityResult,
                                            castHit.fraction, ballRadius, layerMask, previousCurvedObject, 
                                            distanceInSpline, indexInSpline, incrementalSlide, 0, out deflectVelocityResult, 
                                            out posResult, out distanceInSpline, out indexInSpline, out incrementalSlide, -1))
                                    {                                            
                                        bounceCount = steps;
                                        maxPoints = positionsArray.Count;
                                    }
                                }

                                // A new segment starts here: the next iteration computes from
                                // posResult with the new velocity at step 0.
                                steps_temp = 0;
                                initialVelocity = deflectVelocityResult;
                                startPosition = posResult;
                                ++i;
                                #endregion
                                #endregion                                    

                                #region Fixing predictor if ball stays in a loop without bouncing
                                // Six bounces in a row with speed below 0.15 push the counter past
                                // 5 and end the prediction.
                                if (((steps <= 0 || bounceCount < steps) && deflectVelocityResult.magnitude < 0.15f))
                                    constantMovementExecuted++;                                    
                                else
                                    constantMovementExecuted = 0;
                                
                                if (constantMovementExecuted > 5)
                                {
                                    bounceCount = steps;
                                    maxPoints = positionsArray.Count;
                                }
                                #endregion
                                #endregion
                                continue;
                            }
                        }
                    }
                    // Reached by holes, exhausted budgets and stopping objects with a positive
                    // steps; this ends the loop.
                    bounceCount = steps;
                    maxPoints = positionsArray.Count;

                    #region Create the final point in linePoints list
                    // The final segment is added only when the whole path is drawn, that is, when
                    // drawingSteps is at least steps.
                    if (lineInfo && drawingSteps >= steps)
                    {
                        // If there is necessary a line info
                        lineIndex++;
                        lineLength.Add(0);
                        lineStepChange.Add(0);
                        linePoints.Add(new List<Vector3>());
                        if (lineIndex < linePoints.Count)
                        {
                            linePoints[lineIndex - 1].Add((Vector3)currentPosition + j * Vector3.forward);
                            linePoints[lineIndex].Add((Vector3)castHit.centroid + j * Vector3.forward);
                        }
                        else
                            Debug.LogError("_lineIndex >= _linePoints.Count");
                        if (lineIndex < lineLength.Count)
                        {
                            lineLength[lineIndex - 1] += Vector3.Distance(currentPosition, lineLastPoint); // Update distance from last point
                            lineLength[lineIndex - 1] += Vector3.Distance(castHit.centroid, currentPosition);
                        }
                        else
                            Debug.LogError("_lineIndex >= _lineLength.Count");
                    }

                    if (lineLastStepCentroid == Vector2.zero)
                        lineLastStepCentroid = castHit.centroid;
                    #endregion

                    // Skips the proximity pass and the step advance, because the loop condition
                    // now fails.
                    continue;
                }
            }

            // Second pass, check for goal regions close to the computed ray
            if (checkIfClose != null)
                foreach (var go in checkIfClose)
                    if (!bouncesList.Contains(go) && !goalsList.Contains(go) &&
                        Vector2.Distance(currentPosition, (Vector2)go.transform.position + go.smallAreaOffset) <= go.smallAreaRadius
                        && go.IsAlive && (!(go is MortalObject) || !(go as MortalObject).IsDying))
                    {
                        bouncesList.Add(go);
                        lastGoal = go;
                        goalMarkerFound = i;
                    }

            steps_temp++;
            ++i;

            // Advance the distance travelled along the spline
            if (distanceInSpline >= 0)
            {
                if (incrementalSlide)
                    distanceInSpline += Vector2.Distance(currentPosition, posResult);
                else
                    distanceInSpline -= Vector2.Distance(currentPosition, posResult);
            }

            // Clearing after a plain step lets a trigger change velocity again on a later touch.
            previousTriggerObject = null;

            if (lineInfo && bounceCount < drawingSteps)
            {
                // Update distance from last point
                if (lineIndex < linePoints.Count)
                    linePoints[lineIndex].Add((Vector3)currentPosition + j * Vector3.forward);
                else
                    Debug.LogError("_lineIndex >= _linePoints.Count");
                if (lineIndex < lineLength.Count)
                    lineLength[lineIndex] += Vector2.Distance(currentPosition, lineLastPoint);
                else
                    Debug.LogError("_lineIndex >= _lineLength.Count");

                lineLastPoint = currentPosition;
            }            
        }

        // Final case, it is necessary to fill a final center
        if (lineLastStepCentroid == Vector2.zero && positionsArray.Count > 0)
            lineLastStepCentroid = positionsArray[positionsArray.Count - 1];

        if (lineInfo)
            return new TrajectoryData(positionsArray, goalsList, bouncesList, lastGoal, goalMarkerFound, paintedObjects,
                new TrajectoryLineData(linePoints, lineLength, lineStepChange, lineLastStepCentroid));
        else
            return new TrajectoryData(positionsArray, goalsList, bouncesList, lastGoal, goalMarkerFound, paintedObjects);        
    }

    
    /// <summary>
    /// Finishes a step after a contact. fractionConsumed is the share of the step already used, so
    /// the ball advances by 1 - fractionConsumed of a step. It returns true only when that
    /// remaining path hits a Torch, HoleCover, PortalObject or spike.
    /// </summary>
    public static bool CalculateFinalPositionRecursively(float gravityScale, Vector2 ballPosition, Vector2 velocity,
        float fractionConsumed, float ballRadius, LayerMask layerMask, CollisionableObject previousCurvedObject, 
        float distanceInSpline, int indexInSpline, bool incremental, int recursionLevel,
        out Vector2 velocityResult, out Vector2 positionResult, 
        out float lastDistanceInSpline, out int lastIndexInSpline, out bool incrementalSlide, float timeStep = -1)
    {
        ++recursionLevel;

        // All outputs are set before any early exit, so a return still hands back the unobstructed
        // remainder.
        positionResult = PhysicsSimulation.CalculatePosition(ballPosition, (Vector2)velocity,
            1 - fractionConsumed, timeStep, gravityScale);

        velocity = PhysicsSimulation.AccummulatedVelocity((Vector2)velocity, 1 - fractionConsumed, timeStep, gravityScale);
        velocityResult = velocity;

        lastDistanceInSpline = distanceInSpline;
        lastIndexInSpline = indexInSpline;
        incrementalSlide = incremental;

        // recursionLevel reaches 4 at the third nested call, which returns here, so at most three
        // levels cast.
        if (fractionConsumed >= 1 || recursionLevel > 3)
            return false;
        
        // The cast is executed through a vector (velocity)
        RaycastHit2D castHit = Physics2D.CircleCast(ballPosition, ballRadius, velocity, Vector2.Distance(ballPosition, positionResult), (int)layerMask);
        Vector2 deflectVelocityResult = new Vector2();

        if (castHit.collider != null && (!castHit.collider.isTrigger ||
                castHit.collider.CompareTag("Hole") || castHit.collider.CompareTag("CollisionableObject")))
        {
            if (castHit.collider.gameObject.layer != LayerMask.NameToLayer("Ball"))
            {
                var colObj = castHit.collider.gameObject.GetComponent<CollisionableObject>();

                #region Checks for violate rules - objects which will lead to predictor stop
                if (colObj != null)
                    if ((colObj is Torch ||
                        colObj is HoleCover || colObj is PortalObject))
                        return true;       
                #endregion

                #region Checks if for predictor it is necessary it is a violate obj
                // Rule - spikes ends predictor
                if (castHit.collider.CompareTag("Spike"))
                {
                    return true;
                }
                #endregion

                // Rescales the hit fraction to the whole step: 0.4 consumed and a hit at 0.5 of
                // the rest give 0.5 × 0.6 + 0.4 = 0.7.
                fractionConsumed = castHit.fraction * (1f - fractionConsumed) + fractionConsumed;

                if (fractionConsumed >= 1 || recursionLevel > 3)
                    return false;                    

                #region Deflection on collision
                bool velocityModified = false;

                if (colObj != null)
                {
                    bool isGoingThroughSameCurve;
                    if (colObj.IsCovered && colObj.cover.BounceVelocityModifier(null, castHit.normal, velocity, castHit.point, out deflectVelocityResult))
                    {
                        velocityModified = true;
                    }
                    else if (colObj.BounceVelocityModifier(null, castHit.normal, velocity, castHit.point, previousCurvedObject, out deflectVelocityResult, out isGoingThroughSameCurve))
                    {
                        velocityModified = true;
                    }
                }

                #region Bounce predictions
                // IF there are something that must bounce it, bounce it
                PhysicsSimulation.SimulateBounce(gravityScale, castHit.normal, velocity,
                    castHit.point, castHit.centroid, castHit.fraction, ballRadius, castHit.collider.sharedMaterial,
                    colObj != null ? colObj.Curve : null, colObj != null && colObj.Index != null ? (int)colObj.Index : 0, 
                    out velocityResult, out positionResult, 
                        out lastDistanceInSpline, out lastIndexInSpline, out incrementalSlide,
                    velocityModified ? (Vector2?) deflectVelocityResult : null, -1);

                previousCurvedObject = colObj != null && colObj.Curve != null ? colObj : null;

                Vector2 bouncePosition;
                if (colObj != null && colObj.BouncePositionModifier(null, castHit.normal, velocity, castHit.point, out bouncePosition))
                {
                    positionResult = bouncePosition;
                }

                // The nested call overwrites every output. It starts from the ball centre at this
                // contact with the bounced velocity and the updated consumed fraction.
                CalculateFinalPositionRecursively(gravityScale /*This could be complected, since it would
                                need to check any gravityScale changes in the game*/, 
                    castHit.point + (castHit.centroid - castHit.point).normalized * ballRadius, velocityResult, fractionConsumed, 
                    ballRadius, layerMask, previousCurvedObject, lastDistanceInSpline, lastIndexInSpline, incrementalSlide,
                    recursionLevel, out velocityResult, out positionResult, out lastDistanceInSpline, out lastIndexInSpline, 
                    out incrementalSlide);
                #endregion
                #endregion
            }
        }

        return false;
    }
}
