/*
 * Keeps the life count in the saved user data and refills one life per lifeRefillTime seconds of
 * app time. Timed infinite lives are tracked through a PlayerPrefs expiration measured on the same
 * seconds scale. Setting Lives raises OnLivesUpdate, and a Messenger "LivesUpdated" broadcast is
 * relayed to that same event. LoseLive starts the countdown by storing WaitTime. The RefillByTime
 * coroutine, started once from Init, advances WaitTime as lives return and saves the user.
 */
using UnityEngine;
using System.Collections;
using System;

public class LivesSystem : Singleton<LivesSystem>
{
    private readonly string LIVES_KEY = "Lives";
    private readonly string MAX_LIVES_KEY = "MaxLives";
    private readonly string LIVES_TIME_KEY = "LivesTime";

    public static bool HasInfiteLivesForever = true;

    // Tiempo por defecto para la regeneración de vidas, en segundos (= 30 minutos)
    public int lifeRefillTime = 30 * 60;

    public int MaxLives
    {
        get { return 5; }
    }

    public int Lives
    {
        get { return Singleton<SaveManager>.Instance.User.Lives; }
        set {
            Singleton<SaveManager>.Instance.User.Lives = value;
            if (OnLivesUpdate != null) OnLivesUpdate();
        }
    }

    public long WaitTime
    {
        // Clamped to the current time, so a stored value in the future counts as now, and GetTimer
        // never exceeds lifeRefillTime.
        get { return Math.Min(long.Parse(Singleton<SaveManager>.Instance.User.WaitTime), TimeSeconds()); }
        set { Singleton<SaveManager>.Instance.User.WaitTime = value.ToString(); }
    }

    public bool HasInfiteLives
    {
        // True until the stored expiration second has passed.
        get { return PlayerPrefs.GetInt("infinite_lives_expiration", 0) >= Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate; }
    }

    private bool isInitialized = false;

    // Variables auxiliares para el cálculo de fecha-hora
    private long time;
    private int hours;

    public event Action OnLivesUpdate;

    private void Awake()
    {
        Init();
    }

    public void Init()
    {
        // Awake and any external caller share this guard, so the listener and coroutine are set up
        // only once.
        if (isInitialized)
        {            
            return;
        }

        isInitialized = true;

        Messenger.AddListener("LivesUpdated", OnLivesUpdatedCallback);
        Messenger.MarkAsPermanent("LivesUpdated");

        if (OnLivesUpdate != null) OnLivesUpdate();

        StartCoroutine(RefillByTime());
    }

    private IEnumerator RefillByTime()
    {
        WaitForSeconds wait = new WaitForSeconds(1);

        while (true)
        {
            if (Lives >= MaxLives)
            {
                yield return wait;
                continue;
            }

            long now = TimeSeconds();
            if (now - WaitTime >= lifeRefillTime)
            {
                // Catches up after time away by advancing WaitTime one interval per life. For
                // example, WaitTime 1000, now 4700 and interval 1800 add two lives and leave
                // WaitTime at 4600, which keeps the 100 s already elapsed toward the next life.
                while (Lives < MaxLives && now - WaitTime >= lifeRefillTime)
                {
                    WaitTime += lifeRefillTime;
                    AddLive();
                }

                Singleton<SaveManager>.Instance.SaveLocalUser(false);
            }

            yield return wait;
        }
    }

    void OnLivesUpdatedCallback()
    {
        if (OnLivesUpdate != null)
            OnLivesUpdate();
    }

    public long TimeSeconds()
    {
        return Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate;
    }

    private void AddLive()
    {
        if (Lives < MaxLives) Lives++;
    }

    public void AddLives(int livesToAdd)
    {
        // Clamped to 0..MaxLives, so a negative argument removes lives.
        Lives = Mathf.Clamp(Lives + livesToAdd, 0, MaxLives);
        Singleton<SaveManager>.Instance.SaveLocalUser(false);
    }

    public void LoseLive()
    {
        if (Lives <= 0 || HasInfiteLivesForever || HasInfiteLives)
            return;

        // Only a loss from a full count starts a new countdown; below max, the running countdown
        // keeps its progress.
        if (Lives == MaxLives) WaitTime = TimeSeconds();

        Lives--;
        Singleton<SaveManager>.Instance.SaveLocalUser(false);
    }

    // Restituye todas las vidas
    public void RefillLives()
    {
        Lives = MaxLives;
    }

    // Tiempo restante hasta que se regenere una vida o hasta que expire la energía ilimitada, si la tenemos
    public long GetTimer()
    {
        // Seconds until infinite lives expire, otherwise until the next refill; e.g. an interval
        // of 1800 with 600 s elapsed gives 1200.
        return HasInfiteLives ? PlayerPrefs.GetInt("infinite_lives_expiration") - Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate : lifeRefillTime - (TimeSeconds() - WaitTime);
    }

    public void GiveInfiniteLives(float hours)
    {
        int secondsForInfiniteLives = Mathf.FloorToInt(hours * 60 * 60);
        int previousLivesTime = PlayerPrefs.GetInt("infinite_lives_expiration", 0);

        if (previousLivesTime > 0 && previousLivesTime > Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate)
        {
            // Time left on an active grant is added, so a 1.5 hour grant with 200 s remaining
            // expires 5600 s from now.
            secondsForInfiniteLives += previousLivesTime - Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate;
        }

        PlayerPrefs.SetInt("infinite_lives_expiration", Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate + secondsForInfiniteLives);
        RefillLives();
    }

    public string GetTimerString()
    {
        time = GetTimer();

        // E.g. 3725 s gives hours 1 and "01:02:05"; 125 s gives "02:05".
        hours = Mathf.FloorToInt(time / 60 / 60);
        if (hours >= 1)
        {
            // Modo HH:MM:SS
            return hours.ToString("00") + ":" + ((time - (hours * 60 * 60)) / 60).ToString("00") + ":" + (time % 60).ToString("00");
        }
        else
        {
            // Modo MM:SS
            return (time / 60).ToString("00") + ":" + (time % 60).ToString("00");
        }
    }

    public override void OnDestroy()
    {        
        Messenger.RemoveListener("LivesUpdated", OnLivesUpdatedCallback);
        base.OnDestroy();
    }
}
