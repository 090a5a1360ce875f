using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FacebookSelectableFriendList : MonoBehaviour {
  protected List<FBFriendProxy> m_friendList = new List<FBFriendProxy>();
  protected List<FacebookUser> m_selectedFriends = new List<FacebookUser>();
  protected List<string> m_excludeIds = null;

  // ** Serialized Inspector fields
  public enum ListType { ALL_FRIENDS, APP_FRIENDS, INVITABLE_FRIENDS };
  public ListType friendsToShow = ListType.ALL_FRIENDS;
  public RectTransform FB_FriendsParentPanel;
  public GameObject FB_FriendUI_Prefab;
  public InputField SearchInputField;
  public GameObject NoFriendsText;
  public GameObject FacebookButton;
  public GameObject SelectAllToggle;

  // ** MonoBehaviour Events
  /// <summary>
  /// Awake this instance.
  /// </summary>
  void Awake() {
    // These checks only log; Awake carries on even when a reference is missing.
    if (FB_FriendsParentPanel == null) {
      Debug.LogError("[FacebookSelectableFriendList] - Awake: Please assign the Panel to contains the friends");
    }

    if (FB_FriendUI_Prefab == null) {
      Debug.LogError("[FacebookSelectableFriendList] - Awake: Please assign the User UI Prefab");
    }          
  }
  
  /// <summary>
  /// Start this instance.
  /// </summary>
  private void Start() {
    ReloadList();
  }   

  /// <summary>
  /// Clears the list and the selection, then refreshes the 'No Friends' label for the ListType.
  /// </summary>
  private void CreateList() {
    // Both lists are emptied before the refresh, so the notice below reflects an empty list.
    m_friendList.Clear();
    m_selectedFriends.Clear();
    ShowNoFriends(false);
    FacebookButton.SetActive(false);

    // For APP_FRIENDS neither handler runs, so the notice state set above stays.
    if(friendsToShow == ListType.ALL_FRIENDS || friendsToShow == ListType.INVITABLE_FRIENDS) {
      OnHandleFriends(true);
      OnHandleInvitableFriends(true);
    }
  }

  private void Update() {
    // The select-all toggle shows only when the counts match, including when both lists are empty.
    SelectAllToggle.SetActive(m_selectedFriends.Count == m_friendList.Count);
  }

  /// <summary>
  /// Raises the destroy event.
  /// </summary>
  private void OnDestroy() {
  }
  // ** Public Methods
public void FilterList() {
    // Shows the notice regardless of how many friends are listed.
    ShowNoFriends(true);
  }

  /// <summary>
  /// Add a friend in the selected friend list.
  /// </summary>
  /// <param name="friend">Facebook Friend.</param>
  public virtual void AddFriend(FacebookUser friend) {
    // Duplicates are ignored so each friend counts once against the list size compared in Update.
    if(m_selectedFriends.Contains(friend)) return;

    m_selectedFriends.Add(friend);
  }

  /// <summary>
  /// Deletes the friend.
  /// </summary>
  /// <param name="friend">Facebook Friend.</param>
  public virtual void DelFriend(FacebookUser friend) {
    // Removing a friend that is not selected does nothing.
    if(!m_selectedFriends.Contains(friend)) return;

    m_selectedFriends.Remove(friend);
  }

  /// <summary>
  /// Sets the type of the list c.f. ListType enum
  /// </summary>
  /// <param name="newType">New type.</param>
  public virtual void SetListType(int newType) {
    // Picking the current type does nothing; any other value rebuilds the list.
    if(newType != (int)friendsToShow) {
      friendsToShow = (ListType)newType;

      ReloadList();
    }
  }

  /// <summary>
  /// Completely reload the UI from scratch.
  /// </summary>
  public virtual void ReloadList() {
    // Just to make sure all our wrapper UI prefabs are indeed destroyed...
    foreach(FBFriendProxy aElement in gameObject.GetComponentsInChildren<FBFriendProxy>(true)) {
      if(aElement != null) {
        // DestroyImmediate removes rows at once, so CreateList never sees stale ones; the true
        // flag includes inactive rows.
        DestroyImmediate(aElement.gameObject);
      }
    }

    CreateList();
  }

  /// <summary>
  /// Based on the number of friends currently in the list and given force, shows or hides
  /// the 'No Friends To Show' label.
  /// </summary>
  /// <param name="force">If set to <c>true</c> force.</param>
  protected virtual void ShowNoFriends(bool force = false) {
    // A null list counts as empty and force overrides the count; a missing label is skipped.
    if(force || m_friendList == null) {
      if(NoFriendsText != null) {
        NoFriendsText.SetActive(true);
      }
    } else if(NoFriendsText != null) {
      NoFriendsText.SetActive(m_friendList.Count == 0);
    }
  }
  

  // ** Facebook Events
  /// <summary>
  /// When the call to retrieve the Facebook user's friends returns, refreshes the 'No Friends' label.
  /// </summary>
  private void OnHandleFriends(bool ok) {
    if (FrozenPeggleFacebookManager.IsUserLogged) {
      foreach (FacebookUser friend in FacebookSession.Friends) {
        CreateFriend(friend);
      }
    }
    ShowNoFriends();
  }

  /// <summary>
  /// When the call to retrieve the Facebook user's invitable friends returns, refreshes the 'No Friends' label.
  /// </summary>
  private void OnHandleInvitableFriends(bool ok) {
    ShowNoFriends();
  }


  // ** Helper Methods

  private void CreateFriend(FacebookUser friend) {
    FBFriendProxy row = Instantiate(FB_FriendUI_Prefab, FB_FriendsParentPanel).GetComponent<FBFriendProxy>();
    row.NameText.text = friend.Name;
    m_friendList.Add(row);
  }


  /// <summary>
  /// Raises the user logged in event.
  /// </summary>
  void OnUserLoggedIn() {
    ReloadList();
  }

  /// <summary>
  /// Raises the user logged out event.
  /// </summary>
  void OnUserLoggedOut(bool loggedOut) {
    // A false flag leaves the list as it is.
    if(loggedOut) {
      ReloadList();
    }
  }
}
