using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Special shots 
/// Make any special skot to get a booster: 
///     -- horizontal impact (from wall to wall)
///     -- cracks on sealing
///     -- color dash
///     -- score multiplier
///     
///     Hits or number of bounces of a shot without falling into a "hole"
///     -- long shot
///     -- super slide
///     
///     Time
///     -- colossal ball
/// </summary>
[RequireComponent(typeof(TileToBooster))]
public class SpecialShots : Originator
{
    /// <summary>
    /// Award messages print only at unlockSpecialshots. At all, the tracing messages print but the
    /// award lines do not.
    /// </summary>
    public enum LogsLevel
    {
        none,
        /// <summary>
        /// Lo que sucede en SpecialShots del lado de SharedHPY
        /// </summary>
        unlockSpecialshots,
        all
    }

    // class to control special shot progress
    class SpecialShotsProgress
    {
        public bool leftWallHit = false;    // left wall has been hit
        public bool rightWallHit = false;   // right wall has been hit
        public bool bouncyBallEnable = true; // enable find the bouncy ball
        public bool scoreMultiplierEnable = true; // enable find the score multiplier

        public bool wallToWallEnable = true;     // enable the wall to wall
        public bool crackTheCeilingEnable = true;     // enable the crack the ceiling
        public bool colorDashEnable = true;     // enable color dash
        public bool superSlideEnable = true;     // enable super slide
        public bool longShotEnable = true;     // enable long shot
        public bool rimshotMasterEnable = true;     // enable ricshot master

        public int bouncesCounter = 0;   // count number of different objects hit
        public int ceilHitsCounter = 0;  // count hits to the ceil
        public int colorDashCounter = 0; // count color dash hits
        public int superSlideCounter = 0; // count super slide hits
        public int rimshotMasterCounter = 0; // count rimshot master hits

        public float lastHitTime = 0f; // used to check the time in long shot
        public float startTime = 0f;    // used to check the time in the game for colossal ball
        bool lastHitTimeInitialized = false; // used to check lastHitTime in long shot
        bool slideCounted = false;
        // puede que no sea necesario chequear el siguiente pero lo guardo por si acaso.
        CollisionableObject lastHitGoal = null;       // used to check if the same goal has been hit for color dash checking
        CollisionableObject previousCollisionableObj = null; // used to check super slide
        public CollisionableObject lastCollisionableObj = null;       // used to check super slide
        public bool colossalEnable = true;       // enable colossal ball

        public SpecialShotsProgress()
        {
            // Colossal ball time counts from when the ball is announced, whether or not it has
            // been launched.
            startTime = Time.time;
        }

