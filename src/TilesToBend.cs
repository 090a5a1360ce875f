/*
 * Bends each listed tile onto its spline piece: Init finds the piece by the tile's index, bends
 * the tile's object along it, then bends the tile's cover when one is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TilesToBend : MonoBehaviour {
    [HideInInspector] public List<CollisionableObject> tileList;

    public void Init() {
        for(int i = 0; i < tileList.Count; ++i) {
            CollisionableObject tile = tileList[i];
            Spline curve = tile.Curve;
            int index = tile.Index.Value;
            SplineUtils.Bend(tile.gameObject, curve.piecePoints[index], null, null);

            if (tile.cover != null) {
                tile.BendCover(tile.cover);
            }
        }
    }
}
