/*
 * Builds a level's leaderboard from the logged-in player and their friends, with one instantiated
 * row per entry ordered by score. Load clears any previous rows and remembers the level. It fills
 * rows only when a user is logged in, and it records the player's index. AnimateSwap moves two
 * rows past each other at once, and ScrollFollowPlayer drives the ScrollRect between two rows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LeaderboardUI : MonoBehaviour
{
    private static int _lastPlayerScore = 0;
    public GameObject leaderboardElement;
    public Transform content;
    private GameObject[] leaderboardRows;
    private ScrollRect _scrollRect;
    private int playerPos = 0;
    
    private float animationStayTime = 0.4f;
    private float animationMoveTime = 0.2f;

    int lastLevelLoaded = -1;

    public ScrollRect ScrollRect
    {
        get
        {
            if (_scrollRect == null)
            {
                _scrollRect = GetComponent<ScrollRect>();
            }
            return _scrollRect;
        }
    }

    /// <summary>
    /// Initialices a leaderboard for a level.
    /// </summary>
    public void Load(int levelToLoad)
    {
        // Old rows are cleared before the login check, so a logged-out load leaves the leaderboard
        // empty.
        EraseLeaderboard();
        lastLevelLoaded = levelToLoad;
        if (!FrozenPeggleFacebookManager.IsUserLogged)
        {
            return;
        }
        // The player and every friend with a score on this level, best first.
        List<KeyValuePair<FacebookUser, int>> entries = new List<KeyValuePair<FacebookUser, int>>();
        // The player is always listed, even with a score of zero, while friends appear only with a
        // positive score.
        entries.Add(new KeyValuePair<FacebookUser, int>(FacebookSession.User, Singleton<SaveManager>.Instance.User.GetScore(levelToLoad)));
        foreach (MobileUser friend in FacebookSession.Friends)
        {
            if (friend.GetScore(levelToLoad) > 0)
            {
                entries.Add(new KeyValuePair<FacebookUser, int>(friend, friend.GetScore(levelToLoad)));
            }
        }
        // Sorting is descending by score, so index i shows position i + 1.
        entries.Sort((a, b) => b.Value.CompareTo(a.Value));
        leaderboardRows = new GameObject[entries.Count];
        for (int i = 0; i < entries.Count; i++)
        {
            leaderboardRows[i] = Instantiate(leaderboardElement, content);
            LeaderboardElementUI row = leaderboardRows[i].GetComponent<LeaderboardElementUI>();
            row.firstName.text = entries[i].Key.FirstName;
            row.position.text = (i + 1).ToString();
            row.score.text = entries[i].Value.ToString();
            row.playerBackground.SetActive(entries[i].Key == FacebookSession.User);
            if (entries[i].Key == FacebookSession.User)
            {
                playerPos = i;
            }
        }
    }

    public void SetScroll()
    {
    }

    /// <summary>
    /// Loads the leaderboard that is showed at the end of level.
    /// </summary>
    public void LoadEndLevelLeaderboard()
    {
    }

    private void EraseLeaderboard()
    {
        // Rows are destroyed only when the first entry still exists. The array is then dropped, so
        // a repeat call does nothing.
        if (leaderboardRows != null && leaderboardRows.Length > 0 && leaderboardRows[0] != null)
        {
            for (int i = 0; i < leaderboardRows.Length; i++)
            {
                Destroy(leaderboardRows[i]);
            }
            leaderboardRows = null;
        }
    }

    public void StartLeaderboardAnimation()
    {
        StartCoroutine(ClimbToTop());
    }

    private IEnumerator ClimbToTop()
    {
        yield return null;
    }

    private IEnumerator AnimateSwap(LeaderboardElementUI up, LeaderboardElementUI down, float duration)
    {
        // Each row aims at the other's current world height. At t = 0 the first Climb frame leaves
        // up's position unchanged, so Fall still reads the starting height.
        StartCoroutine(up.Climb(down.container.transform.position.y, duration));
        StartCoroutine(down.Fall(up.container.transform.position.y, duration));
        yield return new WaitForSeconds(duration);
    }

    private IEnumerator ScrollFollowPlayer(ScrollRect scrollRect, int startPos, int endPos, int posCount)
    {
        // Rows are counted from the bottom as posCount - pos - 1. With 10 rows and startPos 2 that
        // gives 7, which is passed with the range 0 to posCount - 4 onto 0 to 1 and clamped.
        scrollRect.verticalNormalizedPosition = Mathf.Clamp01(MathUtils.Remap(posCount - startPos - 1, 0, posCount - 4, 0, 1));

        float speed = 0.35f;
        yield return new WaitForSeconds(0.8f);

        float endScrollPos = Mathf.Clamp01(MathUtils.Remap(posCount - endPos - 1, 0, posCount - 4, 0, 1));

        // The position only grows, at 0.35 per second. If it already starts at or above
        // endScrollPos, the loop is skipped and the position is set directly.
        while (scrollRect.verticalNormalizedPosition < endScrollPos) 
        {
            scrollRect.verticalNormalizedPosition += Time.deltaTime * speed;
            yield return null;
        }
        scrollRect.verticalNormalizedPosition = endScrollPos;
    }
}
