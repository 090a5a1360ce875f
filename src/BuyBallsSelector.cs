using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The ball-count picker of the continue offer: SelectBallsContainer's three choices, each drawn
// as a fireball when its continue comes with fire balls (AppConfig.ContinuesBoosters).
public class BuyBallsSelector : SelectBallsContainer
{
    public Sprite ballSprite;
    public Sprite fireballSprite;

    // inAppId is the selected "continueMoreBalls{n}_{tier}"; the other choices use the same tier.
    public void SetFireballSprite(string inAppId)
    {
        string tier = inAppId.Substring(inAppId.LastIndexOf('_'));
        SetSprite(ball1, "continueMoreBalls1" + tier);
        SetSprite(ball3, "continueMoreBalls3" + tier);
        SetSprite(ball5, "continueMoreBalls5" + tier);
    }

    private void SetSprite(GameObject ball, string inAppId)
    {
        List<BallType> boosters;
        bool fire = Singleton<AppConfig>.Instance.ContinuesBoosters.TryGetValue(inAppId, out boosters) && boosters.Contains(BallType.FIRE);
        ball.GetComponent<Image>().sprite = fire ? fireballSprite : ballSprite;
    }
}
