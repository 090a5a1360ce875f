using System;
using UnityEngine;

// Rim sprites of a coin shop entry: one for the best-value pack, one for a pack on offer.
[Serializable]
public class CoinsShopElementBackground
{
    public Sprite bestValueBGSprite;
    public Sprite offerBGSprite;
}
