using System;
using UnityEngine;

// The pack icons of the coin shop; CoinsShopElement picks one by the field name given in the
// in-app config ("icon1".."icon6").
[Serializable]
public class CoinsShopElementIcon
{
    public Sprite icon1;
    public Sprite icon2;
    public Sprite icon3;
    public Sprite icon4;
    public Sprite icon5;
    public Sprite icon6;
}
