/*
 * Base chest component with a flag and an overridable snowgies hook.
 */
using UnityEngine;

public class Chest : MonoBehaviour {

    public bool enableSnowgies;

    public virtual void DoChestSnowgiesAppear() {}
}
