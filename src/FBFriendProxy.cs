/*
 * Holds a friend row's name label and reports its selection from the toggle's state.
 */
using UnityEngine;
using UnityEngine.UI;

public class FBFriendProxy : MonoBehaviour {
	public bool IsSelected {         
   get {             
    return SelectedToggle.isOn;         
   }     
  }

  // UI refs
  public Text NameText;
  public Toggle SelectedToggle;
}
