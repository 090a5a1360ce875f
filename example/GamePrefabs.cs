// The prefabs the game scene loads by path or keeps in its fields: the ball, effects, score signs, characters
// and the in-game popovers.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class GamePrefabs
{
    public static void Register()
    {
        // The tutorials' own pieces, each loaded by the name the tutorial manager holds.
        Tutorial<IntroSecuence>("Intro", "blackText ball handCursor mask arrow arrowposByaspect");
        Tutorial<SuperAimTutorial>("SuperAim", "aimIcon pointIcon blackTex ballIcon arrowIcon indicatorBallHighlightParticles arrowParticles line");
        Tutorial<BoostersPackTutorial>("BoostersPack", "aimIcon");
        // The sun blast's guide marks the middle of the board as where the bomb goes.
        Tutorial<SunBlastTutorial>("SunBlast", "aimIcon lastClic cursor blackTex sunBlastTutorialTarget", t =>
        {
            t.sunBlastTutorialTarget.localPosition = new Vector3(0f, 8f, 0f);
            GameScene.Wire(GameScene.Add<TutoSunBlastHandMovement>("Hand", t.transform), "moveCurve alphaCurve tutorialParent destination hand cursor");
        });
        // The 3D touch guide shows its popover once the level is in.
        Resources.RegisterPrefab("OnDemand/Game/Tutorial/Touch3D", () => GameScene.Add<Touch3DTutorial>("Touch3D").gameObject);
        // The guides that only show and play their animation; the blizzard's shows its eleventh part at its second step.
        foreach (string guide in "Colored Torch Heart Holes Blizzard Paint PullSnowgies GrowingBall Snowgies Spiral Fireball DoubleBall ScoreMultiplier Shockwave".Split(' '))
        {
            string name = guide;
            Resources.RegisterPrefab("OnDemand/Game/Tutorial/" + name, () =>
            {
                GameObject go = GameScene.Go(name);
                go.AddComponent<Animator>();
                for (int i = 0; name == "Blizzard" && i < 11; i++)
                {
                    GameScene.Go("Part" + i, go.transform).SetActive(false);
                }
                return go;
            });
        }
        Resources.RegisterPrefab("OnDemand/Game/Snowgies", Snowgies);
        Resources.RegisterPrefab("LevelPopoverLandscape", LevelPopover);
        Resources.RegisterPrefab("SettingsPopoverLandscape", Settings);
        Resources.RegisterPrefab("Touch3DPopover", () => Popover<Touch3DPopover>("Touch3DPopover").gameObject);
        foreach (Character c in Enum.GetValues(typeof(Character)))
        {
            Character ch = c;
            Resources.RegisterPrefab("OnDemand/Game/Characters/" + c, () => Companion(ch));
        }
    }

    // A tutorial's prefab: its animator and its script with the pieces it moves.
    static void Tutorial<T>(string name, string fields, Action<T> more = null) where T : MonoBehaviour
    {
        Resources.RegisterPrefab("OnDemand/Game/Tutorial/" + name, () =>
        {
            T t = GameScene.Add<T>(name);
            t.gameObject.AddComponent<Animator>();
            GameScene.Wire(t, fields);
            more?.Invoke(t);
            return t.gameObject;
        });
    }

    // An effect: a particle system that removes itself, with an optional script of the effect.
    public static GameObject Fx(string name, Type script = null, string child = null)
    {
        return Engine.Prefab(() =>
        {
            GameObject go = GameScene.Go(name);
            go.AddComponent<ParticleSystem>();
            go.AddComponent<ParticleSystemRenderer>();
            if (child != null)
            {
                GameScene.Add<ParticleSystem>(child, go.transform);
            }
            if (script != null)
            {
                go.AddComponent(script);
            }
            else
            {
                go.AddComponent<SelfDestroy>().timeToDie = 2f;
            }
            return go;
        });
    }

    public static GameObject Ball()
    {
        return Ball<Ball>("Ball", BallType.NORMAL).gameObject;
    }

    // A ball of a kind, with its trail; the kinds it turns into are set by GameScene.BuildBoosters.
    public static T Ball<T>(string name, BallType type, Action<T> more = null) where T : Ball
    {
        return Engine.Prefab(() =>
        {
            GameObject go = GameScene.Go(name);
            go.layer = LayerMask.NameToLayer("Ball");
            go.AddComponent<SpriteRenderer>();
            // No gravity of its own: a shot ball is given it when its simulated flight ends.
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<CircleCollider2D>().radius = 0.2f;
            T ball = go.AddComponent<T>();
            ball.type = type;
            ball.radius = 0.2f;
            ball.trail = GameScene.Add<ParticleSystem>("Trail", go.transform).gameObject;
            ball.trail.AddComponent<ParticleSystemRenderer>();
            ball.splashParticle = Fx("Splash");
            ball.extraBallParticle = Fx("ExtraBall");
            ball.ballInBoxParticle = Fx("BallInBox");
            GameScene.Wire(ball, "extraBallElevationCurve extraBallTravelCurve");
            more?.Invoke(ball);
            return go;
        }).GetComponent<T>();
    }

    // A booster circle of the board (the kind TileToBooster puts in a tile's place), made ready by its kind.
    public static GameObject Circle<T>(string name, Action<T> set) where T : BoosterObject
    {
        return Engine.Prefab(() =>
        {
            T c = LevelScenes.Tile<T>(null, 0f, 0f, false, 0.8f, 0f);
            c.name = name;
            c.gameObject.AddComponent<Animator>();
            c.hitParticles = c.deathParticles = Fx(name + "Hit");
            c.trail = GameScene.Go("Trail", c.transform);
            c.trail.SetActive(false);
            set(c);
            return c.gameObject;
        });
    }

    // A bomb: a trigger on a still body, lighting up the tiles it overlaps until it explodes.
    public static GameObject Bomb<T>(string name, float radius) where T : Bomb
    {
        return Engine.Prefab(() =>
        {
            GameObject go = GameScene.Go(name, null, 0f, 0f, "Bomb");
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            CircleCollider2D trigger = go.AddComponent<CircleCollider2D>();
            trigger.isTrigger = true;
            trigger.radius = radius;
            T bomb = go.AddComponent<T>();
            bomb.radius = radius;
            bomb.explosionParticles = Fx(name + "Explosion");
            return go;
        });
    }

    public static GameObject ScoreSign()
    {
        return Engine.Prefab(() =>
        {
            ScoreSign sign = GameScene.Add<ScoreSign>("ScoreSign");
            GameScene.Wire(sign, "textMeshPro colorCurve scaleCurve positionCurve");
            sign.textMeshPro.gameObject.AddComponent<MeshRenderer>();
            sign.maxScore = 1000f;
            sign.animationDuration = 1f;
            return sign.gameObject;
        });
    }

    // The snowgies of the pre-level power-up: they carry a box over the middle hole; a ball that falls in
    // goes back to the cannon.
    static GameObject Snowgies()
    {
        GameSnowgies s = GameScene.Add<GameSnowgies>("Snowgies", null, 0f, GameScene.Bottom + 0.6f);
        s.gameObject.AddComponent<Animator>();
        GameScene.Wire(s, "rotationReference appearSound snowgiesRunning");
        GameScene.Box("Box", s.transform, -1.5f, 0.4f, 0.2f, 0.8f, "Box");
        GameScene.Box("Box", s.transform, 1.5f, 0.4f, 0.2f, 0.8f, "Box");
        GameScene.Box("BoxBottom", s.transform, 0f, 0f, 3f, 0.2f, "BoxBottom");
        return s.gameObject;
    }

    static GameObject Companion(Character c)
    {
        GameObject go = GameScene.Go(c.ToString());
        go.AddComponent<Animator>();
        if (c == global::Character.MARSHMALLOW)
        {
            go.AddComponent<MarshmallowAnimationController>().particles = GameScene.Go("Particles", go.transform);
        }
        else
        {
            CompanionAnimationController ctrl = go.AddComponent<CompanionAnimationController>();
            ctrl.character = c;
            ctrl.congratsStates = 3;
        }
        return go;
    }

    static T Popover<T>(string name) where T : Popover
    {
        GameObject go = GameScene.Go(name);
        go.AddComponent<RectTransform>();
        go.AddComponent<Animator>();
        go.AddComponent<CanvasGroup>();
        return go.AddComponent<T>();
    }

    // The pause screen: quit, retry, close.
    static GameObject Settings()
    {
        SettingsPopover p = Popover<SettingsPopover>("SettingsPopoverLandscape");
        GameScene.Wire(p, "quitButton retryButton levelName objetiveText ornament1 ornament2 panelTransform replayKitPanel replayKitPopup");
        p.replayKitPanel.SetActive(false);
        p.replayKitPopup.SetActive(false);
        p.quitButton.AddComponent<Button>().onClick.AddListener(p.GiveUp);
        p.retryButton.AddComponent<Button>().onClick.AddListener(p.Retry);
        GameScene.Add<Button>("CloseButton", p.transform).onClick.AddListener(p.CloseSettingsPopover);
        return p.gameObject;
    }

    // The result screen: score and stars after a win, the lose panel, and the more-balls offer.
    static GameObject LevelPopover()
    {
        LevelPopoverLandscape p = Popover<LevelPopoverLandscape>("LevelPopoverLandscape");
        GameObject go = p.gameObject;
        GameScene.Wire(p, "levelName panelParent ribbon lightAnimator lightestAnimator starEmpty1 star1 starEmpty2 star2 starEmpty3 star3 frameTopFill ribbonImage background backgroundEffect backgroundTopLeft backgroundTopRight snowHeap leaderboard closeButton closeNoHighscoresButton inviteButton playButtonParticles playButtonAnimator");
        GameScene.Wire(p, "continueButton retryButton buyBallsButton closeContinueButton continueText winMessage loseMessage continueMessage bonusLabel normalLabel destinationScore mainScore bonusScoreCounter numBalls cost goalsLeft snowgiesRender ornaments replayKitButton continueDeal continueDiscount continueNormalPrice starFillCurve selectBalls");
        GameScene.Add<RectTransform>("Side", p.panelParent.transform);
        GameScene.Add<RectTransform>("Main", p.panelParent.transform);
        p.leaderboard.content = p.leaderboard.transform;
        p.leaderboardGO = p.leaderboard.gameObject;
        foreach (GameObject star in new[] { p.star1, p.star2, p.star3 })
        {
            GameScene.Add<Image>("Fill", star.transform);
            GameScene.Go("Particles", star.transform).SetActive(false);
        }
        GameScene.Go("Score", p.destinationScore.transform);
        p.destinationScore.transform.SetParent(GameScene.Go("ScorePanel", go.transform).transform, false);
        GameScene.Add<Animator>("Snowgies", GameScene.Go("Frame", p.snowgiesRender.transform).transform).gameObject.SetActive(false);
        GameScene.BuildGoals(p.goalsLeft.transform);
        BuyBallsSelector selector = p.selectBalls.AddComponent<BuyBallsSelector>();
        p.selectBalls.AddComponent<RectTransform>();
        p.selectBalls.AddComponent<BoxCollider2D>();
        GameScene.Wire(selector, "ball1 ball3 ball5 ballSprite fireballSprite");
        foreach (GameObject ball in new[] { selector.ball1, selector.ball3, selector.ball5 })
        {
            ball.AddComponent<Image>();
        }
        p.cost.text = "0";
        foreach (Component c in new Component[] { p.continueButton, p.retryButton, p.buyBallsButton, p.closeContinueButton, p.winMessage, p.loseMessage })
        {
            c.gameObject.SetActive(false);
        }
        p.continueMessage.SetActive(false);
        p.replayKitButton.SetActive(false);
        p.closeButton.AddComponent<Button>().onClick.AddListener(p.CloseButtonClicked);
        p.closeNoHighscoresButton.AddComponent<Button>().onClick.AddListener(p.CloseButtonClicked);
        p.continueButton.onClick.AddListener(p.ContinueButtonClicked);
        p.retryButton.onClick.AddListener(p.RetryButtonClicked);
        p.buyBallsButton.onClick.AddListener(p.BuyBallsButtonClicked);
        p.closeContinueButton.onClick.AddListener(p.CloseContinueButtonClicked);
        return go;
    }
}
