/*
 * Extends SplineBase with a second sampled polyline pushed toward the concave side of each curve
 * by distanceToSurface, plus placement of pieces along the spline. RefreshPoints fills pointsArray
 * and pointsInConcaveSurface in step, with matching indices, so CalculateDistanceAtRadius can
 * blend their distances. Mirror reruns length, sampling and piece placement in that order, because
 * each step reads what the previous one produced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Spline : SplineBase {
  [HideInInspector] public float drawedTime;
  [Range(0, 1)] public float gap;
  [HideInInspector] public bool hasGap;
  public GameElement piece;
  [HideInInspector] public List<SplinePoint> piecePoints;
  /// <summary>
  /// Same layout as pointsArray (local x, local y, curve parameter, cumulative world distance), but
  /// offset along the concave normal.
  /// </summary>
  [HideInInspector] public Vector4[] pointsInConcaveSurface;
  [HideInInspector] public float distanceToSurface;

  protected override void OnDrawGizmos() {
    base.OnDrawGizmos();

    if (this.piecePoints != null) {
      foreach (var splinePoint in this.piecePoints) {
        Gizmos.color = Color.gray;
        // Draws a gray tick 0.2 units long, centred on the piece's position and turned by its
        // angle about the z axis.
        Gizmos.DrawLine(this.PositionAtDistance(splinePoint.distance) - Quaternion.AngleAxis(splinePoint.angle, Vector3.forward) * (Vector3) Vector2.up / 10, this.PositionAtDistance(splinePoint.distance) + Quaternion.AngleAxis(splinePoint.angle, Vector3.forward) * (Vector3) Vector2.up / 10);
      }
    }

    SplineUtils.DrawSlideInfo(this, 5);
  }

  public override void RefreshPoints() {
    var points = new Vector4[this.bezierCurves.Count * SPLINE_POINTS];
    var insidePoints = new Vector4[this.bezierCurves.Count * SPLINE_POINTS];
    float distance = 0;
    float insideDistance = 0;

    for (int i = 0; i < points.Length; i++) {
      // Samples sit at equal arc-length steps of Length/(count-1); two curves give 100 samples,
      // each Length/99 apart.
      Vector2 position = base.transform.InverseTransformPoint(SplineUtils.ToPlane(this.PositionAtDistancePrecise(this.Length / (points.Length - 1) * i, out var parameter, out var section), this.plane, true));
      // The running distance is measured between world positions, so w is a world-space polyline
      // length starting at 0.
      distance += i > 0 ? Vector2.Distance(base.transform.TransformPoint(position), base.transform.TransformPoint(points[i - 1])) : 0;
      points[i] = new Vector4(position.x, position.y, parameter, distance);

      // GetConcaveNormalAt is normalized, so the offset is exactly distanceToSurface in world
      // units before conversion to local space.
      Vector2 insidePosition = position + (Vector2) base.transform.InverseTransformVector(section.GetConcaveNormalAt(parameter) * this.distanceToSurface);
      insideDistance += i > 0 ? Vector2.Distance(base.transform.TransformPoint(insidePosition), base.transform.TransformPoint(insidePoints[i - 1])) : 0;
      insidePoints[i] = new Vector4(insidePosition.x, insidePosition.y, parameter, insideDistance);
    }

    this.pointsArray = points;
    this.pointsInConcaveSurface = insidePoints;
  }

  public float CalculateDistanceAtRadius(float radius, int positionIndex){
    // Extrapolates between the outer and inner cumulative distances. Radius -distanceToSurface
    // gives the outer w and radius 0 gives the inner w; with distanceToSurface 1, outer 10, inner
    // 8 and radius 0.5 the result is 10 - 1.5*2 = 7. Expects a nonzero distanceToSurface.
    return this.pointsArray[positionIndex].w - (distanceToSurface + radius) * (this.pointsArray[positionIndex].w - this.pointsInConcaveSurface[positionIndex].w) / this.distanceToSurface;
  }

  /// <summary>
  /// Calculates the positions of the pieces given the Inspector gap value.
  /// </summary>
  public void SetPiecePositions() {
    // Any nonzero gap counts as having a gap.
    this.hasGap = this.gap != 0;
    this.piecePoints = SplineUtils.CalculatePiecePositions(this, this.piece, this.gap, false);
  }

  public void Flip() {
    foreach (Transform child in transform) {
      // Post-multiplying turns each direct child 180 degrees about its own z axis.
      child.rotation *= Quaternion.AngleAxis(180, Vector3.forward);
    }
  }

  public override void Mirror(Vector3 mirrorScale) {
    base.Mirror(mirrorScale);
    // RefreshPoints reads Length, so the length must be current before sampling, and pieces are
    // placed only after both.
    this.RefreshSplineLength();
    this.RefreshPoints();
    this.SetPiecePositions();
  }
}
