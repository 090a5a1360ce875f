/*
 * An unbreakable object whose hits call GetHit and play a random stone sound scaled by impact
 * speed. It never broadcasts ObjectHit. Its memento only marks it as active, and restoring
 * reactivates it.
 */
using UnityEngine;
using System;

public class NoScoreUnbreakableObjectMemento : Memento
{
    // Nothing needed...
}

public class NoScoreUnbreakableObject : UnbreakableObject
{
    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        GetHit();

        if (SoundManager.Instance.GameSounds == null)
            return;

        // Uses the same speed steps as the other bounce sounds, with a silent case added. Example:
        // speed 0.05 gives 0, speed 3 gives 0.3, and speed 8 gives 0.8.
        float volumeFactor = 1;
        if (incomingVelocity.magnitude > 12)
        {
            volumeFactor = 1f;
        }
        else if (incomingVelocity.magnitude > 7)
        {
            volumeFactor = 0.8f;
        }
        else if (incomingVelocity.magnitude > 5)
        {
            volumeFactor = 0.6f;
        }
        else if (incomingVelocity.magnitude < 0.1f)
        {
            volumeFactor = 0f;
        }
        else
        {
            volumeFactor = 0.3f;
        }

        // Play the stone sound
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.stone[
            UnityEngine.Random.Range(0, SoundManager.Instance.GameSounds.stone.Count)], volumeFactor);

    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        if (gameObject.activeSelf)
        {
            NoScoreUnbreakableObjectMemento memento = new NoScoreUnbreakableObjectMemento();
            caretaker.AddMemento(this, memento);
        }
    }

    public override void RestoreFromMemento(Memento memento)
    {
        gameObject.SetActive(true);
    }
}
