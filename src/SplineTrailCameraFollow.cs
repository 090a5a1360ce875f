/*
 * Sets a spline trail's fill from the main camera's depth, using a curve that maps depth along the
 * spline to distance along it. Initialize must run first: it caches the spline, the z at the start
 * and end distances and the camera's starting z, and builds the curve. After that, each CameraDrag
 * broadcast stores distanceInPath, which branch trails read, and moves the trail.
 */
using UnityEngine;

[RequireComponent(typeof(SplineTrail))]
public class SplineTrailCameraFollow : MonoBehaviour {

	public float startDistance;
	public float endDistance;
    public float offset;
	[HideInInspector]
	public float distanceInPath;
    [SerializeField][HideInInspector]
    private AnimationCurve zCurve; // Guarda el valor de la posición en la ruta en función de la profundidad en camara
	[SerializeField][HideInInspector]
	private float pathCameraStartZ;
	private float pathCameraEndZ;
	private float pathCameraLengthZ;
	[HideInInspector] [SerializeField] private float cameraStartZ; 
	[HideInInspector] [SerializeField] private SplineTrail splineTrail;
    [SerializeField][HideInInspector]
    private SplineBase path;
    public float zSampleFreq = 20f;

    public void Initialize()
    {
        splineTrail = GetComponent<SplineTrail>();
        path = splineTrail.Spline;
        pathCameraStartZ = path.PositionAtDistancePrecise(startDistance).z;
        pathCameraEndZ = path.PositionAtDistancePrecise(endDistance).z;
        pathCameraLengthZ = Mathf.Abs(pathCameraEndZ - pathCameraStartZ);
        PopulatePosCurve();
        cameraStartZ = Camera.main.transform.position.z;
    }

    void Start() {
        if (gameObject.activeInHierarchy)
        {
            Messenger.AddListener("CameraDrag", UpdateTrailPosition);
        }
	}

    void OnDestroy()
    {
        Messenger.RemoveListener("CameraDrag", UpdateTrailPosition);
    }

	public void UpdateTrailPosition()
	{
        if (zCurve != null && Camera.main != null)
        {
            // The camera's movement since Initialize is added to the path start depth: a start z
            // of 10, with the camera moved from -5 to 35, looks up depth 50.
            distanceInPath = zCurve.Evaluate(pathCameraStartZ + Camera.main.transform.position.z - cameraStartZ);
            if (splineTrail != null)
            {
                splineTrail.Position = offset + distanceInPath / path.Length;
            }
        }
	}

    void PopulatePosCurve()
    {
        zCurve = new AnimationCurve();
        int iterations = Mathf.FloorToInt(pathCameraLengthZ / zSampleFreq) + 1;
        // Direction of travel in z, so paths heading toward negative z are sampled downward: start
        // 0, end -60 and step 20 give keys at 0, -20, -40 and -60.
        float zDirection = Mathf.Sign(pathCameraEndZ - pathCameraStartZ);
        int j = (int)startDistance;
        for (int i = 0; i < iterations; i++)
        {
            while ((path.PositionAtDistancePrecise(j).z - pathCameraStartZ) * zDirection < zSampleFreq * i) j++;
            zCurve.AddKey(pathCameraStartZ + zDirection * zSampleFreq * i, j);
        }
    }
}
