/*
 * Turns a pin group into one rotating rigid body and drives a shine effect across it. Configure
 * puts the parent on a hinge with no gravity and the given angular drag. It welds each child
 * CollisionableObject to the parent with a very stiff FixedJoint2D on physics layer 25, 26 or 27,
 * chosen by PinLayer. Start gives every child renderer except the centre and any "relief" object
 * one of two material copies shared by the whole pin. StartGlow and StopGlow then animate the
 * whole pin by setting properties on just those two copies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(HingeJoint2D))]
public class PinPivot : MonoBehaviour
{
    public enum PinLayer
    {
        /// <summary>
        /// Values 0..2 are added to 25 to pick the physics layer, so PIN_3 uses layer 27.
        /// </summary>
        PIN_1 = 0, PIN_2, PIN_3
    }

    public PinLayer layer;

    public CollisionableObject pinCentre;

    /// <summary>
    /// Per-pin copies shared by every affected renderer, so one SetFloat updates the whole pin.
    /// </summary>
    private Material shineMaterialInstance;
    private Material shineMaterialInstancePaintable;
    public Material shineMaterial;
    public Material shineMaterialPaintable;

    public AnimationCurve alphaAnimation;
    public AnimationCurve rotationAnimation;

    public float rotationDrag = 3f;
    public float animationTime = 3f;

    // Use this for initialization
    private void Start() {

        // Copies keep this pin's animation from changing the material assets or other pins.
        shineMaterialInstance = Instantiate(shineMaterial);
        shineMaterialInstancePaintable = Instantiate(shineMaterialPaintable);

        SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer sprite in spriteRenderers) {
            // pinCentre must already be assigned here; the centre and objects named "relief" keep
            // their own materials.
            if (sprite.gameObject != pinCentre.gameObject && sprite.name != "relief") {
                // Reading .material gives an instance whose name still contains the source
                // material name, which is how paintable-canvas renderers are told apart.
                if (sprite.material.name.Contains("PaintableCanvas")) {
                    sprite.sharedMaterial = shineMaterialInstancePaintable;

                } else {
                    sprite.sharedMaterial = shineMaterialInstance;
                }
            }
        }

        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mesh in meshRenderers) {
            if (mesh.gameObject != pinCentre.gameObject && mesh.name != "relief") {
                if (mesh.material.name.Contains("PaintableCanvas")) {
                    mesh.sharedMaterial = shineMaterialInstancePaintable;

                } else {
                    mesh.sharedMaterial = shineMaterialInstance;
                }
            }
        }
        // Alpha and angle start at zero, so no glow shows until StartGlow.
        shineMaterialInstance.SetVector("_Position", transform.position);
        shineMaterialInstance.SetFloat("_EffectAlpha", 0);
        shineMaterialInstance.SetFloat("_Angle", 0);

        shineMaterialInstancePaintable.SetVector("_Position", transform.position);
        shineMaterialInstancePaintable.SetFloat("_EffectAlpha", 0);
        shineMaterialInstancePaintable.SetFloat("_Angle", 0);
    }

    public void Configure() {
        name = "PinParent";
        gameObject.layer = 25 + (int)layer;

        Rigidbody2D parentRigidBody = GetComponent<Rigidbody2D>();
        // A dynamic body with no gravity lets ball collisions spin the pin on its hinge, slowed by
        // rotationDrag.
        parentRigidBody.isKinematic = false;
        parentRigidBody.gravityScale = 0f;
        parentRigidBody.angularDrag = rotationDrag;

        HingeJoint2D hinge = GetComponent<HingeJoint2D>();
        hinge.autoConfigureConnectedAnchor = true;

        CollisionableObject[] collisionableObjects = GetComponentsInChildren<CollisionableObject>();

        foreach (CollisionableObject col in collisionableObjects) {

            // GetComponentsInChildren also returns the parent's own component, which must not be
            // welded to itself.
            if (col.gameObject == gameObject)
                continue;

            Rigidbody2D[] childRigidbodies = col.GetComponentsInChildren<Rigidbody2D>();
            foreach (Rigidbody2D body in childRigidbodies) {
                body.isKinematic = false;
                body.gravityScale = 0f;
                body.drag = 0f;
                body.angularDrag = 0f;
            }
   
            // A joint from an earlier Configure is removed at once, so calls do not stack joints.
            FixedJoint2D legacyJoint2D = col.GetComponent<FixedJoint2D>();
            if (legacyJoint2D != null)
                DestroyImmediate(legacyJoint2D);

            FixedJoint2D joint = col.gameObject.AddComponent<FixedJoint2D>();
            joint.autoConfigureConnectedAnchor = true;
            // Huge frequency with critical damping makes the weld act as rigid, so the children
            // turn with the parent.
            joint.frequency = 1000000f;
            joint.dampingRatio = 1f;
            joint.connectedBody = parentRigidBody;
            joint.gameObject.layer = 25 + (int)layer;


            // When pinCentre is unassigned, the first child whose name contains "PinCentre" is
            // used.
            if (pinCentre == null && col.name.Contains("PinCentre"))
                pinCentre = col;
            

        }
    }


    public void StartGlow(float delay = 0f) {
        // Stopping running coroutines first keeps a glow and a fade from writing the same
        // properties together.
        StopAllCoroutines();
        StartCoroutine(AnimateShine(animationTime, delay));
    }

    public void StopGlow() {
        StopAllCoroutines();
        StartCoroutine(FadeOut());
    }

    private IEnumerator AnimateShine(float animationTime, float delay = 0f) {

        float elapsedTime = 0f;
        if (delay != 0) {
            yield return new WaitForSeconds(delay);
        }
        while (true) {
            elapsedTime = 0;
            while (elapsedTime <= animationTime) {
                // Curves are sampled at normalized time 0..1; alpha is capped at 0.6 times the
                // curve value, and a rotation value of 1 is one full turn of 2π.
                shineMaterialInstance.SetFloat("_EffectAlpha", alphaAnimation.Evaluate(elapsedTime / animationTime) * 0.6f);
                shineMaterialInstance.SetFloat("_Angle", rotationAnimation.Evaluate(elapsedTime / animationTime) * 2 * Mathf.PI);

                shineMaterialInstancePaintable.SetFloat("_EffectAlpha", alphaAnimation.Evaluate(elapsedTime / animationTime) * 0.6f);
                shineMaterialInstancePaintable.SetFloat("_Angle", rotationAnimation.Evaluate(elapsedTime / animationTime) * 2 * Mathf.PI);

                elapsedTime += Time.deltaTime;
                yield return null;
            }
            // Each cycle is followed by a pause of twice its length, so with animationTime 3 a
            // glow starts every 9 seconds until it is stopped.
            yield return new WaitForSeconds(animationTime * 2);
        }

    }


    /// <summary>
    /// Fades the glow from its current intensity to zero. Assumes that there isn't a current animation playing (use StopAllCoroutines())
    /// </summary>
    private IEnumerator FadeOut() {
        float fadeTime = 0.5f;
        float elapsedTime = 0f;
        // Only the regular copy is read, because both copies are always driven to the same alpha.
        float previousAlpha = shineMaterialInstance.GetFloat("_EffectAlpha");
        while (elapsedTime <= fadeTime) {
            shineMaterialInstance.SetFloat("_EffectAlpha", Mathf.Lerp(previousAlpha, 0f, elapsedTime / fadeTime));
            shineMaterialInstancePaintable.SetFloat("_EffectAlpha", Mathf.Lerp(previousAlpha, 0f, elapsedTime / fadeTime));
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }
}
