/*
 * Snow heap that shrinks with each hit and saves its scale along with the other mortal state, so a
 * restore brings its size back.
 */
using UnityEngine;

public class SnowHeapMemento : MortalObjectMemento {
    public Vector3 scale;
}

public class SnowHeap : MortalObject
{
    private Transform myTransform;

    [Range(0.3f, 0.9f)]
    public float scaleReduction = 0.5f;    

    protected override void Start() {
        base.Start();
        myTransform = transform;
    }

    protected override void GetHit() {
        // Each hit multiplies the scale, so with 0.5 two hits leave a quarter of the original
        // size.
        myTransform.localScale = myTransform.localScale * scaleReduction;
    }

    protected override void OnSaveToMemento(Caretaker caretaker) {

        // Save initial state
        if (gameObject.activeSelf) {

            SnowHeapMemento memento = new SnowHeapMemento();

            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null) {
                // With an illuminated reference the sprite is saved, otherwise the tint; without a
                // SpriteRenderer, the renderer's _Diffuse texture is saved instead.
                if (illuminated != null)
                    memento.defaultSprite = spriteRenderer.sprite;
                else
                    memento.defaultColor = spriteRenderer.color;
            }
            else
                memento.defaultTexture = GetComponent<Renderer>().material.GetTexture("_Diffuse");

            memento.hits = _hits;
            memento.scale = transform.localScale;

            caretaker.AddMemento(this, memento);
        }
    }

    public override void RestoreFromMemento(Memento memento) {
        // The base state is restored first, then the saved scale.
        base.RestoreFromMemento(memento);
        SnowHeapMemento snowHeapMemento = memento as SnowHeapMemento;
        transform.localScale = snowHeapMemento.scale;
    }
}
