/*
 * Declares a Fireball subtype with no added members, so it behaves as Fireball.
 */
using UnityEngine;

public class StickyFireball : Fireball {

}
