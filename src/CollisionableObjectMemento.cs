using UnityEngine;

/// <summary>
/// Data holder for default sprite, texture and color, plus cover and effect-check flags.
/// </summary>
public class CollisionableObjectMemento : Memento {

    public Sprite defaultSprite;
    public Texture defaultTexture;
    public bool isCovered;
    public bool activateEffectCheck;
    public Color defaultColor = Color.white;

}
