/*
 * Activates the covers named by the dictionary keys as indices, setting each one's hit resistance
 * and snow cover flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class HoleCovers : MonoBehaviour {
    public HoleCover[] covers;

    public void Init(Dictionary<int, int> holeCoversResistances, bool showSnowgieCovers) {        
        foreach(KeyValuePair<int, int> pair in holeCoversResistances) {
            // Keys outside the array and resistances of zero or below are skipped, and those
            // covers stay as they were.
            if (pair.Key >= 0 && pair.Key < covers.Length && pair.Value > 0) {
                covers[pair.Key].showSnowgieCovers = showSnowgieCovers;
                covers[pair.Key].gameObject.SetActive(true);
                covers[pair.Key].hitsResistance = pair.Value;
            }
        }
    }
}
