/*
 * Each accepted hit replaces a single spawned piece at a fixed world position, and reset or
 * destroy removes that piece.
 */
using UnityEngine;


[RequireComponent(typeof (SpriteRenderer))]
[RequireComponent(typeof (Animator))]
[RequireComponent(typeof (BoxCollider2D))]

public class BuildingObject : UnbreakableObject
{
    public const float MIN_TIME_BETWEEN_HITS = 1.0f;
    public GameObject piece;
    public int order = 1;

    static private Vector3 creationPosition = new Vector3(6.7f, 8.0f, 4.37f);
    private GameObject instantiatedPiece;
    private float lastHitTime = -1;

    protected override void GetHit()
    {
        // && binds before ||. Once the game is won, hits are ignored only while a piece exists.
        // Hits within a second of the last accepted one are always ignored. Because lastHitTime
        // starts at -1, the first hit passes.
        if (GameMode.GameWon() && instantiatedPiece != null || Time.time - lastHitTime < MIN_TIME_BETWEEN_HITS)
        {
            return;
        }
        lastHitTime = Time.time;
        if (instantiatedPiece != null)
        {
            Destroy(instantiatedPiece);
        }
        instantiatedPiece = Instantiate(piece, creationPosition, Quaternion.identity) as GameObject;
    }

    public void ResetBuilding()
    {
        if (instantiatedPiece != null)
        {
            Destroy(instantiatedPiece);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (instantiatedPiece != null)
        {
            Destroy(instantiatedPiece);
        }
    }
}
