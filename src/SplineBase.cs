/*
 * Holds a chain of cubic Bezier curves in local coordinates and turns distance along them into
 * positions and curve parameters. RefreshSplineLength sums and caches each curve's length, and
 * RefreshPoints then samples the spline at equal distances into pointsArray. PositionAtDistance
 * and GetParamAtDistance interpolate in that table for quick lookups, while the Precise variants
 * walk the curves directly and need only the cached lengths. That is why RefreshPoints can build
 * the table from the precise lookup. After the control points change, both refreshes must run in
 * that order.
 */
using System.Collections.Generic;
using UnityEngine;

public class SplineBase : MonoBehaviour {
  public const int SPLINE_POINTS = 50;
  [HideInInspector] public Plane plane;
  [HideInInspector] public bool closed;
  /// <summary>
  /// Each entry holds local x, local y, the parameter within its own curve, and the cumulative
  /// world distance from the first sample.
  /// </summary>
  [HideInInspector] public Vector4[] pointsArray;
  [SerializeField] [HideInInspector] protected float length;
  [HideInInspector] public List<BezierCurve> bezierCurves = new List<BezierCurve>();

  public enum EndPoint {
    RED,
    GREEN
  }

  public enum Plane {
    XY,
    XZ,
    YZ
  }

  public float Length {
    get {
      return this.length;
    }
  }

  protected virtual void OnDrawGizmos() {
		foreach (BezierCurve curve in this.bezierCurves) {
      // The step shrinks with length down to a floor: Length 5 gives max(100, 200) * 0.0001 =
      // 0.02, while Length 20 or more gives 0.01.
      float step = BezierCurve.calculationStep * Mathf.Max(100, 1000/this.Length);
      SplineUtils.DrawBezierCurve(curve, step, this.plane);
    }
	}

	public virtual void Mirror(Vector3 mirrorScale) {
    // With z rotation 0, mirrorScale (-1,1,1) uses the identity rotation and simply negates x.
    // Mirroring (1,-1,1) rotates by -180 degrees, which also ends at (-x, y). Either way points
    // are reflected across the line through the transform's position.
    Quaternion angle = (mirrorScale.x == -1) ? Quaternion.AngleAxis(2 * base.transform.rotation.eulerAngles.z, Vector3.forward) : Quaternion.AngleAxis(-2 * (90 - base.transform.rotation.eulerAngles.z), Vector3.forward);
    foreach (BezierCurve curve in this.bezierCurves) {
      // Each control point goes to world space, is taken relative to the transform's position,
      // scaled, rotated and returned to local space.
      curve.p0 = base.transform.InverseTransformPoint(angle * Vector3.Scale(base.transform.TransformPoint(curve.p0) - base.transform.position, mirrorScale) + base.transform.position);
      curve.p1 = base.transform.InverseTransformPoint(angle * Vector3.Scale(base.transform.TransformPoint(curve.p1) - base.transform.position, mirrorScale) + base.transform.position);
      curve.p2 = base.transform.InverseTransformPoint(angle * Vector3.Scale(base.transform.TransformPoint(curve.p2) - base.transform.position, mirrorScale) + base.transform.position);
      curve.p3 = base.transform.InverseTransformPoint(angle * Vector3.Scale(base.transform.TransformPoint(curve.p3) - base.transform.position, mirrorScale) + base.transform.position);
    }

    // pointsArray is left untouched here, so callers still need RefreshPoints.
    this.RefreshSplineLength();
  }

  /// <summary>
  /// Refreshes the total spline length doing the summatory of each BezierCurve arc length.
  /// </summary>
  public virtual void RefreshSplineLength() {
    this.length = 0;
    foreach (BezierCurve bezier in this.bezierCurves) {
      // CalculateLength also stores the length on each curve, which the distance lookups below
      // read.
      this.length += (float) bezier.CalculateLength();
    }
  }

  /// <summary>
  /// Refreshes the spline points calculating array of 50 points distributed through the spline and various information
  /// about each of these points.
  /// </summary>
  public virtual void RefreshPoints() {
    // Uses the same layout and spacing as Spline.RefreshPoints but without the concave copy. No
    // curves give an empty table.
    var points = new Vector4[this.bezierCurves.Count * SPLINE_POINTS];
    Vector2 point;
    float distance = 0;
    float param = 0;
    for (int i = 0; i < points.Length; i++) {
      point = base.transform.InverseTransformPoint(SplineUtils.ToPlane(this.PositionAtDistancePrecise(this.Length / (points.Length - 1) * i, out param), this.plane, true));
      distance += i > 0 ? Vector2.Distance(base.transform.TransformPoint(point), base.transform.TransformPoint(points[i - 1])) : 0;
      points[i] = new Vector4(point.x, point.y, param, distance);
    }

    this.pointsArray = points;
  }

