/*
 * A swinging unbreakable bucket that paints each ball hitting it with its colour. Every frame, a
 * damped pendulum step pulls the bucket back toward a zero angle. A hit adds swing from the
 * horizontal speed and, at most once every 0.5 seconds, spawns tinted drop particles as a child.
 * GetTintColor is shared with PaintSplash.
 */
using UnityEngine;
using System;

public class PaintBucket : UnbreakableObject
{
    private const float PARTICLES_WAIT_TIME = 0.5f;

    public PaintColor paintColor;

    public GameObject dropParticles;

    private float hitWait;
    private float angle;
    private float angularVelocity;

    public Texture2D[] splashTextures;

    protected override void Update()
    {
        base.Update();

        // The restoring push is proportional to the sine of the angle, converted from degrees,
        // followed by 10% damping per frame. The step is frame-based, so the swing speed depends
        // on the frame rate.
        angularVelocity -= Mathf.Sin(0.01745329f * angle) * 8;
        angularVelocity *= 0.9f;
        angle += angularVelocity;

        transform.localRotation = Quaternion.Euler(0, 0, angle);
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {

        base.Hit(ball, contactPoint, incomingVelocity, hitPower);

        // Throttles both the swing kick and the particles; contacts with a speed of 0.1 or less
        // only paint the ball.
        if (Time.time - hitWait > PARTICLES_WAIT_TIME && incomingVelocity.magnitude > 0.1f)
        {
            angularVelocity += incomingVelocity.x * 0.3f;
            GameObject spawnedDropParticles = Instantiate(dropParticles);
            // The prefab's local position is read before parenting and reapplied afterwards, so
            // the particles keep that offset relative to the bucket.
            Vector3 spawnedPosition = spawnedDropParticles.transform.localPosition;
            spawnedDropParticles.transform.SetParent(transform);
            spawnedDropParticles.transform.localPosition = spawnedPosition;

            MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
            propertyBlock.SetColor("_Color", GetTintColor(paintColor));

            foreach(Transform t in spawnedDropParticles.transform)
            {
                t.GetComponent<ParticleSystemRenderer>().material.color = GetTintColor(paintColor);
            }

            // splashTextures is indexed by the PaintColor value, so it needs an entry for each
            // colour used.
            propertyBlock.SetTexture("_MainTex", splashTextures[(int)paintColor]);

            spawnedDropParticles.GetComponent<ParticleSystemRenderer>().SetPropertyBlock(propertyBlock);

            hitWait = Time.time;
        }

        PaintBall(ball);
    }

    public virtual void PaintBall(Ball ball)
    {
        ball.Paint(paintColor);
    }

    public static UnityEngine.Color GetTintColor(PaintColor color)
    {
        switch (color)
        {
            case PaintColor.GREEN:
                return HexToColor(49746);
            case PaintColor.RED:
                return HexToColor(15409998);
            case PaintColor.PURPLE:
                return HexToColor(5977340);
            case PaintColor.YELLOW:
                return HexToColor(16041984);
            default:
                return UnityEngine.Color.black;
        }
    }

    public static UnityEngine.Color HexToColor(uint HexVal)
    {
        // Example: 0x336699 splits into 0x33, 0x66 and 0x99, which are 51, 102 and 153, giving
        // 0.2, 0.4 and 0.6.
        Byte r = (Byte)((HexVal & 0xFF0000) >> 16);
        Byte g = (Byte)((HexVal & 0xFF00) >> 8);
        Byte b = (Byte)(HexVal & 0xFF);
        return new UnityEngine.Color((float)r / 255.0f, (float)g / 255.0f, (float)b / 255.0f);
    }
}
