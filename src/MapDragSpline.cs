/*
 * Adds a spline path to the linear map drag and, at start, samples the path distance at which each
 * step of z depth is reached, storing the samples in zCurve.
 */
using UnityEngine;

public class MapDragSpline : MapDragLinear
{
    public SplineBase path;
    public float bufferDistance;
	[HideInInspector]
	public float normalizedPositionInPath;
    public bool followProgress;

    [SerializeField]
    [HideInInspector]
    private AnimationCurve zCurve; // Guarda el valor de la posición en la ruta en función de la distancia del terreno recorrida
    private float pathStartPos;
    private float pathEndPos;
    private float pathLengthZ;
    public float zSampleFreq = 20f;

    protected override void Start()
    {
        base.Start();
        pathStartPos = path.PositionAtDistancePrecise(0f).z;
        pathEndPos = path.PositionAtDistancePrecise(path.Length).z;
        pathLengthZ = Mathf.Abs(pathEndPos - pathStartPos);
        PopulatePosArray();
    }

    /// <summary>
    /// Empty override, so the base mouse-wheel handling and z movement do not run for this
    /// component.
    /// </summary>
    protected override void Update()
    {
    }

    void PopulatePosArray()
    {
        // Example: a z span of 100 with zSampleFreq 20 gives 6 samples, at depth offsets 0, 20,
        // ..., 100.
        int iterations = Mathf.FloorToInt(pathLengthZ / zSampleFreq) + 1;
        int j = 0;
        for (int i = 0; i < iterations; i++)
        {
            while (Mathf.Abs(path.PositionAtDistance(j).z - pathStartPos) < zSampleFreq * i) j++;
            // The key time is the whole-number path distance j and the value is the sampled z; j
            // only grows, so each key continues from the previous one.
            zCurve.AddKey(j, pathStartPos + zSampleFreq * i);
        }
    }
}
