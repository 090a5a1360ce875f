/*
 * Replaces this placeholder with a spawned Resources prefab that takes the placeholder's position,
 * rotation, parent and local scale.
 */
using UnityEngine;

public class CompanionDummy : MonoBehaviour {
    public Character character;
    [Tooltip("Name of the prefab to load from resources")]
    public string prefab;
    public CompanionDummy()
    {

    }
    public GameObject Instantiate()
    {
        var res = Resources.Load<GameObject>(prefab);
        res = Object.Instantiate(res, transform.position, transform.rotation) as GameObject;
        res.transform.SetParent(transform.parent);
        // This is set after parenting, so it matches the placeholder under the same parent.
        res.transform.localScale = transform.localScale;
        return res;
    }
}
