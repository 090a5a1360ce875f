/*
 * When a level loads, replaces a weighted random subset of GoalCandidate placeholders with real
 * goal objects. Start subscribes to "LevelLoaded" only when enabled. The handler unsubscribes
 * itself, so it runs once, and it reads the number of goals from the selected level.
 * ReplaceCandidatesByGoals draws candidates by weight without repeats. Replace hides each chosen
 * placeholder and spawns the circle or square prefab in its place. It then copies over the spline
 * slot, joint, rigidbody settings, cover and movement components.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomGoals : MonoBehaviour
{
    public bool enableRandomGoals = true;
    public LogsLevel logs = LogsLevel.essential;
    public GameObject circleGoal;
    public GameObject squareGoal;

    /// <summary>
    /// Read from the selected level's randomGoals on each load.
    /// </summary>
    private int maxRamdonGoals;

	// Use this for initialization
	void Start ()
    {
        if (enableRandomGoals)
        {
            // Levels are compared for equality, so this log appears only at all, and the warning
            // below only at essential.
            if (logs == LogsLevel.all)
            {
                Debug.Log(this.name + ": OnLevelLoaded Messenger Subscription");
            }
            Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
        }
        else
        {
            if (logs == LogsLevel.essential)
            {
                Debug.LogWarning(this.name + ": Random goals are disabled.");
            }
        }
    }

    void OnLevelLoaded(Camera newCamera)
    {
        // Unsubscribing first makes the replacement run once for this component's lifetime.
        Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);

        // Get all the GoalCandidate objects in the level
        Object[] allGoalCandidateObjects = FindObjectsOfType(typeof(GoalCandidate));

        if (allGoalCandidateObjects.Length > 0)
        {
            if (logs == LogsLevel.all)
            {
                Debug.Log(this.name + ": Número de candidatos a objetivos: " + allGoalCandidateObjects.Length.ToString());
            }

            // Get the max number of random goals to show
            maxRamdonGoals = Level.Instance.SelectedLevel.randomGoals;

            // Zero or a negative count leaves all placeholders untouched.
            if (maxRamdonGoals > 0)
            {
                ReplaceCandidatesByGoals(allGoalCandidateObjects);
            }
        }
        else
        {
            if (logs == LogsLevel.all)
            {
                Debug.Log(this.name + ": No se han definido candidatos a objetivos en el nivel.");
            }
        }
    }

    void ReplaceCandidatesByGoals(Object[] goalCandidateObjects)
    {
        List<GoalCandidate> goalCandidateList = new List<GoalCandidate>();

        int weightSum = 0;

        // Fill the goalCandidateList and add all the weights
        foreach (GoalCandidate gc in goalCandidateObjects)
        {
            goalCandidateList.Add(gc);
            weightSum += gc.weight;
        }

        // Take the appropriate number of candidates randomly, applying the corresponding weights
        for (int j = 0; j < maxRamdonGoals; j++)
        {
            // The integer Random.Range excludes its maximum, so rand lies in 1..weightSum.
            int rand = UnityEngine.Random.Range(1, weightSum + 1);

            int index = -1;
            int accum = 0;
            GoalCandidate gc = null;

            // Determine the candidate it belongs
            for (int i = 0; i < goalCandidateList.Count; i++)
            {
                gc = goalCandidateList[i];
                accum += gc.weight;

                // Cumulative weights split 1..weightSum into one band per candidate. Example:
                // weights 3, 1, 2 give bands 1–3, 4, 5–6, so rand 4 picks index 1.
                if (rand <= accum)
                {
                    index = i;
                    break;
                }
            }

            // Replace the selected candidate by a goal
            if (index != -1)
            {
                Replace(goalCandidateList[index]);
            }
            else
            {
                // This method sometimes fails
                // Probably because we take the last candidate of the list but the condition rand <= accum fails.
                break;
            }

            // Do not allow this goal to enter again 
            if (goalCandidateList.Count > 1)
            {
                // Dropping the chosen candidate and its weight keeps rand inside the remaining
                // bands and stops a placeholder from being picked twice.
                weightSum -= goalCandidateList[index].weight;
                goalCandidateList.RemoveAt(index);
            }
            else
            {
                // Reached after picking from a single remaining candidate, so at most as many
                // goals as candidates are created.
                Debug.LogWarning(this.name + ": there are less random goals candidates that the requested number.");
                break;
            }
        }
    }

    void Replace(GoalCandidate goalCandidate)
    {
        // The placeholder is deactivated rather than destroyed, because its transform and
        // components are still read below.
        goalCandidate.gameObject.SetActive(false);

        Transform goalCandidateTr = goalCandidate.transform;

        Transform goalTr = null;
        // Instantiate the new Goal object
        if (goalCandidate.tileForm == TileForm.circle)
        {
            goalTr = (Instantiate<GameObject>(circleGoal)).transform;
        }
        else if (goalCandidate.tileForm == TileForm.square)
        {
            goalTr = (Instantiate<GameObject>(squareGoal)).transform;
        }

        // Add it to the candidate parent and give it its position and rotation
        goalTr.parent = goalCandidateTr.parent;
        goalTr.localPosition = goalCandidateTr.localPosition;
        goalTr.localRotation = goalCandidateTr.localRotation;
        goalTr.localScale = goalCandidateTr.localScale;

        // IMPORTANT: This must be done before handling spline and joints
        goalCandidate.instantiatedCandidate = goalTr.GetComponent<MortalObject>();

        CollisionableObject collisionableObject = goalCandidateTr.GetComponent<CollisionableObject>();
        
        if (collisionableObject != null)
        {
            goalCandidate.instantiatedCandidate.Curve = collisionableObject.Curve;
            goalCandidate.instantiatedCandidate.Index = collisionableObject.Index;

            // Move auto updates the candidate position according to index and spline
            if (collisionableObject.Curve != null)
            {
                // The spline slot now refers to the goal, and Bend places the goal on that slot's
                // point.
                collisionableObject.Curve.piecePoints[collisionableObject.Index.Value].piece = goalCandidate.instantiatedCandidate;
                SplineUtils.Bend(goalCandidate.instantiatedCandidate.gameObject, collisionableObject.Curve.piecePoints[goalCandidate.instantiatedCandidate.Index.Value]);                
            }

            if(collisionableObject.joint != null && collisionableObject.joint is FixedJoint2D)
            {
                // For a fixed-joint placeholder, the goal moves under the parent of the
                // placeholder's renderer transform and that renderer is hidden.
                goalTr.parent = collisionableObject.renderer.transform.parent;
                collisionableObject.renderer.gameObject.SetActive(false);

                FixedJoint2D fixedJoint = goalCandidate.instantiatedCandidate.gameObject.AddComponent<FixedJoint2D>();

                // The new FixedJoint2D copies the placeholder joint's anchor mode, spring settings
                // and connected body.
                fixedJoint.autoConfigureConnectedAnchor = (collisionableObject.joint as FixedJoint2D).autoConfigureConnectedAnchor;
                fixedJoint.frequency = (collisionableObject.joint as FixedJoint2D).frequency;
                fixedJoint.dampingRatio = (collisionableObject.joint as FixedJoint2D).dampingRatio;
                fixedJoint.connectedBody = (collisionableObject.joint as FixedJoint2D).connectedBody;

                goalCandidate.instantiatedCandidate.joint = fixedJoint;

                // Rigidbody params
                var rbCandidate = collisionableObject.GetComponent<Rigidbody2D>();

                foreach (var rbInstantiated in goalCandidate.instantiatedCandidate.GetComponentsInChildren<Rigidbody2D>())
                {
                    // Every Rigidbody2D in the goal's hierarchy gets the placeholder body's
                    // kinematic, gravity and drag settings.
                    rbInstantiated.isKinematic = rbCandidate.isKinematic;
                    rbInstantiated.gravityScale = rbCandidate.gravityScale;
                    rbInstantiated.drag = rbCandidate.drag;
                    rbInstantiated.angularDrag = rbCandidate.angularDrag;
                }

                goalCandidate.instantiatedCandidate.SetRenderers();
            }
            
            goalCandidate.instantiatedCandidate.InitializeRenderers();

            goalCandidate.instantiatedCandidate.coverGravity = collisionableObject.coverGravity;

            // A snow cover on the placeholder is recreated on the goal as CoverType.SNOW.
            if(collisionableObject.cover != null && collisionableObject.cover is SnowCover)
            {
                goalCandidate.instantiatedCandidate.Cover(CoverType.SNOW, false, true);
            }
        }

        var movements = goalCandidate.GetComponents<Movement>();
        foreach (var movement in movements)
        {
            // Each Movement is copied by its concrete type, with the placeholder's component
            // passed as the source. Other Movement subtypes are not carried over.
            if(movement is LinearMovement)
            {
                LinearMovement tempMovement = movement as LinearMovement;

                goalTr.gameObject.AddComponent<LinearMovement>(tempMovement);
            }
            else if(movement is RotationMovement)
            {
                RotationMovement tempMovement = movement as RotationMovement;

                goalTr.gameObject.AddComponent<RotationMovement>(tempMovement);
            }
            else if(movement is SwingMovement)
            {
                SwingMovement tempMovement = movement as SwingMovement;

                goalTr.gameObject.AddComponent<SwingMovement>(tempMovement);
            }
            else if(movement is SplineMovement)
            {
                SplineMovement tempMovement = movement as SplineMovement;

                goalTr.gameObject.AddComponent<SplineMovement>(tempMovement);
            }
        }
    }

    public enum LogsLevel
    {
        none,
        essential,
        all
    }
}
