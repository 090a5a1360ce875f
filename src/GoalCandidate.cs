/*
 * A Candidate with an inspector weight from 1 to 1000, reset to 1.
 */
using UnityEngine;

public class GoalCandidate : Candidate {
    [Range(1, 1000)] public int weight = 1;

    private void Reset() {
        weight = 1;
    }
}
