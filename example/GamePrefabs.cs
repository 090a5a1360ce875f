// The prefabs the game scene loads by path or keeps in its fields: the ball, effects, score signs, characters
// and the in-game popovers.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class GamePrefabs
{
    public static void Register()
    {
        Resources.RegisterPrefab("LevelPopoverLandscape", LevelPopover);
        foreach (Character c in Enum.GetValues(typeof(Character)))
        {
            Character ch = c;
            Resources.RegisterPrefab("OnDemand/Game/Characters/" + c, () => Companion(ch));
        }
    }

    // An effect: a particle system that removes itself, with an optional script of the effect.
    public static GameObject Fx(string name, Type script = null)
    {
        return Engine.Prefab(() =>
        {
            GameObject go = GameScene.Go(name);
            go.AddComponent<ParticleSystem>();
            go.AddComponent<ParticleSystemRenderer>();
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
        return Engine.Prefab(() =>
        {
            GameObject go = GameScene.Go("Ball");
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<CircleCollider2D>().radius = 0.2f;
            Ball ball = go.AddComponent<Ball>();
            ball.radius = 0.2f;
            ball.splashParticle = Fx("Splash");
            ball.extraBallParticle = Fx("ExtraBall");
            ball.ballInBoxParticle = Fx("BallInBox");
            GameScene.Wire(ball, "extraBallElevationCurve extraBallTravelCurve");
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

    public static ElsaAnimationController Character(Character c, Transform parent)
    {
        GameObject go = GameScene.Go(c.ToString(), parent, 11f);
        go.AddComponent<Animator>();
        CharacterAnimationController ctrl = (CharacterAnimationController)go.AddComponent(c == global::Character.ELSA ? typeof(ElsaAnimationController) : typeof(CompanionAnimationController));
        ctrl.character = c;
        return ctrl as ElsaAnimationController;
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
            go.AddComponent<CompanionAnimationController>().character = c;
        }
        return go;
    }

    // The result screen: score and stars after a win, the lose panel, and the more-balls offer.
    static GameObject LevelPopover()
    {
        GameObject go = GameScene.Go("LevelPopoverLandscape");
        go.AddComponent<RectTransform>();
        go.AddComponent<Animator>();
        go.AddComponent<CanvasGroup>();
        LevelPopoverLandscape p = go.AddComponent<LevelPopoverLandscape>();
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
        p.continueButton.onClick.AddListener(p.ContinueButtonClicked);
        p.retryButton.onClick.AddListener(p.RetryButtonClicked);
        p.buyBallsButton.onClick.AddListener(p.BuyBallsButtonClicked);
        p.closeContinueButton.onClick.AddListener(p.CloseContinueButtonClicked);
        return go;
    }
}
