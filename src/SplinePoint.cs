/*
 * Describes one piece placement on a Spline: its curve, angle, stretch, distance and piece.
 * Neighbours are found on first use by index in the owning Spline's piecePoints list and are
 * cached afterwards. On a closed spline the ends wrap around.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[System.Serializable]
public class SplinePoint {
  [HideInInspector][SerializeField]
  private int index;
  private SplinePoint previous;
  private SplinePoint next;
  public BezierCurve bezier;
  public float angle;
  public float stretch;
  public float distance;
  public CollisionableObject piece;

  public SplinePoint(int index, BezierCurve bezier, float angle, float stretch, float distance) {
    this.index = index;
    this.bezier = bezier;
    this.angle = angle;
    this.stretch = stretch;
    this.distance = distance;
  }

  public SplinePoint Previous {
    get {
      if (this.previous == null) {
        // The owning spline must be a Spline, since the list comes from its piecePoints.
        List<SplinePoint> splinePoints = ((Spline)this.bezier.spline).piecePoints;

        // On an open spline the first point has no previous one, so the getter returns null.
        if (this.index != 0) {
          this.previous = splinePoints[this.index - 1];
        } else if (this.bezier.spline.closed) {
          this.previous = splinePoints[splinePoints.Count - 1];
        }
      }

      return this.previous;
    }
  }

  public SplinePoint Next {
    get {
      if (this.next == null) {
        List<SplinePoint> splinePoints = ((Spline)this.bezier.spline).piecePoints;

        // The last point links to the first only when the spline is closed; otherwise Next stays
        // null.
        if (this.index + 1 != splinePoints.Count) {
          this.next = splinePoints[this.index + 1];
        } else if (this.bezier.spline.closed) {
          this.next = splinePoints[0];
        }
      }

      return this.next;
    }
  }
}
