/*
 * Saved snowgie state: active flag, position and dead flag, added to the mortal object state.
 */
using UnityEngine;

public class SnowgieMemento : MortalObjectMemento {
    public bool active;
    public Vector3 position;
    public bool dead;
}
