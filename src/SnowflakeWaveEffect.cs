/*
 * Small snowflake decoration. Start plays a floating animation, or its mirrored variant when
 * animMirror is set. The first GetHit fires the activated trigger and starts a coroutine that
 * notifies GameController and raises the material's _Light from 0 to 1 over illuminateTime. A
 * separate coroutine can scroll a wave texture on a child sphere turned toward the ball. Material
 * copies made through .material are destroyed in OnDestroy.
 */
using System.Collections;
using UnityEngine;

public class SnowflakeWaveEffect : MonoBehaviour {

    public const int SNOWFLAKE_NUMBER = 5;
    private bool illuminated = false;
    public AnimationCurve offsetCurve;
    public AnimationCurve alphaCurve;
    public Renderer sphereRenderer;
    public bool animMirror = false;
    private Material myMaterial;
    private Material childMaterial;
    private Transform myTransform;
    private Transform waveSphereTransform;
    [Range(0.1f, 2f)]
    public float illuminateTime = 0.8f;
    [Range(0.1f, 2f)]
    public float waveTime = 0.8f;
    private Animator _animator;

    private void Reset() {
        illuminateTime = 0.8f;
    }

    void Start() {
        _animator = GetComponent<Animator>();

        if (animMirror)
            _animator.Play("SmallSnowflakesFloatingMirror");
        else
            _animator.Play("SmallSnowflakesFloating");
    }

    public void GetHit(Ball ball) {

        // Because hits might be called from legacy inspector,
        // this method might be called even when paused or before myTransform is defined.
        if (myTransform == null)
            myTransform = transform;

        // illuminated latches, so later hits do nothing.
        if (!illuminated) {
            illuminated = true;
            _animator.SetTrigger("SmallSnowflakeActivated");
            StartCoroutine(Illuminate());
        }
    }

    private IEnumerator Illuminate() {

        // Both notifications fire before the light ramp starts.
        GameController.instance.OnAllSnowFlakeLighted();
        GameController.instance.gameWinSequence.OnAllSnowFlakeLighted();

            myMaterial = GetComponent<Renderer>().material;
            float accum = 0f;

            while (accum < illuminateTime) {
                accum += Time.deltaTime;

                // The ramp is linear, so 0.4 s into 0.8 s gives 0.5; Lerp clamps t, so an
                // overshooting last frame still writes 1.
                myMaterial.SetFloat("_Light", Mathf.Lerp(0f, 1f, accum / illuminateTime));
                yield return null;
            }
            myMaterial.SetFloat("_Light", 1);
    }

    private IEnumerator PlayShockwaveEffect(Ball ball) {

        // The sphere's transform and material are cached on first use.
        if (childMaterial == null && sphereRenderer != null) {
            waveSphereTransform = sphereRenderer.transform;
            childMaterial = sphereRenderer.material;
        }

        if (childMaterial != null) {

            Vector3 ballPosition = ball.transform.position;

            Vector3 myPosition = myTransform.position;
            // z is matched so the look direction lies in the ball's plane.
            myPosition.z = ballPosition.z;

            waveSphereTransform.rotation = Quaternion.LookRotation(ballPosition - myPosition, Vector3.forward);

            float accum = 0f;
            float progress = 0f;

            while (accum <= waveTime) {
                accum += Time.deltaTime;
                progress = accum / waveTime;

                childMaterial.SetTextureOffset("_MainTex", new Vector2(0, offsetCurve.Evaluate(progress)));
                // The alpha curve's 0..1 range is mapped onto 0..10.
                childMaterial.SetFloat("_WaveAlpha", Mathf.Lerp(0, 10, alphaCurve.Evaluate(progress)));
                yield return null;
            }
        }
    }

    private void OnDestroy() {
        // Materials read through .material are per-object copies, so they are destroyed here.
        if (myMaterial != null)
            Destroy(myMaterial);
        if (childMaterial != null)
            Destroy(childMaterial);
    }
}
