using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// RequireComponent adds an Image when this script is added, so the error below is a fallback.
/// </summary>
[RequireComponent (typeof (Image))]
[DisallowMultipleComponent]
public class FacebookUserAvatarImage : MonoBehaviour {
  // ** Private fields
  private Image m_AvatarImage;

  /// <summary>
  /// Awake is called when the script instance is being loaded.
  /// </summary>
  private void Awake() {
    m_AvatarImage = GetComponent<Image>();
    if(m_AvatarImage == null) {
      Debug.LogError("Please Add an Image component!");   
    }
  }
}
