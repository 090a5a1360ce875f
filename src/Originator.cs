/*
 * Base for objects whose state is captured and restored through mementos. Start subscribes
 * OnSaveToMemento to the "SaveToMemento" message and OnDestroy unsubscribes it, so overrides of
 * either must call base. Subclasses write a memento into the given Caretaker and read it back in
 * RestoreFromMemento. HideRenderers and ShowRenderers make the object invisible or visible again
 * by setting alpha to 0 or 1 and pausing or playing its particle systems.
 */
using UnityEngine;

public abstract class Originator : MonoBehaviour
{
    protected abstract void OnSaveToMemento(Caretaker caretaker);
    public abstract void RestoreFromMemento(Memento memento);

    protected virtual void Start()
    {
        Messenger.AddListener<Caretaker>("SaveToMemento", OnSaveToMemento);
    }

    protected virtual void OnDestroy()
    {
        Messenger.RemoveListener<Caretaker>("SaveToMemento", OnSaveToMemento);
    }

    public void HideRenderers()
    {
        Renderer[] renderers;

        // For a CollisionableObject with its renderer field set, only that renderer's hierarchy is
        // faded. Particles below are still collected from the whole object.
        if (this is CollisionableObject && ((this as CollisionableObject).renderer != null))
        {
            renderers = (this as CollisionableObject).renderer.GetComponentsInChildren<Renderer>();
        } else {
            renderers = gameObject.GetComponentsInChildren<Renderer>();
        }

        foreach (Renderer renderer in renderers)
        {
            if (renderer is SpriteRenderer)
            {
                Color color = (renderer as SpriteRenderer).color;
                color.a = 0f;
                (renderer as SpriteRenderer).color = color;
                continue;
            }
            if (renderer is MeshRenderer) 
            {
                // Mesh renderers are faded through the SpriteMeshRenderer tint rather than the
                // material.
                SpriteMeshRenderer spriteMeshRenderer = renderer.GetComponent<SpriteMeshRenderer>();
                Color color = spriteMeshRenderer.tint;
                color.a = 0f;
                spriteMeshRenderer.tint = color;
            }
        }

        ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();

        foreach (ParticleSystem particle in particles)
        {
            particle.Pause();
        }
    }

    public void ShowRenderers()
    {
        Renderer[] renderers;

        if (this is CollisionableObject && ((this as CollisionableObject).renderer != null))
        {
            renderers = ((this as CollisionableObject).renderer).GetComponentsInChildren<Renderer>();
        } else {
            renderers = gameObject.GetComponentsInChildren<Renderer>();
        }

        foreach (Renderer renderer in renderers)
        {
            // A PortalObject lets only particle renderers through, and those match neither branch
            // below, so a portal's sprite alpha stays as it is. On a TrollGem, only renderers on
            // objects carrying a TrollGem are restored, so child renderers stay hidden.
            if ((gameObject.GetComponent<PortalObject>() && !(renderer is ParticleSystemRenderer)) ||
                (gameObject.GetComponent<TrollGem>() && !renderer.GetComponent<TrollGem>()))
            {
                continue;
            }
            if (renderer is SpriteRenderer) {

                Color color = (renderer as SpriteRenderer).color;
                color.a = 1f;
                (renderer as SpriteRenderer).color = color;
                continue;
            }
            if (renderer is MeshRenderer) 
            {
                SpriteMeshRenderer spriteMeshRenderer = renderer.GetComponent<SpriteMeshRenderer>();
                Color color = spriteMeshRenderer.tint;
                color.a = 1f;
                spriteMeshRenderer.tint = color;
            }
        }

        // Paused systems resume from where HideRenderers stopped them.
        ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();
        if (particles != null)
        {
            foreach (ParticleSystem particle in particles)
            {
                particle.Play();
            }
        }
    }
}
