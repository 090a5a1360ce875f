using System;
using UnityEngine;
using UnityEngine.UI;

// The offer panel that fits one pack icon: its root and the texts an active offer fills in.
[Serializable]
public class CoinsShopOfferElement
{
    public GameObject parent;
    public Text upText;
    public Text downText;
    public Text oldPrice;
}
