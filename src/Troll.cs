/*
 * Makes a troll that toggles between illuminated and idle on each accepted hit. Hits are ignored
 * after the game is won and during a cooldown after the last toggle. Its memento adds the
 * illuminated flag to the renderer state, and restoring reapplies the matching Illuminate or
 * Unilluminate call.
 */
using UnityEngine;

public class TrollMemento : CollisionableObjectMemento
{
    public bool isIlluminated;
}

public class Troll : ImmortalObject
{
    public float minimunChangeTime = 1f;
    public bool isIlluminated;
    float lastChanging;
    Animation myAnimation;

    private const string ANIM_ILLUMINATED = "congrats2_anim_01";
    private const string ANIM_IDLE = "troll_idle1_anim_01";

    protected override void Start()
    {
        base.Start();
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        // With the default 1 s: a hit at 3.0 toggles, one at 3.6 is ignored, one at 4.1 toggles
        // again.
        if (GameMode.GameWon() || Time.time - lastChanging < minimunChangeTime)
        {
           return; 
        }
        // Only accepted hits are reported.
        Messenger.Broadcast<CollisionableObject, Ball>("ObjectHit", this, ball);
        lastChanging = Time.time;
        if (!isIlluminated)
        {
            Illuminate();
        } else
        {
            Unilluminate();
        }
    }

    public override void Illuminate()
    {
        base.Illuminate();
        isIlluminated = true;
    }

    public override void Unilluminate()
    {
        base.Unilluminate();
        isIlluminated = false;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        if (gameObject.activeSelf)
        {
            TrollMemento memento = new TrollMemento();
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            Renderer renderer = GetComponent<Renderer>();

            if (spriteRenderer != null)
            {
                // With an illuminated asset set, the sprite is saved; otherwise the tint color.
                if (illuminated != null)
                {
                    memento.defaultSprite = spriteRenderer.sprite;
                } else
                {
                    memento.defaultColor = spriteRenderer.color;
                }
            } else if (renderer != null)
            {
                // Non-sprite renderers store the "_Diffuse" texture of their material.
                memento.defaultTexture = GetComponent<Renderer>().material.GetTexture("_Diffuse");
            }

            memento.isIlluminated = isIlluminated;
            caretaker.AddMemento(this, memento);
        }
    }

    public override void RestoreFromMemento(Memento memento)
    {
        // Base state is restored first, then the saved illumination is reapplied on top.
        base.RestoreFromMemento(memento);

        TrollMemento newMemento = memento as TrollMemento;

        isIlluminated = newMemento.isIlluminated;
        if (isIlluminated)
        {
            Illuminate();
        } else
        {
            Unilluminate();
        }
    }
}
