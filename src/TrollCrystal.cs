/*
 * Makes a crystal that moves through up to three states as it is hit: idle, illuminated and
 * danger, each shown by an Animator state. Hits within minimunHitTime of the last one are ignored,
 * as are hits on goal crystals after the game is won. The hit count is saved to a memento with the
 * renderer state. Restoring it puts the animator back in the matching state.
 */
using UnityEngine;

public class TrollCrystalMemento : CollisionableObjectMemento
{
    public int hits;
}

public class TrollCrystal : ImmortalObject
{
    public float minimunHitTime = 1f;
    public Sprite[] stateSprites;

    public static float floorHeight = 4.9f;

    int _hits;
    float lastHitTime;

    public int GetActualHits
    {
        get
        {
            return _hits;
        }
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        // With the default 1 s, a second hit 0.4 s after the first is dropped and does not reset
        // the timer.
        if (Time.time - lastHitTime < minimunHitTime || (isGoal && GameMode.GameWon()))
        {
            return;
        }
        lastHitTime = Time.time;
        base.Hit(ball, contactPoint, incomingVelocity);
    }

    protected override void GetHit()
    {
        Animator animator = GetComponent<Animator>();
        _hits++;
        if (_hits == 1)
        {
            animator.Play("TrollCrystalIlluminate");
        }
        else if (_hits == 2)
        {
            animator.Play("TrollCrystalDanger");
        }
        else if (_hits >= 2)
        {
            // A third hit gives 3, which matches neither animation branch and is clamped back to
            // 2, so the danger animation is not replayed.
            _hits = 2;
        }

        if (SoundManager.Instance.GameSounds != null)
        {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.trollCrystalBounce);  
        }
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // Unlike Troll, a memento is stored even when the object is inactive.
        TrollCrystalMemento memento = new TrollCrystalMemento();
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        Renderer renderer = GetComponent<Renderer>();

        if (spriteRenderer != null)
        {
            if (illuminated != null)
            {
                memento.defaultSprite = spriteRenderer.sprite;
            }
            else
            {
                memento.defaultColor = spriteRenderer.color;
            }
        }
        else if (renderer != null)
        {
            memento.defaultTexture = GetComponent<Renderer>().material.GetTexture("_Diffuse");
        }

        memento.hits = _hits;
        caretaker.AddMemento(this, memento);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        base.RestoreFromMemento(memento);

        TrollCrystalMemento newMemento = memento as TrollCrystalMemento;

        _hits = newMemento.hits;
        Animator animator = GetComponent<Animator>();
        if (_hits == 0)
        {
            animator.Play("Idle");
        }
        else if (_hits == 1)
        {
            // Normalized time 1 jumps to the end of the illuminate animation instead of replaying
            // it.
            animator.Play("TrollCrystalIlluminate", 0, 1f);
        }
        else if (_hits == 2)
        {
            animator.Play("TrollCrystalDanger");
        }
    }
}
