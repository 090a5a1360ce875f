/*
 * A paint splash that grows from zero to a size scaled by power. When Die is called, it fades out
 * and destroys itself. power must be set before Start, because Start uses it to pick the sprite
 * and the growth time.
 */
using UnityEngine;
using System.Collections;

public class PaintSplash : MonoBehaviour
{
    [HideInInspector]
    public float power;

    public Sprite slowSprite;
    public SpriteMeshRenderer spriteMeshRenderer;
    private Vector3 _scale;

    public float minSizeFactor = 0.8f;
    public float slowThreshold = 0.75f;
    public float slowGrowthDurationFactor = 0.35f;
    public float fastGrowthDurationFactor = 0.2f;
    public float maxDuration = 0.5f;

    void Start()
    {
        spriteMeshRenderer.sprite = power > slowThreshold ? spriteMeshRenderer.sprite : slowSprite;

        _scale = transform.localScale;
        transform.localScale = Vector3.zero;
        // Higher power grows faster. Example: power 1 uses 0.2 / 1 = 0.2 s. Power 0.5 is at or
        // below the threshold, so it gets the slow sprite and 0.35 / 0.5 = 0.7 s, capped to 0.5 by
        // maxDuration.
        StartCoroutine(AppearCoroutine(power > slowThreshold ? fastGrowthDurationFactor / power : slowGrowthDurationFactor / power));
    }

    public void SetId(int id)
    {
        GetComponent<MeshFilter>().mesh = CanvasObject.GenerateMaskableMesh(spriteMeshRenderer.sprite, id);
    }

    public void SetColor(PaintColor color)
    {
        spriteMeshRenderer.tint = PaintBucket.GetTintColor(color);
    }

    public void Die(float duration = 0.5f)
    {
        StartCoroutine(DissapearCoroutine(duration));
    }

    private IEnumerator AppearCoroutine(float duration)
    {
        duration = Mathf.Min(maxDuration, duration);

        float t = 0;
        // The final size never drops below minSizeFactor times the original scale.
        float scaleFactor = Mathf.Max(minSizeFactor, power);
        while (t < duration)
        {
            transform.localScale = Vector3.Lerp(Vector3.zero, _scale * scaleFactor, t / duration);
            t += Time.deltaTime;
            yield return null;
        }

        // Sets the exact end scale, because the loop stops before t reaches duration.
        transform.localScale = _scale * scaleFactor;
    }

    private IEnumerator DissapearCoroutine(float duration)
    {
        float t = 0;
        while (t < duration)
        {
            // Only alpha changes, going from 1 down to near 0 over the duration; the object is
            // destroyed afterwards.
            spriteMeshRenderer.tint = new Color(spriteMeshRenderer.tint.r, spriteMeshRenderer.tint.g, spriteMeshRenderer.tint.b, 1 - (t / duration));
            t += Time.deltaTime;
            yield return null;
        }

        Destroy(this.gameObject);
    }
}
