/*
 * Makes a droppable gem whose color variant sets its sprite, glow sprite, active collider and
 * splash color through one shared index. Bounces play a sound and run a glow that fades in, holds
 * and fades out, with only one glow running at a time. Landing on a "BoxBottom" pushes it up. The
 * first such landing spawns a splash and a score popup. Entering a "Hole" spawns a splash and,
 * above low quality, a score popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrollGem : DroppableObject
{
    public SpriteRenderer illuminatedSprite;
    /// <summary>
    /// colors, illuminated, colliders and splashParticlesColors are indexed in parallel by the
    /// value given to SetSprite.
    /// </summary>
    public List<Sprite> colors;
    public List<Sprite> illuminated;
    public List<PolygonCollider2D> colliders;
    public List<Color> splashParticlesColors;

    public GameObject splashParticles;

    public AnimationCurve illuminateCurve;
    public AnimationCurve unilluminateCurve;
    public float illuminateTime = 0.2f;
    public float stayIlluminatedTime = 1.5f;
    public float unilluminateTime = 0.3f;

    private SpriteRenderer _spriteRenderer;
    private int _index;
    private bool snowgiesBoxScoreGiven = false;
    private bool inCoroutine = false;

    /// <summary>
    /// Cached in Awake so SetSprite works even if it is called before Start.
    /// </summary>
    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        base.OnCollisionEnter2D(collision);
        if (collision.collider.gameObject.CompareTag("BoxBottom"))
        {
            // Every contact with the box bottom pushes the gem up, not only the first one.
            GetComponent<Rigidbody2D>().AddForce(Vector2.up * 1600);

            if (!snowgiesBoxScoreGiven)
            {
                GameObject splashParticlesObj = Instantiate(splashParticles);
                // The splash appears 0.25 above the contact point and is parented to the box, so
                // it moves with it until destroyed after 10 s.
                splashParticlesObj.transform.position = new Vector3(collision.contacts[0].point.x, collision.contacts[0].point.y + 0.25f, transform.position.z);
                ParticleSystem particle = splashParticlesObj.transform.FindChild("Color").GetComponent<ParticleSystem>();
                particle.startColor = splashParticlesColors[_index];
                splashParticlesObj.transform.parent = collision.collider.transform;
                Destroy(splashParticlesObj, 10f);

                int score = (int)ScoreManager.GetDictionaryFromCategory(Category)["dropSnowgiesPoints"];
                GameController.instance.scoreManager.ShowScore(splashParticlesObj.transform.position, score, false, false, particle.startColor);

                // No code here resets this flag, so the box score is given at most once per gem.
                snowgiesBoxScoreGiven = true;
            }
        }
    }

    public void SetSprite(int index)
    {
        // Out-of-range indexes leave the gem unchanged.
        if (index < 0 || index >= colors.Count)
        {
            return;
        }
        _spriteRenderer.sprite = colors[index];
        illuminatedSprite.sprite = illuminated[index];
        for (int i = 0; i < colliders.Count; i++)
        {
            // Only the collider for the chosen variant stays on, e.g. index 1 of three gives off,
            // on, off.
            colliders[i].enabled = i == index;
        }
        _index = index;
    }

    protected override void PlayBounceSound(Vector2 incomingVelocity)
    {
        // Both the sound and the glow are skipped while a glow runs, without a GameController, or
        // while firstBall is set.
        if (!inCoroutine && GameController.instance != null && !GameController.instance.firstBall)
        {
            base.PlayBounceSound(incomingVelocity);
            StartCoroutine(IlluminateCoroutine());
        }
    }

    protected override void OnTriggerEnter2D(Collider2D other)
    {
        base.OnTriggerEnter2D(other);

        if (other.gameObject.CompareTag("Hole"))
        {
            GameObject splashParticlesObj = Instantiate(splashParticles);
            splashParticlesObj.transform.position = new Vector3(other.transform.position.x, other.transform.position.y + 0.25f, transform.position.z);
            ParticleSystem particle = splashParticlesObj.transform.FindChild("Color").GetComponent<ParticleSystem>();
            particle.startColor = splashParticlesColors[_index];
            Destroy(splashParticlesObj, 10f);

            int score = (int)ScoreManager.GetDictionaryFromCategory(Category)["dropPoints"];
            if (Singleton<AppConfig>.Instance.Quality > QualityLevel.LOW)
            {
                GameController.instance.scoreManager.ShowScore(splashParticlesObj.transform.position, score, false, false, particle.startColor);
            }
        }
    }

    IEnumerator IlluminateCoroutine()
    {
        inCoroutine = true;
        // Starts from the glow's current alpha, e.g. alpha 0.5 with 0.2 s gives 0.1 s, so a
        // half-visible glow does not restart from zero.
        float elapsedTime = illuminatedSprite.color.a * illuminateTime;
        while (elapsedTime <= illuminateTime)
        {
            Color color = illuminatedSprite.color;
            color.a = illuminateCurve.Evaluate(elapsedTime / illuminateTime);
            illuminatedSprite.color = color;

            elapsedTime += Time.deltaTime;
            yield return null;
        }
        elapsedTime = 0;
        while (elapsedTime <= stayIlluminatedTime)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        elapsedTime = 0f;
        while (elapsedTime <= unilluminateTime)
        {
            Color color = illuminatedSprite.color;
            color.a = unilluminateCurve.Evaluate(elapsedTime / unilluminateTime);
            illuminatedSprite.color = color;

            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // Cleared only after the fade-out ends, so a bounce during any of the three stages
        // produces no sound.
        inCoroutine = false;
    }
}
