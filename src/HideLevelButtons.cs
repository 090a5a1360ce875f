/*
 * A debug toggle that shows or hides the pedestals and relabels its child Text with the opposite
 * action.
 */
using UnityEngine;
using UnityEngine.UI;

public class HideLevelButtons : DebugElement {
    public GameObject pedestals;
    bool active = true;
    public void HideButtons() {
        active = !active;
        GetComponentInChildren<Text>().text = active?"HideButtons":"ShowButtons";
        pedestals.SetActive(active);
    }
}
