using System;
using UnityEngine;

[System.Serializable]
public class BezierCurve {
  /// <summary>
  /// Step in curve parameter used when summing chord lengths; 0.0001 means about 10000 chords per
  /// curve in CalculateLength.
  /// </summary>
  public const float calculationStep = 0.0001f;
  public SplineBase spline;
  public Vector2 p0, p1, p2, p3;
  /// <summary>
  /// Cached arc length; it stays 0 until CalculateLength runs, and Equals and GetHashCode both read
  /// it.
  /// </summary>
  public double length;

  public BezierCurve(SplineBase spline, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3) {
    this.spline = spline;
    this.p0 = p0;
    this.p1 = p1;
    this.p2 = p2;
    this.p3 = p3;
  }

  /// <summary>
  /// Returns point in Bezier curve given and its real world position for this spline transformations.
  /// </summary>
  /// <param name="t">Varies from 0 to 1. It's the parameter of a parametric curve.</param>
  public Vector2 GetPoint(float t) {
    Vector2 from, ctrl1, ctrl2, to;

    // A curve with no spline, such as one from GetParabola, is evaluated in its own coordinates;
    // otherwise control points are local to the spline transform.
    if (this.spline == null) {
      from = p0; ctrl1 = p1; ctrl2 = p2; to = p3;
    } else {
      from = this.spline.transform.TransformPoint(p0); ctrl1 = this.spline.transform.TransformPoint(p1);
      ctrl2 = this.spline.transform.TransformPoint(p2); to = this.spline.transform.TransformPoint(p3);
    }

    Vector2[] coefs = SplineUtils.BidimensionalCubicCoeffs(from, ctrl1, ctrl2, to);

    return SplineUtils.ParamToCartesian(coefs, t);
  }

  /// <summary>
  /// Calculates the tangent vector for this BezierCurve from a parameter between 0 and 1
  /// </summary>
  public Vector2 GetTangentVectorAt(float t) {
    // Derivative of the cubic Bernstein form in local space. Unlike GetPoint this dereferences
    // spline unconditionally, so a spline-less curve throws here.
    Vector2 result = -3 * p0 * (1 - t) * (1 - t) + p1 * (3 * (1 - t) * (1 - t) - 6 * (1 - t) * t) + p2 * (6 * (1 - t) * t - 3 * t * t) + 3 * p3 * t * t;

    return this.spline.transform.TransformDirection(result);
  }

  /// <summary>
  /// Calculates the normal vector for this BezierCurve from a parameter between 0 and 1
  /// </summary>
  public Vector2 GetNormalVectorAt(float t) {
    // Rotating the tangent 90 degrees about Z gives the left-hand unit normal; a zero tangent
    // yields a zero normal.
    return (Quaternion.AngleAxis(90, Vector3.forward) * this.GetTangentVectorAt(t)).normalized;
  }

  /// <summary>
  /// Calculates the second derivative for this BezierCurve from a parameter between 0 and 1
  /// </summary>
  public Vector2 GetSecondDerivativeAt(float t) {
    // Second derivative 6(1-t)(p2-2p1+p0) + 6t(p3-2p2+p1), regrouped into a single factor of -6.
    Vector2 result = -6 * (p0 * (t - 1) + p1 * (2 - 3 * t) + p2 * (3 * t - 1) - p3 * t);

    return this.spline.transform.TransformDirection(result);
  }

  /// <summary>
  /// Gets the vector in the concave normal direction for this BezierCurve from a parameter between 0 and 1
  /// </summary>
  public Vector2 GetConcaveNormalAt(float t) {
    // Keeps only the part of the acceleration along the normal, so the result points toward the
    // inside of the bend; on a straight stretch it is zero.
    return ((Vector2) Vector3.Project(GetSecondDerivativeAt(t), GetNormalVectorAt(t))).normalized;
  }

  /// <summary>
  /// Gets the curvature for this BezierCurve from a paramter between 0 and 1
  /// </summary>
  public float GetCurvatureAt(float t) {
    Vector2 firstDer = this.GetTangentVectorAt(t);
    Vector2 secondDer = this.GetSecondDerivativeAt(t);

    // Curvature |B' x B''| / |B'|^3. Where the tangent length is zero this divides by zero.
    return Vector3.Cross(firstDer, secondDer).magnitude / Mathf.Pow(firstDer.magnitude, 3);
  }

  /// <summary>
  /// Calculates the length of this curve.
  /// </summary>
  public double CalculateLength() {
    this.length = 0;
    Vector2 point, next;

    if (this.spline == null) {
      point = this.p0;
    } else {
      point = (Vector2) this.spline.transform.TransformPoint(this.p0);
    }

    // The loop stops below t = 1, so the last chord up to p3 is never added and the length is
    // slightly short.
    for (float t = calculationStep; t < 1; t += calculationStep) {
      next = this.GetPoint(t);
      this.length += Vector2.Distance(point, next);
      point = next;
    }

    return this.length;
  }

  public override bool Equals(object obj) {
    if (obj == null)
      return false;

    BezierCurve objAsPart = obj as BezierCurve;
    if (objAsPart == null)
      return false;
    else
      return Equals(objAsPart);
  }

  public override int GetHashCode() {
    int hash = Mathf.CeilToInt((float) this.length * 17 + this.p0.x * 13 + this.p0.y * 5 + this.p1.x * 11 + this.p1.y * 3 + this.p2.x * 2 + this.p2.y * 19 + this.p3.x * 23 + this.p3.y);
    // Shifting left by 25 keeps only the low 7 bits of the sum, so many curves share a hash; equal
    // curves still hash equally.
    return hash << 25;
  }

  public bool Equals(BezierCurve other) {
    if (other == null)
      return false;

    // Exact float and double comparison, so a curve whose length was recalculated differently
    // counts as different.
    return spline == other.spline && this.length == other.length && p0 == other.p0 && p1 == other.p1 && p2 == other.p2 && p3 == other.p3;
  }

  public static BezierCurve GetParabola(Vector3 origin, Vector3 destination, float originVerticalForce, float destinationVerticalForce) {
    // Control points sit straight above each end by the given forces, so the curve leaves and
    // arrives vertically. It has no spline, so only GetPoint and CalculateLength work on it.
    return new BezierCurve(null, origin, origin + Vector3.up * originVerticalForce, destination + Vector3.up * destinationVerticalForce, destination);
  }
}