        /// <summary>
        /// Actions when object has been hit
        /// </summary>
        /// <param name="objectHit"></param>
        public void OnObjectHit( CollisionableObject objectHit )
        {
            lastCollisionableObj = objectHit;

            // check last hit time
            if (!lastHitTimeInitialized)
            {
                // Set only on the first hit; after that CheckLongShot moves it forward. The first
                // hit therefore measures a gap of zero and can never be a long shot.
                lastHitTimeInitialized = true;
                lastHitTime = Time.time;
            }

            // count number of different objects hit
            bouncesCounter++;

            // check Crack the ceiling and wall to wall
            if (objectHit is LevelLimitObject)
            {
                LevelLimitObject limitObject = objectHit as LevelLimitObject;
                switch (limitObject.limit)
                {
                    case LevelLimitObject.Limit.leftWall:
                        leftWallHit = true;
                        break;
                    case LevelLimitObject.Limit.rightWall:
                        rightWallHit = true;
                        break;
                    case LevelLimitObject.Limit.ceil:
                        ceilHitsCounter++;
                        break;
                }
            }

            // check rimshot master - only one time later on "GiveRimshotMasterBooster"

            else if (objectHit is HoleLimitObject)
            {
                // Only hole limit hits count here. Because of the else, a level limit object is
                // never counted here.
                rimshotMasterCounter++;
            }

            // check color dash
            if (objectHit.isGoal && lastHitGoal != objectHit)
            {
                // Counts goal hits whose goal differs from the previous goal hit. A, A, B counts 2
                // and A, B, A counts 3.
                colorDashCounter++;
                lastHitGoal = objectHit;
            }

            // check super slide
            if (objectHit.Curve != null)
            {
                // A slide run starts at 1 on the first curve piece hit after a non-curve hit, or
                // on the first hit.
                if(previousCollisionableObj == null)
                {
                    previousCollisionableObj = objectHit;
                    superSlideCounter = 1; 
                    slideCounted = false;
                }
                else if (objectHit != previousCollisionableObj)
                {
                    // The run grows only when the piece hit is the direct Previous or Next
                    // neighbour of the last curve piece hit. Any other curve piece restarts the
                    // run at 1. Hitting the same piece again leaves the count unchanged.
                    if (objectHit == previousCollisionableObj.Previous
                        || objectHit == previousCollisionableObj.Next)
                    {
                        superSlideCounter++;
                        // GameController.instance.slides counts each run once when it reaches 6,
                        // independent of hitsSuperSlide. slideCounted is cleared whenever the run
                        // restarts or ends.
                        if (superSlideCounter >= 6 && !slideCounted)
                        {
                            slideCounted = true;
                            GameController.instance.slides++;
                        }
                    }
                    else
                    {
                        superSlideCounter = 1;
                        slideCounted = false;
                    }
                    previousCollisionableObj = objectHit;
                }
            }
            else
            {
                // Any hit on an object without a curve ends the run.
                slideCounted = false;
                previousCollisionableObj = null;
                superSlideCounter = 0;
            }
        }
    }
   

    /// <summary>
    /// Range only bounds the inspector slider; values set from code are not clamped.
    /// </summary>
    [Range(1, 100)]
    public int hitsScoreMultiplier = 20;    // number of hits to find the score multiplier

    [Range(1, 100)]
    public int hitsCrackCeiling = 2;    // number of hits to crack the ceiling
    [Range(1, 100)]
    public int hitsColorDash = 10;    // number of hits to find the good color
    [Range(1, 100)]
    public int hitsSuperSlide = 10;    // number of hits to find the super slide
    [Range(1, 20)]
    public float timeLongShot = 2;      // time needed to find the long shot
    [Range(1, 20)]
    public float timeColossalBall = 12;  // seconds in game() needed to find the colossal/bouncy ball
    [Range(1, 6)]
    public int hitsRimshotMaster = 3;   // number of hits to find the rimshot master

    public bool enableSpecialShots = true;                                    // special shots are enabled            
    public bool enableBroadcasting = true;                                    // special shots are sending broadcastings
    
    Dictionary<Ball, SpecialShotsProgress> currentSpecialShots; // current special shots per ball;

    UnityEngine.Object[] boosterCandidates = null;              // candidates to give special shots
    float actualTime = 0;                                       // used to check the time in long shot

    float pauseTime;

    public TileToBooster tileToBooster;                         // component to send the tinted tiles to the booster collection

    public int specialShots; //Hint para el menú/tutorial

    public LogsLevel logs = LogsLevel.unlockSpecialshots;       // used to reduce logs in console;

    bool inCheckBallTimeCoroutine = false; // colossal/bouncy enabled, coroutine started

    bool gamePaused = false;

    /// <summary>
    /// Unity calls this when the component is added or reset in the editor. These values mirror the
    /// field initializers and should stay in step with them.
    /// </summary>
    private void Reset()
    {
        hitsScoreMultiplier = 20;    // number of hits to find the score multiplier
        hitsCrackCeiling = 2;    // number of hits to crack the ceiling
        hitsColorDash = 10;    // number of hits to find the good color
        hitsSuperSlide = 10;    // number of hits to find the super slide
        timeLongShot = 2;      // time needed to find the long shot
        timeColossalBall = 12;  // seconds in game() needed to find the colossal/bouncy ball
        hitsRimshotMaster = 3;   // number of hits to find the rimshot master
        enableSpecialShots = true;       // special shots are enabled - changed from the options menu
        enableBroadcasting = true;
        logs = LogsLevel.unlockSpecialshots;       // used to reduce logs in console;
    }


