/*
 * Portal that teleports balls to one of several destinations, chosen by weighted random.
 * Destinations are held in parallel lists of bodies and weights. A lone destinationPortal is
 * wrapped into these lists with weight 1 when they are empty. On a bounce the velocity is kept and
 * the ball is moved to the chosen destination. A static map records where each ball was sent, so
 * the destination portal will not send it on until the ball leaves that portal's trigger.
 */
using System.Collections.Generic;
using UnityEngine;

public class PortalObject : UnbreakableObject, ISerializationCallbackReceiver
{
    /// <summary>
    /// Static, so all portals share one map; each portal's Start replaces it with a new empty map,
    /// and OnDestroy sets it to null.
    /// </summary>
    private static Dictionary<Ball, PortalObject> _travellingBalls;
    [HideInInspector]
    public Rigidbody2D destinationPortal;
    [HideInInspector]
    public List<Rigidbody2D> _portalKeys = new List<Rigidbody2D>();
    [HideInInspector]
    public List<float> _portalValues = new List<float>();

    public void OnBeforeSerialize() {
        // Done on both serialize and deserialize so a lone destinationPortal is wrapped either
        // way; once the lists hold any entry this does nothing.
        if (_portalKeys.Count == 0 && destinationPortal != null) {
            _portalKeys.Add(destinationPortal);
            _portalValues.Add(1);
        }
    }

    public void OnAfterDeserialize() {
        if (_portalKeys.Count == 0 && destinationPortal != null) {
            _portalKeys.Add(destinationPortal);
            _portalValues.Add(1);
        }
    }

    private void OnDrawGizmos() {
        Gizmos.DrawIcon(transform.position, "portalIcon");

        float arrowHeadLength = 0.2f;
        float arrowHeadAngle = 45f;

        //  Color to indicate that is a destination
        Color connectionColor = new Color(240f / 255f, 80f / 255f, 210f / 255f);
        foreach (Rigidbody2D portalKey in _portalKeys) {

            if (portalKey == null)
                continue;

            Vector3 destPortalPosition = portalKey.transform.position;

            Vector3 portalPosition = transform.position;
            Vector3 direction = destPortalPosition - portalPosition;
            // A sideways offset of 0.1 keeps the two arrows of a two-way portal pair from
            // overlapping.
            Vector3 separationOffset = new Vector2(direction.y, -direction.x).normalized * 0.1f;
            //separation between portals
            portalPosition += separationOffset;
            destPortalPosition += separationOffset;

            Gizmos.color = connectionColor;
            // The line is trimmed by 10% of the distance at each end, and the head sits at the
            // trimmed destination end.
            Gizmos.DrawLine(portalPosition + direction * 0.1f, destPortalPosition - direction * 0.1f);

            Vector3 arrowHead = destPortalPosition - direction * 0.1f;
            // Rotating up by the direction's angle plus 90 degrees points it back along the line,
            // so the two ±45 degree barbs form the arrow head.
            Quaternion arrowHeadRotation = Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90, Vector3.forward);
            Gizmos.DrawLine(arrowHead, arrowHead + arrowHeadRotation * Quaternion.Euler(0, 0, -arrowHeadAngle) * Vector3.up * arrowHeadLength);
            Gizmos.DrawLine(arrowHead, arrowHead + arrowHeadRotation * Quaternion.Euler(0, 0, arrowHeadAngle) * Vector3.up * arrowHeadLength);
        }
    }

    protected override void Start() {
        base.Start();

        transform.GetChild(0).gameObject.SetActive(true);
        _travellingBalls = new Dictionary<Ball, PortalObject>();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        _travellingBalls = null;
    }


    public override bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction) {
        // Velocity is kept unchanged, but the prediction must be recomputed because the position
        // jumps.
        velocityResult = incomingVelocity;
        recalculatePrediction = true;
        return true;
    }

    public override bool BouncePositionModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out Vector2 positionResult) {
        bool accepted = false;
        positionResult = Vector2.zero;


        // The weight is found with IndexOf, so a key listed twice always takes the weight of its
        // first entry.
        Rigidbody2D selectedPortal = ExtensionMethods.RandomWeighted(_portalKeys, x => {
            return _portalValues[_portalKeys.IndexOf(x)];
        });

        if (selectedPortal == null) {
            Debug.LogError("Null destination portal!");
            positionResult = new Vector2();
            return false;
        }

        if (ball != null) {
            PortalObject previousDestinationPortal = null;
            // TryGetValue leaves null when the ball is not travelling.
            _travellingBalls.TryGetValue(ball, out previousDestinationPortal);


            // A ball that was sent to this portal is not sent on, which stops it from bouncing
            // straight back.
            if (selectedPortal != null && previousDestinationPortal != this) {
                _travellingBalls[ball] = selectedPortal.GetComponent<PortalObject>();
                positionResult = selectedPortal.position;
                accepted = true;
            }
        } else {
            positionResult = selectedPortal.position;
            accepted = true;
        }


        return accepted;
    }

    private void OnTriggerEnter2D(Collider2D other) {
        // The sound plays only for portals that have at least one destination.
        if (_portalKeys.Count > 0 && SoundManager.Instance != null && SoundManager.Instance.GameSounds != null)
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.portalEnteredSound, 1f, 0f, null);
    }

    private void OnTriggerExit2D(Collider2D other) {
        Ball ball = other.GetComponent<Ball>();
        if (ball != null && _travellingBalls.ContainsKey(ball)) {
            PortalObject destinationPortal = _travellingBalls[ball];
            // The entry is cleared only on leaving the portal the ball was sent to, which ends the
            // no-return window.
            if (destinationPortal == this)
                _travellingBalls.Remove(ball);
        }
    }


}
