/*
 * Gives collisionable objects a lit and an unlit look, switched when a Bomb's trigger enters or
 * leaves them. InitializeRenderers keeps the startup sprite as the unlit one when none was
 * assigned, so Unilluminate can swap back. Entering registers the object with the bomb and lights
 * it. Leaving unregisters and unlights it, unless the bomb is exploding. Subclasses must supply
 * Explode.
 */
using UnityEngine;

public abstract class IlluminableObject : CollisionableObject
{
    public Sprite unilluminated;
    public Sprite illuminated;

    protected bool _illuminated;

    /// <summary>
    /// Set while a bomb's trigger holds this object, so a second bomb cannot register it too;
    /// MortalObject also skips its per-hit effects while it is set.
    /// </summary>
    [System.NonSerialized]
    public bool illuminatedByBomb;

    public override void InitializeRenderers()
    {
        base.InitializeRenderers();

        // The sprite renderer is checked first; the mesh renderer is used only when there is no
        // sprite renderer.
        if (unilluminated == null && _spriteRenderer != null)
        {
            unilluminated = _spriteRenderer.sprite;
        }
        else if (unilluminated == null && _spriteMeshRenderer != null)
        {
            unilluminated = _spriteMeshRenderer.sprite;
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        Bomb bomb = other.gameObject.GetComponent<Bomb>();
        if (bomb != null && !illuminatedByBomb)
        {
            bomb.AddObject(this);
            illuminatedByBomb = true;
            Illuminate();
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D other)
    {
        Bomb bomb = other.gameObject.GetComponent<Bomb>();
        // While the bomb is exploding, the object stays registered with it and stays lit.
        if (bomb != null && !bomb.IsExploding)
        {
            bomb.RemoveObject(this);
            illuminatedByBomb = false;
            Unilluminate();
        }
    }

    public virtual void Illuminate()
    {
        // Both Illuminate and Unilluminate return early when _illuminated already matches, so
        // repeated calls do nothing.
        if (_illuminated) return;
        if (_spriteRenderer != null)
        {
            if (illuminated != null)
                _spriteRenderer.sprite = illuminated;
            else
                _spriteRenderer.color = new Color(_spriteRenderer.color.r, _spriteRenderer.color.g, _spriteRenderer.color.b, 0.7f);
        }
        else if (illuminated != null)
        {
            _spriteMeshRenderer.sprite = illuminated;
        }
        _illuminated = true;
    }
    
    public virtual void Unilluminate()
    {
        if (!_illuminated) return;
        if (_spriteRenderer != null)
        {
            if (unilluminated != null)
                _spriteRenderer.sprite = unilluminated;
            else
                _spriteRenderer.color = new Color(_spriteRenderer.color.r, _spriteRenderer.color.g, _spriteRenderer.color.b, 1);
        }
        else if (_spriteMeshRenderer != null)
        {
            _spriteMeshRenderer.sprite = unilluminated;
        }
        _illuminated = false;
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // Nothing to save
    }

    public override void RestoreFromMemento(Memento memento)
    {
        // Nothing to restore
    }

    public abstract void Explode();
}
