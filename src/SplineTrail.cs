/*
 * Builds a ribbon mesh along a spline and reveals it through vertex alpha. InitializeTrail walks
 * the spline, places more cross-sections where it bends, records each one's distance and passes
 * them to GenerateCurvedMesh. Setting Position recolours the vertices: the part behind the head is
 * opaque, fading to clear over fadeOut of the length. Start needs distances and colors already
 * filled.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(SplineBase))]
public class SplineTrail : MonoBehaviour
{
	[Range(0, 1)]
	float position;
	public float Position
	{
		get
		{
			return position;
		}

		set
		{
			position = value;
			// While inactive the value is only stored; Start later applies it through
			// UpdateMeshColors.
			if (gameObject.activeInHierarchy)
			{
				UpdateTrail();
			}
		}
	}

	public float width = 1.0f;

	[Range(0.01f, 1)]
	public float fadeOut;

	public float meshDensity = 1.5f;

	public float yOffset = 0.0f;

	public AnimationCurve yOffsetAtDistance;

	MeshFilter _meshFilter;

	SplineBase _spline;
	public SplineBase Spline
	{
		get
		{
			return _spline ?? GetComponent<SplineBase>();
		}
	}

	List<Vector3> centralPoints = new List<Vector3>();
	List<Vector3> centralPointsNormals = new List<Vector3>();

	[SerializeField, HideInInspector]
	float[] distances;
	[SerializeField, HideInInspector]
	Color[] colors;

	float from, to;

	void Start()
	{
		_spline = GetComponent<SplineBase>();
		_meshFilter = GetComponent<MeshFilter>();

		if (GetComponent<SplineTrailCameraFollow>())
		{
			GetComponent<SplineTrailCameraFollow>().UpdateTrailPosition();
		}
		else if (GetComponent<SplineTrailBranch>())
		{
			GetComponent<SplineTrailBranch>().UpdateTrailPosition();
		}
		UpdateMeshColors();
	}

	public void InitializeTrail()
	{
		List<float> distancesTemp = new List<float>();

		centralPoints.Clear();
		centralPointsNormals.Clear();

		_spline = GetComponent<SplineBase>();
		_meshFilter = GetComponent<MeshFilter>();

		// Starting at the threshold forces a section at distance zero; then each one-unit step
		// adds curvature, and a section is emitted whenever the sum reaches 1/meshDensity, so
		// straight stretches get few sections.
		float curveProgression = 1.0f / meshDensity;
		float d = 0;
		for (; d < _spline.Length; d++)
		{
			BezierCurve bezierCurve;
			float param;
			_spline.GetParamAtDistancePrecise(d, out bezierCurve, out param);

			curveProgression += bezierCurve.GetCurvatureAt(param);

			if (curveProgression >= (1.0f / meshDensity))
			{
				curveProgression = 0;

				distancesTemp.Add(d);

				centralPoints.Add(transform.InverseTransformPoint(((Vector3)bezierCurve.GetPoint(param)).ToPlane(_spline.plane) + ((yOffset + yOffsetAtDistance.Evaluate(d)) * Vector3.up)));
				centralPointsNormals.Add(transform.InverseTransformVector(((Vector3)(bezierCurve.GetNormalVectorAt(param) * width)).ToPlane(_spline.plane)));
			}
		}
		// The exact end is always appended so the ribbon reaches the spline's last point.
		distancesTemp.Add(_spline.Length);

		centralPoints.Add(transform.InverseTransformPoint(((Vector3)_spline.bezierCurves[_spline.bezierCurves.Count - 1].GetPoint(1)).ToPlane(_spline.plane) + ((yOffset + yOffsetAtDistance.Evaluate(d)) * Vector3.up)));
		centralPointsNormals.Add(transform.InverseTransformVector(((Vector3)(_spline.bezierCurves[_spline.bezierCurves.Count - 1].GetNormalVectorAt(1) * width)).ToPlane(_spline.plane)));

		distances = distancesTemp.ToArray();

		// Destroying the previous mesh, assets included, stops rebuilds from leaving orphan
		// meshes.
		if (_meshFilter.sharedMesh != null)
		{
			DestroyImmediate(_meshFilter.sharedMesh, true);
		}
		_meshFilter.sharedMesh = GenerateCurvedMesh(distancesTemp.ToArray(), centralPoints.ToArray(), centralPointsNormals.ToArray(), fadeOut);

		// Starts fully transparent; alpha is set later from Position.
		colors = new Color[_meshFilter.sharedMesh.vertexCount];
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = Color.clear;
		}
	}

	void UpdateTrail()
	{
		if (_spline == null) return;

		UpdateMeshColors();
	}

	void UpdateMeshColors()
	{
        // Example: Length 100, position 0.5 and fadeOut 0.2 give from 50 and to 30; a section at
        // 40 gets alpha 0.5, anything past 50 gets 0 and anything before 30 gets 1.
        from = position * _spline.Length;
		to = position * _spline.Length - _spline.Length * fadeOut;

		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = new Color(1, 1, 1,
						Mathf.InverseLerp(from, to, distances[i / 2]));
		}

        // Reading mesh gives this renderer its own instance; on a count mismatch a longer colors
        // array is truncated, and a shorter one is not applied.
        if (_meshFilter.mesh.vertexCount == colors.Length)
        {
            _meshFilter.mesh.colors = colors;
        }
        else if (_meshFilter.mesh.vertexCount > 0)
        {
            Color[] temp = new Color[_meshFilter.mesh.vertexCount];

            if (colors.Length >= temp.Length) System.Array.Copy(colors, temp, temp.Length); else return;
			
            _meshFilter.mesh.colors = temp;
        }
	}

	static Mesh GenerateCurvedMesh(float[] distances, Vector3[] centralPoints, Vector3[] centralPointsNormals, float fadeOut)
	{
		if (distances.Length < 1) return null;

		Mesh mesh = new Mesh();

		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> triangles = new List<int>();

		// Each section adds a left and a right vertex at the normal offset, with u the distance
		// and v 0 or 1 across the width.
		vertices.AddRange(new Vector3[] { centralPoints[0] - centralPointsNormals[0], centralPoints[0] + centralPointsNormals[0] });
		uvs.AddRange(new Vector2[] { new Vector2(distances[0], 0), new Vector2(distances[0], 1) });
		for (int i = 1; i < distances.Length; i++)
		{
			vertices.AddRange(new Vector3[] { centralPoints[i] - centralPointsNormals[i], centralPoints[i] + centralPointsNormals[i] });
			uvs.AddRange(new Vector2[] { new Vector2(distances[i], 0), new Vector2(distances[i], 1) });
			// Two triangles per quad between section i-1 (vertices 2i-2, 2i-1) and section i (2i,
			// 2i+1).
			triangles.AddRange(
				new int[] {
					(i - 1) * 2,
					(i - 1) * 2 + 1,
					(i - 1) * 2 + 2,
					(i) * 2 - 1,
					(i) * 2 + 1,
					(i) * 2
				}
				);
		}

		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = triangles.ToArray();

		return mesh;
	}
}
