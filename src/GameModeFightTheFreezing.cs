/*
 * Runs a level mode whose goals are snow covers on tiles. It counts the covered tiles and tracks
 * which balls have broken a cover. When a ball dies without having broken one, and no other ball
 * from its duplicate family is still alive, it triggers a roar and then a blizzard that covers
 * more tiles. Init collects the starting snow covers with their visuals hidden, and Start then
 * runs InitBlizzard, either at once or after the blizzard tutorial ends, to reveal them. Progress
 * is read by counting the entries of gameController.goals that are still covered. Messenger events
 * for cover destruction, melting, ball conversion and duplication feed the shared dictionaries,
 * which are keyed by instance ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using UnityEngine.UI;
using System.Linq;

public class GameModeFightTheFreezing : GameMode
{
    /// <summary>
    /// Covers removed so far; UpdateGoal resyncs it to _totalCovers minus the goals still covered.
    /// </summary>
    private int _numCoversDestroyed;
    /// <summary>
    /// Every snow cover counted in the level, both the starting ones and those added by Blizzard.
    /// </summary>
    private int _totalCovers;

    /// <summary>
    /// Base number of tiles each blizzard covers, read from the level's extra string; it is 0 when
    /// that string is empty.
    /// </summary>
    private int tilesToCover;

    /// <summary>
    /// Scales the next blizzard. It is raised when a roar is already playing and reset to 1 in
    /// Blizzard. Example: tilesToCover 3 and one roar that was already playing give a multiplier of
    /// 2, so the next blizzard covers 6 tiles.
    /// </summary>
    private int tilesToCoverMultiplier = 1;

    /// <summary>
    /// Instance IDs of balls credited with breaking a cover. BallDied starts no roar for a ball
    /// found here.
    /// </summary>
    private List<int> ballsInstances = new List<int>();

    /// <summary>
    /// All CollisionableObject children captured in Init; Blizzard picks the tiles it covers from
    /// this array.
    /// </summary>
    private CollisionableObject[] objects;

    /// <summary>
    /// Tiles with a starting snow cover whose visual stays hidden until InitBlizzard shows it; the
    /// list is set to null after the reveal.
    /// </summary>
    private List<CollisionableObject> initialCovers = new List<CollisionableObject>();
    private MarshmallowAnimationController _marshmallow;

    /// <summary>
    /// Maps a duplicate ball's ID to the ID of the first ball in its chain, so duplicates of
    /// duplicates share one root.
    /// </summary>
    private Dictionary<int, int> originalDuplicatedBall = new Dictionary<int, int>();
    /// <summary>
    /// Maps a root ball ID to the IDs of every ball in its duplicate family, the root included; the
    /// entry is kept while any member is alive.
    /// </summary>
    private Dictionary<int, List<int>> twinBalls = new Dictionary<int, List<int>>();
    // Diccionario para gestionar los meltSource en cobertura que se funden
    private Dictionary<GameObject, Ball> meltedSources = new Dictionary<GameObject, Ball>();
    /// <summary>
    /// Set at the end of Init; InitBlizzard polls it so the reveal never runs before the covers are
    /// collected.
    /// </summary>
    private bool initialized;

    public override void Init()
    {
        Messenger.AddListener<GameObject, Ball>("SnowCoverDestroyed", OnSnowCoverDestroyed);
        Messenger.AddListener<Ball, Ball>("BallConverted", this.OnBallConverted);
        Messenger.AddListener<Ball, Ball>("BallDuplicated", OnBallDuplicated);
        Messenger.AddListener<Ball, GameObject>("CoverMelted", OnCoverMelted);
        initialCovers = new List<CollisionableObject>();
        gameController.goals = new List<GameObject>();

        // Only covered tiles whose cover is a SnowCover become goals. The first child of each such
        // cover is hidden here, and InitBlizzard turns it back on.
        objects = GetComponentsInChildren<CollisionableObject>();
        for (int i = 0, length = objects.Length; i < length; i++)
        {
            if (objects[i].IsCovered)
            {
                if (objects[i].cover is SnowCover)
                {
                    objects[i].cover.transform.GetChild(0).gameObject.SetActive(false);
                    initialCovers.Add(objects[i]);
                    gameController.goals.Add(objects[i].gameObject);
                    _totalCovers++;
                }
            }
        }

        // int.Parse throws if the extra text is not a whole number.
        tilesToCover = string.IsNullOrEmpty(Level.Instance.SelectedLevel.extra) ? 0 : int.Parse(Level.Instance.SelectedLevel.extra);
        UpdateGoal();
        initialized = true;
    }

    protected override void Start()
    {
        base.Start();
        // Outside the blizzard tutorial the reveal starts right away, with its half-second delay;
        // inside it, the reveal waits for the BlizzardTutorialEnd message and skips that delay.
        Tutorials currentTutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
        if (currentTutorial != Tutorials.BLIZZARD)
        {
            StartCoroutine(InitBlizzard());
        }
        else
        {
            Messenger.AddListener("BlizzardTutorialEnd", OnBlizzardTutorialEnd);
        }
    }

    private void OnBlizzardTutorialEnd()
    {
        // Unsubscribes first so the reveal runs only once.
        Messenger.RemoveListener("BlizzardTutorialEnd", OnBlizzardTutorialEnd);
        StartCoroutine(InitBlizzard(false));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener<GameObject, Ball>("SnowCoverDestroyed", OnSnowCoverDestroyed);
        Messenger.RemoveListener<Ball, Ball>("BallConverted", this.OnBallConverted);
        Messenger.RemoveListener<Ball, Ball>("BallDuplicated", OnBallDuplicated);
        Messenger.RemoveListener("BlizzardTutorialEnd", OnBlizzardTutorialEnd);
        Messenger.RemoveListener<Ball, GameObject>("CoverMelted", OnCoverMelted);
    }

    public override bool CanWinInOneMove()
    {
        // Two or fewer covered goals are treated as winnable in one move.
        return GetTrueRemainingGoals() <= 2;
    }

    public override int GetRemainingGoals()
    {
        return GetTrueRemainingGoals();
    }

    public override string GetGoalName()
    {
        return "SnowCovers";
    }

    public override float GetRemainingGoalsPercentage()
    {
        // Percentage of covers still standing. Example: 3 destroyed and 1 remaining give 3/4 =
        // 0.75, which becomes 75, so the method returns 25.
        return 100f - Mathf.Round(Mathf.Clamp01((float)this._numCoversDestroyed / (float)(_numCoversDestroyed + GetTrueRemainingGoals())) * 100f);
    }

    /// <summary>
    /// Counts goals that still exist and are covered; null entries and tiles that are no longer
    /// covered are skipped even if they remain in the list.
    /// </summary>
    private int GetTrueRemainingGoals()
    {
        int coveredGoals = 0;
        CollisionableObject collObj = null;
        for (int i = 0; i < gameController.goals.Count; i++)
        {
            if (gameController.goals[i] != null)
            {
                collObj = gameController.goals[i].GetComponent<CollisionableObject>();
                if ((collObj != null) && collObj.IsCovered)
                {
                    coveredGoals++;
                }
                collObj = null;
            }
        }
        return coveredGoals;
    }

    public override void UpdateGoal()
    {
        int actualGoal = GetTrueRemainingGoals();
        // Restore uncovered destroyed covers
        if (_totalCovers != _numCoversDestroyed + actualGoal)
        {
            // Example: with a total of 10, 6 still covered and a counter of 3, the counter is
            // reset to 4.
            _numCoversDestroyed = _totalCovers - actualGoal;
        }

        LevelType type = Level.Instance.SelectedLevel.type;
        if (type == LevelType.FIGHT_THE_FREEZING)
        {
            // Passes destroyed and total in the first pair and -1 in every other slot.
            gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _numCoversDestroyed, _totalCovers, -1, -1, -1, -1, -1, -1);
        }
        else
        {
            Debug.LogWarning(base.name + ", GameModeFightTheFreezing component: level type is different to Fight the Freezing.");
        }
        RemainingGoalsUpdated(GetRemainingGoals());
    }

    /// <summary>
    /// Stores the first ball that melted each cover, so that a later SnowCoverDestroyed for that
    /// tile with no ball can credit it.
    /// </summary>
    private void OnCoverMelted(Ball meltSource, GameObject coverMelted)
    {
        if(meltSource != null && coverMelted != null)
        {
            if(!meltedSources.ContainsKey(coverMelted))
            {
                meltedSources[coverMelted] = meltSource;
            }
        }
    }

    /// <summary>
    /// Does nothing after a win. Otherwise it removes the tile from the goals, raises the counter
    /// and refreshes the display. It then credits the hitting ball and every ball in its duplicate
    /// family with a broken cover, so none of them triggers a roar on death. With no ball, the melt
    /// source stored by OnCoverMelted is credited instead.
    /// </summary>
    private void OnSnowCoverDestroyed(GameObject tile, Ball ball)
    {
        if (_gameWon)
        {
            return;
        }
        gameController.goals.Remove(tile);
        _numCoversDestroyed++;

        UpdateGoal();

        if (ball != null)
        {
            if (!ballsInstances.Contains(ball.GetInstanceID()))
            {
                ballsInstances.Add(ball.GetInstanceID());
            }

            // Resolves the ball to its family root, so that twins are found through any duplicate
            // in the chain.
            int topParentId = originalDuplicatedBall.ContainsKey(ball.GetInstanceID()) ? originalDuplicatedBall[ball.GetInstanceID()] : ball.GetInstanceID();
            if (twinBalls.ContainsKey(topParentId))
            {
                foreach (int twinId in twinBalls[topParentId])
                {
                    if (!ballsInstances.Contains(twinId))
                    {
                        ballsInstances.Add(twinId);
                    }
                }
            }
        }
        else if (tile != null && meltedSources != null && meltedSources.ContainsKey(tile))
        {
            //Si ha senido destruida por meltSource, entonces tendremos la referencia en el diccionario del Golosinable
            if (!ballsInstances.Contains(meltedSources[tile].GetInstanceID()))
            {
                ballsInstances.Add(meltedSources[tile].GetInstanceID());
                meltedSources.Remove(tile);
            }
        }

        if (!gameAlreadyLost && !_gameWon && IsLevelWon())
        {
            // _gameWon is set before Win so that later events return early at the top of each
            // handler.
            _gameWon = true;
            gameController.Win(tile, ball);
        }
    }

    private bool IsLevelWon()
    {
        return GetTrueRemainingGoals() <= 0;
    }

    public override void NoMoreBalls()
    {
        if (_gameWon)
        {
            return;
        }

        // Cancels every pending Invoke on this component, such as a scheduled Blizzard, before
        // showing the popover.
        CancelInvoke();
        gameController.ShowMoreBallsPopover();
    }

    /// <summary>
    /// A roar starts only when the dead ball was never credited and no other member of its
    /// duplicate family is still alive. The ball is removed from both tracking structures here.
    /// </summary>
    public override void BallDied(Ball ball)
    {
        if (_gameWon)
        {
            return;
        }

        bool lastBall = true;
        if (ballsInstances.Contains(ball.GetInstanceID()))
        {
            lastBall = false;
            ballsInstances.Remove(ball.GetInstanceID());
        }

        int topParentId = originalDuplicatedBall.ContainsKey(ball.GetInstanceID()) ? originalDuplicatedBall[ball.GetInstanceID()] : ball.GetInstanceID();
        originalDuplicatedBall.Remove(ball.GetInstanceID());
        if (twinBalls.ContainsKey(topParentId))
        {
            // The root's own ID is in this list, so the family entry is dropped only after the
            // root and every duplicate have died.
            twinBalls[topParentId].Remove(ball.GetInstanceID());            
            if (twinBalls[topParentId].Count == 0)
            {
                twinBalls.Remove(topParentId);
            }
            else
            {
                lastBall = false;
            }
        }

        if (lastBall)
        {
            StartCoroutine(WaitForRoar());
        }
    }

    // Método para hacker twin balls    
    public void OnBallConverted(Ball oldBall, Ball newBall)
    {
        // Moves cover credit to the replacement ball, so that its death is treated like the old
        // ball's.
        if (ballsInstances.Contains(oldBall.GetInstanceID()))
        {
            ballsInstances.Remove(oldBall.GetInstanceID());
            ballsInstances.Add(newBall.GetInstanceID());
        }
    }

    public void OnBallDuplicated(Ball original, Ball duplicate)
    {
        // Example: when A duplicates into B and B into C, both B and C map to A, and twinBalls[A]
        // is [B, A, C].
        int topParentId = originalDuplicatedBall.ContainsKey(original.GetInstanceID()) ? originalDuplicatedBall[original.GetInstanceID()] : original.GetInstanceID();

        originalDuplicatedBall[duplicate.GetInstanceID()] = topParentId;

        if (twinBalls.ContainsKey(topParentId))
        {
            twinBalls[topParentId].Add(duplicate.GetInstanceID());
        }
        else
        {
            var twins = new List<int>();
            twins.Add(duplicate.GetInstanceID());
            twins.Add(topParentId);
            twinBalls[topParentId] = twins;
        }
    }

    /// <summary>
    /// Shows the starting covers. It optionally waits 0.5 s, polls until Init has run, roars, and
    /// waits 1.3 s. Then it turns on each cover's visual with a random stagger of up to 0.02 s and
    /// spawns appear particles, which are destroyed after 5 s.
    /// </summary>
    private IEnumerator InitBlizzard(bool initialDelay = true)
    {
        if (initialDelay)
        {
            yield return new WaitForSeconds(0.5f);
        }

        while (!initialized)
        {
            yield return new WaitForSeconds(0.25f);
        }

        // Caches _marshmallow; WaitForRoar later uses it.
        _marshmallow = FindObjectOfType<MarshmallowAnimationController>();
        if (_marshmallow != null)
        {
            _marshmallow.Roar();
        }
        else
        {
            Debug.LogError("GameModeFightTheFreezing: _marshmallow is null");
        }
        yield return new WaitForSeconds(1.3f);

        GameObject appearParticlesInstance = null;
        for (int i = 0; i < initialCovers.Count; i++)
        {
            if ((initialCovers[i] != null) && (initialCovers[i].cover != null))
            {
                if (initialCovers[i].cover.transform.childCount > 0)
                {
                    initialCovers[i].cover.transform.GetChild(0).gameObject.SetActive(true);
                }
                if (initialCovers[i].cover.appearParticles != null)
                {
                    appearParticlesInstance = Instantiate(initialCovers[i].cover.appearParticles, initialCovers[i].cover.transform.GetChild(0).position, initialCovers[i].cover.transform.GetChild(0).rotation);
                    // Parents the particles to the tile so that they move with it.
                    appearParticlesInstance.transform.SetParent(initialCovers[i].transform);
                    Destroy(appearParticlesInstance, 5f);
                }

                yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.02f));
            }
        }

        initialCovers = null;
    }

    /// <summary>
    /// Waits while GameController reports a possible win, checking every 0.5 s. It then roars and
    /// schedules Blizzard 1.5 s later. If a roar is already playing, no extra Blizzard is
    /// scheduled; the next blizzard covers one more multiple of tilesToCover instead.
    /// </summary>
    private IEnumerator WaitForRoar()
    {
        while (GameController.instance.CheckPossibleWin())
        {
            yield return new WaitForSeconds(0.5f);
        }

        if (!_marshmallow.isRoaring)
        {
            _marshmallow.Roar();
            Invoke("Blizzard", 1.5f);
        }
        else
        {
            tilesToCoverMultiplier++;
        }
    }

    /// <summary>
    /// Collects tiles that are alive and can be covered, then covers randomly picked ones until the
    /// scaled count is met or no candidates remain. Each covered tile becomes a goal and adds to
    /// _totalCovers. Example: tilesToCover 2, multiplier 3 and 4 candidates cover only 4 tiles.
    /// </summary>
    public void Blizzard()
    {
        if (_gameWon)
        {
            return;
        }

        List<CollisionableObject> tilesAlive = new List<CollisionableObject>();

        for (int i = 0, length = objects.Length; i < length; i++)
        {
            if (objects[i].IsAlive && objects[i].CanBeCovered)
            {
                tilesAlive.Add(objects[i]);
            }
        }

        int tilesToCover = this.tilesToCover * tilesToCoverMultiplier;

        // The reset happens before covering, so each skipped roar raises only the next blizzard.
        tilesToCoverMultiplier = 1;

        while (tilesToCover > 0 && tilesAlive.Count > 0)
        {
            int randomIndex = UnityEngine.Random.Range(0, tilesAlive.Count);
            if (tilesAlive[randomIndex].CanBeCovered)
            {
                tilesAlive[randomIndex].Cover(CoverType.SNOW, true, true);
                gameController.goals.Add(tilesAlive[randomIndex].gameObject);
                tilesAlive.RemoveAt(randomIndex);

                tilesToCover--;
                _totalCovers++;
            }
            else
            {
                Debug.LogError("cant be covered!!!");
            }
        }

        UpdateGoal();
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        GameModeFightTheFreezingMemento memento = new GameModeFightTheFreezingMemento();
        // Only the two counters are saved; covered goals are recounted from the tiles.
        memento.numCoversDestroyed = _numCoversDestroyed;
        memento.totalCovers = _totalCovers;
        caretaker.AddMemento(this, memento);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        GameModeFightTheFreezingMemento myMemento = memento as GameModeFightTheFreezingMemento;
        _numCoversDestroyed = myMemento.numCoversDestroyed;
        _totalCovers = myMemento.totalCovers;
        
        // UpdateGoal runs one second later through Invoke and then resyncs _numCoversDestroyed
        // against the goals that are covered at that moment.
        Invoke("UpdateGoal", 1);
    }

}