    protected override void Start()
    {
        base.Start();

        // When disabled, currentSpecialShots stays null and no events are subscribed, so none of
        // the handlers run.
        if (enableSpecialShots)
        {
            currentSpecialShots = new Dictionary<Ball, SpecialShotsProgress>();

            if (tileToBooster == null)
            {
                // Fallback for when the field was not assigned in the inspector. RequireComponent
                // normally puts the component on the object already.
                tileToBooster = gameObject.GetComponent<TileToBooster>();
                if (tileToBooster == null)
                {
                    tileToBooster = gameObject.AddComponent<TileToBooster>();
                }
                if (tileToBooster == null)
                {
                    Debug.LogError(name + ": a TileToBooster component is required.");
                }
            }

            // subscriptions
            if (logs == LogsLevel.all) { Debug.Log("<color=green>SpecialShots Subscriptions</color>"); }
            Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);   // used to get number of booster candidates
            Messenger.AddListener<GameObject>("BallInScene", OnBallInScene);   // used to check hit sequence
            Messenger.AddListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);   // used to check hit sequence
            Messenger.AddListener<Ball, Ball>("BallConverted", OnBallConverted);   // used to copy the current ball special shot progress
            // escape conditions
            Messenger.AddListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);   // used to end the sequence
            Messenger.AddListener<Ball>("BallInTheBox", OnBallInTheBox);   // used to end the sequence
            Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);   // used to end the sequence
            Messenger.AddListener("GameWon", OnGameWon);

            Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);
        }
        else
        {
            Debug.LogWarning("Special shots are disabled.");
        }

    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        RemoveListeners();
    }

    private void RemoveListeners()
    {
        // subscriptions
        Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);   // used to get number of booster candidates
        Messenger.RemoveListener<GameObject>("BallInScene", OnBallInScene);   // used to check hit sequence
        Messenger.RemoveListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);   // used to check hit sequence
        Messenger.RemoveListener<Ball, Ball>("BallConverted", OnBallConverted);   // used to copy the current ball special shot progress

        // escape conditions
        Messenger.RemoveListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);   // used to end the sequence
        Messenger.RemoveListener<Ball>("BallInTheBox", OnBallInTheBox);   // used to end the sequence
        Messenger.RemoveListener<Ball, bool>("BallDied", OnBallDied);   // used to end the sequence

        Messenger.RemoveListener("GameWon", OnGameWon);

        Messenger.RemoveListener<bool>("PausePhysics", OnPausePhysics);
    }

    private void OnGameWon()
    {
        // Stops all tracking once the game is won. OnDestroy removes the same listeners again
        // later.
        RemoveListeners();
    }

    /// <summary>
    /// Get the number of candidates each time a new level is loaded, for the special shots count
    /// to estimate the boosters to give
    /// </summary>
    /// <param name="newCamera"></param>
    void OnLevelLoaded(Camera newCamera)
    {
        // Unsubscribes at once, so candidates are counted only for the first level loaded in this
        // component's life.
        Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);   // used to get number of booster candidates

        boosterCandidates = FindObjectsOfType(typeof(PowerupCandidate));
        if (boosterCandidates.Length == 0)
        {
            Debug.LogWarning(name + ": No se han definido candidatos a booster en el nivel.");
        }
        if (logs == LogsLevel.all) { Debug.Log( "Booster Candidates: " + boosterCandidates.Length); }
    }

    /// <summary>
    /// BallInScene sends the new ball to check
    /// </summary>
    /// <param name="ball"></param>
    void OnBallInScene(GameObject ball)
    {
        if (logs == LogsLevel.all) { Debug.Log("<color=green>SpecialShots OnBallInScene</color>"); }
        // create the special shots tracking
        Ball ballComponent = ball.GetComponent<Ball>();
        // Dictionary.Add throws if the same ball is announced twice.
        currentSpecialShots.Add(ballComponent, new SpecialShotsProgress());

        // start colossal ball / bouncy ball time checking
        // start to check the time regardless of ball launched
        if (!inCheckBallTimeCoroutine)
        {
            // Only the first ball starts the coroutine. Balls announced while it runs are found
            // when it picks the next ball to wait for.
            StartCoroutine(CheckTimeInGame(ballComponent));
        }
    }


    /// <summary>
    /// Subscribe to ObjectHit to know the sequence of objects hit
    /// </summary>
    /// <param name="objectHit"></param>
    /// <param name="ball"></param>
    void OnObjectHit(CollisionableObject objectHit, Ball ball)
    {
        // Hits after the game is won are ignored, so no shots are awarded then.
        if(GameMode.GameWon() == true)
        {
            return;
        }

        if (logs == LogsLevel.all) { Debug.Log("<color=orange>SpecialShots OnObjectHit</color>, currentSpecialShots count: " + currentSpecialShots.Count); }

        if (ball != null && objectHit != null)
        {
            if (currentSpecialShots != null && currentSpecialShots.ContainsKey(ball) == true)
            {
                currentSpecialShots[ball].OnObjectHit(objectHit);
                CheckSpecialShots(ball);
            }
        }
        else
        {
            if (logs == LogsLevel.all) { Debug.LogWarning("ball null: " + (ball == null) + ", objectHit null " + (objectHit == null)); }
        }
    }

    /// <summary>
    /// Special shots OnBallConverted directly acts over the new ball
    /// </summary>
    /// <param name="oldBall"></param>
    /// <param name="newBall"></param>
    void OnBallConverted(Ball oldBall, Ball newBall)
    {
        if (logs == LogsLevel.all) { Debug.Log("<color=orange>SpecialShots OnBallConverted</color>"); }

        if (oldBall != null)
        {
            SpecialShotsProgress specialShotsProgress;
            currentSpecialShots.TryGetValue( oldBall , out specialShotsProgress );
            if (specialShotsProgress != null)
            {
                if (newBall != null)
                {
                    // The same progress object moves to the new ball, so counters and spent shots
                    // carry over. Add throws if newBall is already tracked. The old entry is
                    // removed even when newBall is null, and its progress is then dropped.
                    currentSpecialShots.Add(newBall, specialShotsProgress);
                }
                else
                {
                    Debug.LogWarning("newBall is null");
                }
                currentSpecialShots.Remove(oldBall);
            }
        }
        else
        {
            if (logs == LogsLevel.all) { Debug.LogWarning("<color=orange>SpecialShots OnBallConverted oldBall is null.</color>"); }
        }
    }


    /// <summary>
    /// The balls get into the hole
    /// </summary>
    /// <param name="ball"></param>
    void OnBallInTheHole(Hole hole, Ball ball)
    {
        if (ball != null)
            OnBallEnd(ball);
    }

    /// <summary>
    /// The ball enter the box
    /// </summary>
    /// <param name="ball"></param>
    void OnBallInTheBox(Ball ball)
    {
        if (ball != null)
            OnBallEnd(ball);
    }

    /// <summary>
    /// When Ball Died
    /// </summary>
    /// <param name="ball"></param>
    /// <param name="normalDeath"></param>
    void OnBallDied(Ball ball, bool normalDeath)
    {        
        if (ball != null)
            OnBallEnd(ball);
    }

    void OnBallEnd(Ball ball)
    {
        if (logs == LogsLevel.all) { Debug.Log("<color=green>SpecialShots OnBallEnd</color>"); }
        // Removing a ball that is not tracked does nothing, so the three end events may arrive in
        // any order or repeat.
        currentSpecialShots.Remove(ball);
    }




    /// <summary>
    /// To be used for future time-pause. This will freeze the start time
    /// for the bouncy ball if hit during pause too.
    /// </summary>
    /// <param name="pause"></param>
    void OnPausePhysics(bool pause)
    {
        gamePaused = pause;
        if (pause)
        {
            pauseTime = Time.time;
        }
        else
        {
            // While paused, pauseTime holds the moment the pause began. On resume it becomes the
            // duration, e.g. a pause at 30 and resume at 34 gives 4.
            pauseTime = Time.time - pauseTime;
        }
    }
    

    /// <summary>
    /// Colossal Ball: check time in game
    /// </summary>
    /// <param name="ball"></param>
    /// <returns></returns>
    IEnumerator CheckTimeInGame(Ball ballToCheck)
    {
        // One coroutine serves every ball. It waits for one ball and checks it, then moves on to
        // the tracked ball with the earliest startTime. It ends when no other ball is left to wait
        // for.
        inCheckBallTimeCoroutine = true;

        float counter = 0f;
        float waitTime = timeColossalBall;
        WaitForSeconds wait = new WaitForSeconds(0.1f);
        bool gameHasBeenPaused = false;

        while (true)
        {
            // Si ya he llevado el tiempo del siguiente a checkear a 0, comprueba si se puede enchufar bouncy ball a la bola en cuestión
            while(counter < waitTime)
            {
                yield return wait;
                // Time advances in 0.1 second ticks, so a wait is rounded up to whole ticks. A
                // waitTime of 0 skips the loop entirely.
                counter += 0.1f;

                // Ticks spent here do not advance counter, so the pause is already left out of the
                // current ball's wait. The other balls measure from startTime against Time.time,
                // so they are shifted below instead.
                while (gamePaused)
                {
                    gameHasBeenPaused = true;
                    yield return wait;
                }

                // If we paused the game, we need to update every current bouncyball time to the correct time.
                // Since we don't stop this while loop since other balls may be waiting for their bouncyball time,
                // we store a pauseTime that has been updated inside OnPausePhysics with our pauseTime.
                // We don'tstop this while since we may still have balls in game waiting for the same things we are. Just to keep
                // counting their time.
                if (gameHasBeenPaused)
                {
                    gameHasBeenPaused = false;

                    if (currentSpecialShots != null)
                    {
                        foreach (Ball ball in currentSpecialShots.Keys)
                        {
                            // Ball == null its needed as we may still have SpecialShotProgress balls destroyed
                            if (ball != null && ball != ballToCheck && currentSpecialShots[ball].colossalEnable)
                            {
                                // On resume OnPausePhysics leaves the pause duration in pauseTime.
                                // Example: paused at 30 and resumed at 34 adds 4 seconds. The
                                // progress is a class instance, so the field changes in place
                                // without altering the dictionary being enumerated.
                                currentSpecialShots[ball].startTime += pauseTime;
                            }
                        }
                    }
                }
            }

            // It's time for the first/next ball to retrieve it's bouncy ball
            counter = 0f;
            if (ballToCheck != null && currentSpecialShots != null && currentSpecialShots.ContainsKey(ballToCheck))
            {
                CheckColossalBall(ballToCheck, currentSpecialShots[ballToCheck]);
            }

            // Get soonest ball to retrieve it's bouncy ball and set the waiting time is soon as possible.
            float nextWait = float.MaxValue; // Hint: If I remove the bouncy ball the others will never have to wait an unnecessary while loop more.
            Ball nextBallToCheck = null;

            if (currentSpecialShots != null)
            {
                foreach (Ball ball in currentSpecialShots.Keys)
                {
                    // Ball == null its needed as we may still have SpecialShotProgress balls destroyed
                    if (ball != null && ball != ballToCheck  && currentSpecialShots[ball].colossalEnable && currentSpecialShots[ball].startTime < nextWait)
                    {
                        nextWait = currentSpecialShots[ball].startTime;
                        nextBallToCheck = ball;
                    }
                }
            }

            if (nextBallToCheck != null)
            {
                // Delay until the chosen ball reaches timeColossalBall seconds in play. It is
                // floored at 0, so a ball already overdue is checked on the next pass. Example:
                // timeColossalBall 12, startTime 5 and now 14 give a wait of 3 seconds.
                waitTime = Mathf.Clamp(currentSpecialShots[nextBallToCheck].startTime + timeColossalBall - Time.time, 0, float.MaxValue);
                ballToCheck = nextBallToCheck;
            }
            else
            {
                break;
            }
        }

        inCheckBallTimeCoroutine = false;
    }

    /// <summary>
    /// Check the balls with special cases to give boosters
    /// </summary>
    /// <param name="ball"></param>
    void CheckSpecialShots(Ball ball)
    {
        // Every check runs on each hit in this order. Each shot's Enable flag lets it fire at most
        // once per ball, yet one hit can award several shots. The ball must be tracked, which
        // OnObjectHit ensures before calling.
        if (ball != null)
        {
            // check score multiplier
            CheckScoreMultiplier(ball, currentSpecialShots[ball]);
        }
        if (ball != null)
        {
            // check wall to wall
            CheckWallToWall(ball, currentSpecialShots[ball]);
        }
        if (ball != null)
        {
            // check crack the ceiling
            CheckCrackTheCeiling(ball, currentSpecialShots[ball]);
        }
        if (ball != null)
        {
            // check color dash
            CheckColorDash(ball, currentSpecialShots[ball]);
        }
        if (ball != null)
        {
            // check super slide
            CheckSuperSlide(ball, currentSpecialShots[ball]);
        }
        if (ball != null)
        {
            // check long shot
            CheckLongShot(ball, currentSpecialShots[ball]);
        }
        if (ball != null)
        {
            // check rimshot master
            CheckRimshotMaster(ball, currentSpecialShots[ball]);
        }
    }


    /// <summary>
    /// Colossal ball: check if any ball has reached enough time in the game
    /// </summary>
    /// <param name="ball"></param>
    /// <param name="specialShotProgress"></param>
    void CheckColossalBall(Ball ball, SpecialShotsProgress specialShotProgress)
    {
        
        if (specialShotProgress.colossalEnable)
        {
            specialShotProgress.colossalEnable = false;
            ManageSpecialShot(ball, SpecialShot.bouncyBall);
            // boosterCandidates is set only in OnLevelLoaded, so these broadcasts need LevelLoaded
            // to have arrived before the first award.
            if (enableBroadcasting) { Messenger.Broadcast<Ball, int, int>("BouncyBall", ball, 0, boosterCandidates.Length); }
            if (logs == LogsLevel.unlockSpecialshots) { Debug.Log("<color=green>SpecialShots: COLOSSAL BALL</color>"); }
        }
    }

    /// <summary>
    /// Score multiplier
    /// </summary>
    /// <param name="ball"></param>
    /// <param name="specialShotProgress"></param>
    void CheckScoreMultiplier(Ball ball, SpecialShotsProgress specialShotProgress)
    {
        
        if (specialShotProgress.scoreMultiplierEnable && specialShotProgress.bouncesCounter >= hitsScoreMultiplier)
        {
            specialShotProgress.scoreMultiplierEnable = false;
            ManageSpecialShot(ball, SpecialShot.scoreMultiplier);
            if (enableBroadcasting) { Messenger.Broadcast<Ball, int, int>("ScoreMultiplier", ball, 1, boosterCandidates.Length); }
            if (logs == LogsLevel.unlockSpecialshots) { Debug.Log("<color=green>SpecialShots: SCORE MULTIPLIER</color>"); }
        }

    }

    /// <summary>
    /// After hitting both lateral walls give a fire ball
    /// </summary>
    /// <param name="ball"></param>
    /// <param name="specialShotProgress"></param>
    void CheckWallToWall(Ball ball, SpecialShotsProgress specialShotProgress)
    {
        
        if (specialShotProgress.wallToWallEnable && specialShotProgress.leftWallHit && specialShotProgress.rightWallHit)
        {
            specialShotProgress.wallToWallEnable = false;
            ManageSpecialShot(ball, SpecialShot.wallToWall);
            if (enableBroadcasting) { Messenger.Broadcast<Ball, int, int>("WallToWall", ball, 2, boosterCandidates.Length); }
            if (logs == LogsLevel.unlockSpecialshots) { Debug.Log("<color=green>SpecialShots: WALL TO WALL</color>"); }
        }
    }

    /// <summary>
    /// Check number of ceil hits. if the number  is acomplished give the booster
    /// </summary>
    /// <param name="ball"></param>
    /// <param name="specialShotProgress"></param>
    void CheckCrackTheCeiling(Ball ball, SpecialShotsProgress specialShotProgress)
    {
        if (specialShotProgress.crackTheCeilingEnable && specialShotProgress.ceilHitsCounter >= hitsCrackCeiling)
        {
            specialShotProgress.crackTheCeilingEnable = false;
            ManageSpecialShot(ball, SpecialShot.crackTheCeiling);
            if (enableBroadcasting) { Messenger.Broadcast<Ball, int, int>("CrackTheCeiling", ball, 3, boosterCandidates.Length); }
            if (logs == LogsLevel.unlockSpecialshots) { Debug.Log("<color=green>SpecialShots: CRACK THE CEILING</color>"); }
        }
    }

    /// <summary>
    /// Check number of color dash hits. if the number is acomplished give the booster
    /// </summary>
    /// <param name="ball"></param>
    /// <param name="specialShotProgress"></param>
    void CheckColorDash(Ball ball, SpecialShotsProgress specialShotProgress)
    {   
        if (specialShotProgress.colorDashEnable && specialShotProgress.colorDashCounter >= hitsColorDash)
        {
            specialShotProgress.colorDashEnable = false;
            // ScoredSpecialShot is sent at the last object's position regardless of
            // enableBroadcasting. Only the named broadcast is gated.
            if (specialShotProgress != null && specialShotProgress.lastCollisionableObj != null) { Messenger.Broadcast<Vector3, SpecialShot>("ScoredSpecialShot", specialShotProgress.lastCollisionableObj.transform.position, SpecialShot.colorDash); }
            if (enableBroadcasting) { Messenger.Broadcast("ColorDash"); }
            if (logs == LogsLevel.unlockSpecialshots) { Debug.Log("<color=green>SpecialShots: COLOR DASH</color>"); }
        }
    }


    /// <summary>
    /// Check number of super slide hits. if the number is acomplished give the booster
    /// </summary>
    /// <param name="ball"></param>
    /// <param name="specialShotProgress"></param>
    void CheckSuperSlide(Ball ball, SpecialShotsProgress specialShotProgress)
    {
        if (specialShotProgress.superSlideEnable && specialShotProgress.superSlideCounter >= hitsSuperSlide)
        {
            specialShotProgress.superSlideEnable = false;
            if (specialShotProgress != null && specialShotProgress.lastCollisionableObj != null) { Messenger.Broadcast<Vector3, SpecialShot>("ScoredSpecialShot", specialShotProgress.lastCollisionableObj.transform.position, SpecialShot.superSlide); }
            if (enableBroadcasting) { Messenger.Broadcast("SuperSlide"); }
            if (logs == LogsLevel.unlockSpecialshots) { Debug.Log("<color=green>SpecialShots: SUPER SLIDE</color>"); }
        }
    }

    /// <summary>
    /// Check the time between hits. if the time is acomplished give the long shot
    /// </summary>
    /// <param name="ball"></param>
    /// <param name="specialShotProgress"></param>
    void CheckLongShot(Ball ball, SpecialShotsProgress specialShotProgress)
    {
        // Compares the gap since the previous hit with timeLongShot. Example: hits at 3.0 and 5.5
        // with timeLongShot 2 give a gap of 2.5 and award the shot. Once awarded, lastHitTime
        // stops moving, but the flag is then false, so it no longer matters.
        if (specialShotProgress.longShotEnable)
        {
            // check the time between hits
            actualTime = Time.time;
            // if the time pass has been superated
            if (actualTime - specialShotProgress.lastHitTime >= timeLongShot )
            {
                specialShotProgress.longShotEnable = false;
                if (specialShotProgress != null && specialShotProgress.lastCollisionableObj != null) { Messenger.Broadcast<Vector3, SpecialShot>("ScoredSpecialShot", specialShotProgress.lastCollisionableObj.transform.position, SpecialShot.longShot); }
                if (enableBroadcasting) { Messenger.Broadcast("LongShot"); }
                if (logs == LogsLevel.unlockSpecialshots) { Debug.Log("<color=green>SpecialShots: LONG SHOT</color>"); }
            }
            else
            {
                specialShotProgress.lastHitTime = actualTime;
            }
        }
    }


    /// <summary>
    /// Check number of horiiontal strips to give a rimshot master booster
    /// </summary>
    /// <param name="ball"></param>
    /// <param name="specialShotProgress"></param>
    void CheckRimshotMaster(Ball ball, SpecialShotsProgress specialShotProgress)
    {
        if (specialShotProgress.rimshotMasterEnable && specialShotProgress.rimshotMasterCounter >= hitsRimshotMaster)
        {
            specialShotProgress.rimshotMasterEnable = false;
            if (specialShotProgress != null && specialShotProgress.lastCollisionableObj != null) { Messenger.Broadcast<Vector3, SpecialShot>("ScoredSpecialShot", specialShotProgress.lastCollisionableObj.transform.position, SpecialShot.rimshotMaster); }
            ManageSpecialShot(ball, SpecialShot.rimshotMaster);
            if (enableBroadcasting) { Messenger.Broadcast<Ball, int, int>("RimshotMaster", ball, 7, boosterCandidates.Length); }
            if (logs == LogsLevel.unlockSpecialshots) { Debug.Log("<color=green>SpecialShots: RIMSHOT MASTER</color>"); }
        }
    }






    /// <summary>
    /// Send broadcastings to other components to simulate special shots
    /// </summary>
    /// <param name="ball"></param>
    /// <param name="specialShot"></param>
    void ManageSpecialShot(Ball ball, SpecialShot specialShot)
    {
        // Counted for every shot passed in, even one that maps to no booster. colorDash,
        // superSlide and longShot never call this method, so they are not counted.
        specialShots++;

        Booster booster = Booster.none;

        // Only these four shots map to a booster. rimshotMaster and any other shot leave it at
        // none and never reach tileToBooster.
        switch (specialShot)
        {
            case SpecialShot.bouncyBall:
                booster = Booster.growingBall;
                break;
            case SpecialShot.wallToWall:
                booster = Booster.fireBall;
                break;
            case SpecialShot.crackTheCeiling:
                booster = Booster.doubleBall;
                break;
            case SpecialShot.scoreMultiplier:
                booster = Booster.scoreMultBall;
                break;
        }

        bool isBoosterUnlocked = Level.Instance.IsBoosterUnlocked(booster, Singleton<SaveManager>.Instance.User.MaxLevel);

        // A booster is handed over only if it is unlocked for the player's highest level reached
        // and the cannon still has balls to fire.
        if (booster != Booster.none && isBoosterUnlocked && GameController.instance.cannon.RemainingBalls() > 0)
        {
            tileToBooster.AddSpecialShot(ball, specialShot,booster);
        }
    }

    // -------------------------------------------------------
    /// <summary>
    /// Used for testing purposes only
    /// sets a special shot for the current ball
    /// </summary>
    /// <param name="specialShot"></param>
    public void TestSpecialShot(SpecialShot specialShot)
    {
        // Passes a null ball, so any booster goes to tileToBooster with no ball attached.
        ManageSpecialShot(null, specialShot);
    }
    /// <summary>
    /// Save this component back-up
    /// </summary>
    /// <param name="caretaker"></param>
    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // The memento carries no data, and inactive objects save nothing.
        if (this.gameObject.activeSelf)
        {
            caretaker.AddMemento(this, new Memento());
        }
    }

    /// <summary>
    /// Restore this component from back-up
    /// </summary>
    /// <param name="memento"></param>
    public override void RestoreFromMemento(Memento memento)
    {
        if (currentSpecialShots != null)
        {
            // Restoring only drops all per-ball progress. No ball is tracked again until
            // BallInScene announces it.
            currentSpecialShots.Clear();
        }
    }
}
