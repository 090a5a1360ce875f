using System;
using UnityEngine;

//We add the required components so they are added automatically by the inspector (you won't need to add them manually)
[RequireComponent(typeof(Animator))]
public class BouncerObject : UnbreakableObject
{
    //We use this variable to change the bounce speed of the ball if you need a different speed.
    //Else it will use the same speed as the ball.(source: Ball class) 
    public bool customSpeed = false;
    public static float bounceSpeed = 12;
    public Animator animator;

    private int bouncerIndex = 0;
    private DateTime lastBouncerTime = DateTime.Now;
    private DateTime maxIndexBouncerTime = DateTime.Now;
    public float timeToResetBounceSound = 1.5f;
    private float volumeScale = 1;
    public float customBounceSpeed = 12;

    //This method is called when the ball hits the bouncer. 
    protected override void GetHit()
    {
        // Restarts the bounce animation from frame 0 even if it is already playing.
        animator.Play("Bounce", 0, 0);

        PlayBouncerSound();
        
    }

    public override bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity,
        Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult,
        out bool recalculatePrediction)
    {
        // Gummy balls bounce twice as fast off bouncers.
        float powerFactor = 1;
        //Importante: para los ball gummy no hay problema, ya que el método HasImpactEffect está sobreescrito por estos
        //para que el parámetro de impacto de energía sea false. Pero si tuviéramos otra bola que sí que quisiera impacto
        //de energía, obviamente habría que distinguirla aquí, para qué no tenga el poder extra.
        if (ball != null)
        {
            switch (ball.type)
            {
                case BallType.GUMMY:
                    powerFactor = 2;
                    break;
            }
        }
        if (!customSpeed)
        {
            // Output speed ignores incoming speed; direction is the collision normal.
            velocityResult = collisionNormal*bounceSpeed*powerFactor;
        }
        else
        {
            velocityResult = collisionNormal * customBounceSpeed * powerFactor;
        }
        recalculatePrediction = true;
        return true;
    } 

    /// <summary>
    /// Bouncing quickly steps through rising sound cues; the last one gets louder at first, then
    /// quieter the longer it repeats.
    /// </summary>
    public void PlayBouncerSound()
    {
        //We have to avoid a NullReferenceException on the next line:
        if (SoundManager.Instance.GameSounds == null)
        {
            return;
        }
        var delta = DateTime.Now - lastBouncerTime;
        // Restart after a pause longer than the reset time when on the last cue, or twice that
        // time on any cue.
        if ((delta.TotalSeconds > timeToResetBounceSound
             && bouncerIndex == SoundManager.Instance.GameSounds.bouncer.Count - 1) ||
            (delta.TotalSeconds > timeToResetBounceSound*2))
        {
            ResetBouncerPitch();
        }

        if (bouncerIndex == SoundManager.Instance.GameSounds.bouncer.Count - 1)
        {
            delta = DateTime.Now - maxIndexBouncerTime;
            // Volume is 2.1 for the first two seconds on the last cue, then drops to 0.1 by four
            // seconds.
            volumeScale = 2.1f - Mathf.Clamp((float) delta.TotalSeconds - 2, 0, 2);
        }
        else
        {
            volumeScale = 1;
        }
        
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.bouncer[bouncerIndex],
            volumeScale);
        if (bouncerIndex < SoundManager.Instance.GameSounds.bouncer.Count - 1)
        {
            bouncerIndex++;
            if (bouncerIndex == SoundManager.Instance.GameSounds.bouncer.Count - 1)
            {
                maxIndexBouncerTime = DateTime.Now;
            }
        }
        else if (bouncerIndex == SoundManager.Instance.GameSounds.bouncer.Count - 1)
        {
            // A gap over half a second on the last cue restarts its volume fade.
            var sinceLastBounce = DateTime.Now - lastBouncerTime;
            if (sinceLastBounce.TotalSeconds > 0.5)
            {
                maxIndexBouncerTime = DateTime.Now;
            }
        }

        lastBouncerTime = DateTime.Now;
    }

    public void ResetBouncerPitch()
    {
        bouncerIndex = 0;
    }
}