  /// <summary>
  /// Gets the position given the spline and the moved distance.
  /// </summary>
  /// <param name="distance">The moved distance.</param>
  public Vector3 PositionAtDistance(float distance) {
    // An empty or single-sample table cannot be interpolated.
    if (this.pointsArray.Length < 2) {
      return Vector3.zero;
    }

    if (distance <= 0) {
      return SplineUtils.ToPlane(base.transform.TransformPoint(this.pointsArray[0]), this.plane);
    }

    if (distance >= this.Length) {
      return SplineUtils.ToPlane(base.transform.TransformPoint(this.pointsArray[this.pointsArray.Length - 1]), this.plane);
    }

    // First guess at the sample just past distance. With Length 10, 50 samples and distance 5 it
    // gives floor(25) = 25.
    int posIndex = (int)Mathf.Floor(distance / this.Length * this.pointsArray.Length);

    // Moves one sample forward when the guess still lies before distance, so the pair (posIndex-1,
    // posIndex) brackets it.
    if (this.pointsArray[posIndex].w < distance){
      posIndex ++;
    }

    if (posIndex <= 0){
      return SplineUtils.ToPlane(base.transform.TransformPoint(this.pointsArray[0]), this.plane);
    }

    if (posIndex >= this.pointsArray.Length){
      return SplineUtils.ToPlane(base.transform.TransformPoint(this.pointsArray[this.pointsArray.Length - 1]), this.plane);
    }

    // The fraction comes from the stored w distances, and the world positions of the two samples
    // are blended by it.
    float distPoint = Mathf.InverseLerp(this.pointsArray[posIndex - 1].w, this.pointsArray[posIndex].w, distance);
    Vector3 p1 = (Vector2) this.pointsArray[posIndex - 1];
    Vector3 p2 = (Vector2) this.pointsArray[posIndex];
    return Vector3.Lerp(SplineUtils.ToPlane(base.transform.TransformPoint(p1), this.plane), SplineUtils.ToPlane(base.transform.TransformPoint(p2), this.plane), distPoint);
  }

  /// <summary>
  /// Gets the position given the spline and the moved distance with great precision.
  /// </summary>
  public Vector3 PositionAtDistancePrecise(float distance) {
    return this.PositionAtDistancePrecise(distance, out var parameter);
  }

  public Vector3 PositionAtDistancePrecise(float distance, out float parameter) {
    return this.PositionAtDistancePrecise(distance, out parameter, out var section);
  }

  /// <summary>
  /// Works from the curves and their cached lengths alone, never from pointsArray.
  /// </summary>
  public Vector3 PositionAtDistancePrecise(float distance, out float parameter, out BezierCurve section) {
    this.GetParamAtDistancePrecise(distance, out section, out parameter);
    
    return SplineUtils.ToPlane(section.GetPoint(parameter), this.plane);
  }

  public void GetParamAtDistance(float distance, out BezierCurve section, out float parameter) {
    section = this.bezierCurves[0];
    parameter = 0;
    
    // Out-of-range distances clamp to the start of the first curve or the end of the last one.
    if (distance <= 0) {
      section = this.bezierCurves[0];
      parameter = 0;
      return;
    }

    if (distance >= this.Length) {
      section = this.bezierCurves[this.bezierCurves.Count - 1];
      parameter = 1;
      return;
    }
    
    double totalDistance = 0;
    // Picks the first curve whose cumulative cached length reaches distance.
    foreach (BezierCurve bezier in this.bezierCurves) {
      if (totalDistance + bezier.length < distance) {
        totalDistance += bezier.length;
      } else {
        section = bezier;
        break;
      }
    }

    int posIndex = (int)Mathf.Floor(distance / this.Length * this.pointsArray.Length);

    // posIndex - 1 stays non-negative because w of the first sample is 0 and distance is positive
    // here.
    if (this.pointsArray[posIndex].w < distance){
      posIndex ++;
    }

    if (posIndex >= this.pointsArray.Length) {
      parameter = 1;
      return;
    }

    float distPoint = Mathf.InverseLerp(this.pointsArray[posIndex - 1].w, this.pointsArray[posIndex].w, distance);
    Vector4 paramP1 = this.pointsArray[posIndex - 1];
    Vector4 paramP2 = this.pointsArray[posIndex];
    // Parameters restart at each curve boundary. With 0.95 then 0.05, a fraction of 0.75 lerps to
    // 1.025 and wraps to 0.025, while 0.5 gives exactly 1.
    if (paramP1.z > paramP2.z) {
      parameter = Mathf.Lerp(paramP1.z, 1 + paramP2.z, distPoint);
      if (parameter > 1) {
        parameter = parameter - 1;
      }
    } else {
      parameter = Mathf.Lerp(paramP1.z, paramP2.z, distPoint);
    }
  }

  public void GetParamAtDistancePrecise(float distance, out BezierCurve section, out float parameter) {
    double calculated = 0;
    foreach (BezierCurve bezier in this.bezierCurves) {
      if (calculated + bezier.length < distance) {
        calculated += bezier.length;
      } else {
        section = bezier;
        Vector2 point = base.transform.TransformPoint(bezier.p0), next;
        // At unit scale (magnitude about 1.732) and Length 10, the step is 0.0001 * 1000/1.732/10,
        // about 0.0058.
        float step = BezierCurve.calculationStep * Mathf.Max(1, 1000 / base.transform.lossyScale.magnitude/this.Length);

        if (base.transform.lossyScale.magnitude > 10 || this.Length > 100) {
          // Large scales or splines longer than 100 use a step capped at 0.001.
          step = Mathf.Min(0.001f, base.transform.lossyScale.magnitude * this.Length);
        }

        // Marches the curve as a polyline in world space, adding segment lengths until the total
        // passes distance.
        for (float t = step; t < 1; t += step) {
          next = bezier.GetPoint(t);
          calculated += Vector2.Distance(point, next);
          point = next;
          if (calculated > distance) {
            // Backs up in steps a hundred times finer, removing segment lengths until the total is
            // no longer past distance; that t is the result.
            while (t >= 0) {
              next = bezier.GetPoint(t);
              calculated -= Vector2.Distance(point, next);
              point = next;
              if (calculated <= distance) {
                parameter = t;
                return;
              }

              t -= step / 100;
            }

            parameter = 0;
            return;
          }
        }
      }
    }

    // Reached when distance lies beyond the summed cached lengths.
    section = this.bezierCurves[this.bezierCurves.Count - 1];
    parameter = 1;
  }
}
