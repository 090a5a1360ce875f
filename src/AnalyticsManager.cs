/*
 * Turns game events into named analytics events and hands them to an AnalyticsWrapper. Initialize
 * must receive a non-null wrapper before anything is recorded, because Send drops every event
 * while no wrapper is set. The event methods that have bodies pack their arguments into
 * alternating name, value pairs for Send, which folds them into a dictionary for the wrapper; the
 * methods with empty bodies record nothing. The first instance to run Awake claims the shared
 * instance and persists across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class AnalyticsManager : Singleton<AnalyticsManager>
{
    public static int gameStartCounter = 0;
    public static bool mainLoading = false;
    /// <summary>
    /// Only gates the success log in Initialize. Start clears it outside debug builds, but if
    /// Initialize runs before Start, the Inspector value still applies.
    /// </summary>
    public bool enableLogs = true;

    private const string REWARD_LOCATION = "Saga Map";
    private const string ITEM_NAME = " Gold Coins";
    private const string SEND_RECEIVE_LOCATION = "Saga Map Messages";

    /// <summary>
    /// Set only by Initialize. While it is null, every event is discarded without an error.
    /// </summary>
    private AnalyticsWrapper analytics = null;
    /// <summary>
    /// Not serialized by Unity, so it starts false on each run. It turns true once a non-null
    /// wrapper arrives and is never reset here.
    /// </summary>
    [System.NonSerialized]
    public bool initialized = false;

    private string levelName;
    private int lastLevelDataCodifiedIndex = -1;

    /// <summary>
    /// Constructor.
    /// </summary>
    public AnalyticsManager()
    {
    }

    private void Awake()
    {
        // A later instance neither replaces the registered one nor is marked to survive scene
        // loads.
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Initialization method. Checks if we are on debug mode or not.
    /// </summary>
    void Start()
    {
        // Start runs after Awake, so this overrides any Inspector setting in release builds.
        if (!Debug.isDebugBuild)
        {
            enableLogs = false;
        }
    }
      
    /// <summary>
    /// Initialize the Analytics Manager, if it is possible.
    /// </summary>
    /// <param name="wrapper">The Analytics Manager wrapper.</param>
    public void Initialize(AnalyticsWrapper wrapper)
    {

        // A repeat call is not rejected: after the warning, a non-null wrapper replaces the
        // current one.
        if (analytics != null)
        {
            Debug.LogWarning("Analytics Wrapper wasn't null.");
        }

        // A null wrapper leaves any earlier wrapper and the initialized flag untouched, so events
        // keep going to the old wrapper or stay dropped.
        if (wrapper != null)
        {

            analytics = wrapper;

            initialized = true;

            // initialized is always true at this point, so only enableLogs decides whether the
            // message appears.
            if (enableLogs && initialized)
            {
                Debug.Log("<color=green>Analytics Manager initialized.</color>");
            }
        }
        else
        {
            // we can't initialise it.
            Debug.LogError("Analytics wrapper is null.");
        }
    }

    public void PlayerInfo()
    {
        // With no saved user, the event is still sent, with an empty id and zero level and coins.
        FrozenUser user = Singleton<SaveManager>.Instance.User;
        Send("PlayerInfo", "player_id", user != null ? user.FBUserID : string.Empty, "max_level", user != null ? user.MaxLevel : 0, "coins", user != null ? user.Coins : 0);
    }

    public void UserInfo()
    {
    }

    public void InAppCurrencyAction(string player_id, float amount, string item, int quantity, string context,
                                    string action, float balance, string type, int level, string currency = "coins")
    {
        // Each name comes directly before its value, so reordering or dropping one argument shifts
        // every later pair in the dictionary.
        Send("InAppCurrencyAction", "player_id", player_id, "amount", amount, "item", item, "quantity", quantity, "context", context, "action", action, "balance", balance, "type", type, "level", level, "currency", currency);
    }  

    public void GameAction(string context, string action, string type, string message, int level, string player_id = "")
    {
        // player_id defaults to empty rather than null, so the key is still sent with an empty
        // value.
        Send("GameAction", "context", context, "action", action, "type", type, "message", message, "level", level, "player_id", player_id);
    }

    public void PaymentAction(string currency, string locale, string amount_paid, string item, int quantity,
                                    string type, string context, int level)
    {
    }

    public void FailedReceipt(string itemId, string receiptId, int errorCode)
    {
    }

    public void TestAB(string testABName)
    {
        Send("TestAB", "test_ab", testABName);
    }

    public void Timing(string context, string location, string elapsed_time, string path_name, string result)
    {
        Send("Timing", "context", context, "location", location, "elapsed_time", elapsed_time, "path_name", path_name, "result", result);
    }
   
    public void PageView(string location, string page_url, string message)
    {
        Send("PageView", "location", location, "page_url", page_url, "message", message);
    }

    public void NavigationAction(string button_pressed, string from_location, string to_location, string target_url = "")
    {
        Send("NavigationAction", "button_pressed", button_pressed, "from_location", from_location, "to_location", to_location, "target_url", target_url);
    }

    public void LevelStarted(LevelData level)
    {
    }

    public void LevelFinishedSuccess(LevelData level, string remainingMoves)
    {
    }

    public void LevelFinishedFail(LevelData level, string completedPercentaje)
    {
    }

    public void LevelQuit(LevelData level, string completedPercentaje)
    {
    }

    public void LevelRetry(LevelData level)
    {
    }

    public void UsePowerup(LevelData level, string powerups)
    {
    }

    public void EarnPowerup(LevelData level, string powerups)
    {

    }

    public void DailyReward(string rewardItemName)
    {
    }

    public void OutOfLives(LevelData level)
    {
    }

    public void SendFacebookMessage(string sentItem)
    {
    }

    public void ReceiveFacebookMessage(string receivedItem)
    {
    }

    public void LogFTUE(string ftueEvent)
    {
        Send("LogFTUE", "ftue_event", ftueEvent);
    }

    public void CompleteTutorialStep(string tutorialStep)
    {
        Send("CompleteTutorialStep", "tutorial_step", tutorialStep);
    }   

    public void SendInviteUnlockSocialGate(LevelData previousLevel, string fbFriendId)
    {
    }

    public void PaidUnlockSocialGate(LevelData previousLevel)
    {
    }

    public void ReceiveHelpUnlockSocialGate(LevelData previousLevel, string fbFriendId)
    {
    }

    public void SendFacebookHeart(LevelData level, string fbFriendId)
    {
    }

    public void ReceiveFacebookHeart(LevelData level, string fbFriendId)
    {
    }

    public void SendFacebookInvitation(LevelData level, string fbFriendId)
    {
    }

    public void SentFacebookInvitation(LevelData level, string fbFriendId)
    {
    }

    public void Rebounds(LevelData level, string rebounds)
    {
        // level must not be null. Its index is computed before Send runs, even when no wrapper is
        // set and the event will be dropped.
        Send("Rebounds", "level", level.AnalyticsCodifiedIndex(), "rebounds", rebounds);
    }

    public void SpecialShots(LevelData level, string specialShots)
    {
        Send("SpecialShots", "level", level.AnalyticsCodifiedIndex(), "special_shots", specialShots);
    }

    public void Slides(LevelData level, string slides)
    {
        Send("Slides", "level", level.AnalyticsCodifiedIndex(), "slides", slides);
    }

    public void UsedBoosters(LevelData level, string booster_name)
    {
        Send("UsedBoosters", "level", level.AnalyticsCodifiedIndex(), "booster_name", booster_name);
    }

    public void EarnedBoosters(LevelData level, string booster_name)
    {
        Send("EarnedBoosters", "level", level.AnalyticsCodifiedIndex(), "booster_name", booster_name);
    }     

    public void SpendMoney(float amount, string itemName, LevelData level)
    {
    }

    // Hands one event to the wrapper, its parameters given as name, value pairs.
    private void Send(string name, params object[] pairs)
    {
        // Events sent before Initialize are discarded, not queued for later.
        if (analytics == null)
        {
            return;
        }
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // Reads the array two at a time. For example, ("TestAB", "test_ab", "B") yields
        // {"test_ab": "B"}. An odd count throws at pairs[i + 1], and a non-string name throws on
        // the cast.
        for (int i = 0; i < pairs.Length; i += 2)
        {
            // The indexer overwrites, so a repeated name keeps only its last value.
            parameters[(string)pairs[i]] = pairs[i + 1];
        }
        analytics.LogEvent(name, parameters);
    }
}
