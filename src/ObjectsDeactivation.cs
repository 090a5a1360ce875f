using UnityEngine;

public class ObjectsDeactivation : MonoBehaviour {

    public GameObject[] game_objects;
    public bool others;
    private GameObject[] tagged_objects;

    /// <summary>
    /// Flips the active state of each listed object, so calling twice puts them back.
    /// </summary>
    public void ChangeObjectsStatus()
    {
        for (int i = 0; i < game_objects.Length; i++) 
        {
            game_objects[i].SetActive(!game_objects[i].activeSelf);
        }

        if (others) 
        {
            // Keeps the "Performance" tagged objects found on the first call, so a later call flips
            // the same ones along with the first list.
            if (tagged_objects == null)
                tagged_objects = GameObject.FindGameObjectsWithTag("Performance");
            for (int i = 0; i < tagged_objects.Length; i++) 
            {
                tagged_objects[i].SetActive(!tagged_objects[i].activeSelf);
            }
        }
    }
}
