/*
 * Groups a float parameter, a 2D point and a BezierCurve into one value.
 */
using UnityEngine;

public struct IntersectionData {
  public float parameter;
  public Vector2 point;
  public BezierCurve curve;

  public IntersectionData(float parameter, Vector2 point, BezierCurve curve) {
    this.parameter = parameter;
    this.point = point;
    this.curve = curve;
  }
}
