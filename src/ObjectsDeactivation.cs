using UnityEngine;

public class ObjectsDeactivation : MonoBehaviour {

    public GameObject[] game_objects;
    public bool others;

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
            // Replaces the list with the "Performance" tagged objects, so a later call flips those
            // instead of the first list.
            game_objects = GameObject.FindGameObjectsWithTag("Performance");
            for (int i = 0; i < game_objects.Length; i++) 
            {
                game_objects[i].SetActive(!game_objects[i].activeSelf);
            }
        }
    }
}
