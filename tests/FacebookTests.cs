/*
 * Tests the Facebook parts of the game, first signed out and then signed in: the cover's login
 * button, the invite friend list and the level popover's leaderboard. FriendList builds the list
 * inactive, wires its fields and a row prefab, then activates it. Names and Rows read back what
 * the UI shows. The sign-in is undone in finally, so a failed assertion still signs out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FacebookTests
{
    // The invite screen's friend list, wired as its prefab: the rows' panel and prefab, the notice, the login button.
    static FacebookSelectableFriendList FriendList()
    {
        GameObject go = new GameObject("FriendList");
        go.SetActive(false);
        FacebookSelectableFriendList list = go.AddComponent<FacebookSelectableFriendList>();
        GameScene.Wire(list, "FB_FriendsParentPanel NoFriendsText FacebookButton SelectAllToggle");
        // The row prefab comes from a factory, and each row gets a wired name text and a selected
        // toggle.
        list.FB_FriendUI_Prefab = Engine.Prefab(() =>
        {
            FBFriendProxy row = GameScene.Add<FBFriendProxy>("FriendRow");
            GameScene.Wire(row, "NameText SelectedToggle");
            return row.gameObject;
        });
        go.SetActive(true);
        Engine.RunFrame();
        return list;
    }

    static List<string> Names(FacebookSelectableFriendList list)
    {
        List<string> names = new List<string>();
        foreach (FBFriendProxy row in list.GetComponentsInChildren<FBFriendProxy>())
        {
            names.Add(row.NameText.text);
        }
        return names;
    }

    static List<string> Rows(LevelPopoverMap popover)
    {
        List<string> rows = new List<string>();
        foreach (LeaderboardElementUI row in popover.leaderboard.content.GetComponentsInChildren<LeaderboardElementUI>())
        {
            // A row reads as position, first name and score, with a trailing * when the player's
            // own background shows.
            rows.Add(row.position.text + " " + row.firstName.text + " " + row.score.text + (row.playerBackground.activeSelf ? " *" : ""));
        }
        return rows;
    }

    static MobileUser Friend(string id, string name, int levelOneScore)
    {
        MobileUser friend = new MobileUser { FBUserID = id, Name = name, FirstName = name.Split(' ')[0] };
        // A score of 0 leaves level one unscored for that friend.
        if (levelOneScore > 0)
        {
            friend.SetScore(new Level.LevelIndex(0, 0).CodifiedIndex, levelOneScore);
        }
        return friend;
    }

    [Fact]
    public void SignedOutTheCoverHidesTheLoginButtonAndNoFriendsShowAndSignedInTheFriendsAndTheLevelsLeaderboardShow()
    {
        string dir = MapRun.Install(MapRun.Won(1));
        Host.Setup(dir);
        Host.Boot();
        Assert.True(Host.RunUntil(() => MapController.instance != null && Object.FindObjectOfType<CoverCameraAnimation>() != null, 900));
        Engine.RunFrame();
        FacebookButton login = Object.FindObjectOfType<CoverCameraAnimation>().FacebookButton.GetComponent<FacebookButton>();
        Assert.False(login.gameObject.activeSelf);
        Run.Map(dir);

        FacebookSelectableFriendList list = FriendList();
        Assert.True(list.NoFriendsText.activeSelf);
        Assert.Empty(Names(list));
        LevelPopoverMap popover = MapRun.Tap(1);
        Assert.True(popover.IsShowed);
        Assert.Empty(Rows(popover));
        popover.CloseButtonClickedMap();
        Assert.True(Host.RunUntil(() => !Overlay.Instance.IsShowed, 300));

        try
        {
            FacebookSession.SignIn(new FacebookUser { FBUserID = "me", Name = "Kai Berg", FirstName = "Kai" },
                new List<MobileUser> { Friend("f1", "Ana Ruiz", 900), Friend("f2", "Bo Chen", 0), Friend("f3", "Cy Dale", 300) });
            list.ReloadList();
            Assert.Equal(new[] { "Ana Ruiz", "Bo Chen", "Cy Dale" }, Names(list));
            Assert.False(list.NoFriendsText.activeSelf);

            // The old popover is hidden and the level tapped again, so the leaderboard is built
            // with the signed-in friends.
            popover.gameObject.SetActive(false);
            popover = MapRun.Tap(1);
            // Rows are ranked by score: Ana 900, the player 600, Cy 300. Bo has no score and is
            // left out, and only the player's row is marked.
            Assert.Equal(new[] { "1 Ana 900", "2 Kai 600 *", "3 Cy 300" }, Rows(popover));
            Assert.Empty(Engine.exceptions);
        }
        finally
        {
            FacebookSession.SignOut();
        }
    }
}
