using System.Collections;
using UnityEngine;

/// <summary>
/// Banner of a special shot. It scores the shot's points, grows from where the shot happened to
/// the middle of the screen, waits there, then shrinks onto the next plain ball in the cannon,
/// which becomes the earned booster ball. Timing and curves come from SpecialShotsMessageConfig.
/// </summary>
public class SpecialShotMessage : MonoBehaviour
{
    public void ShowMessage(TileToBooster tileToBooster, SpecialShotsMessageConfig config, Booster booster, int points)
    {
        if (points > 0)
        {
            GameController.instance.scoreManager.AddScore(points);
            GameController.instance.scoreManager.ShowScore(transform.position, points, true);
        }
        if (SoundManager.Instance.GameSounds != null)
        {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.specialShot);
        }
        StartCoroutine(Animate(tileToBooster, config, booster));
    }

    private IEnumerator Animate(TileToBooster tileToBooster, SpecialShotsMessageConfig config, Booster booster)
    {
        Vector3 origin = transform.position;
        Vector3 center = Camera.main != null ? new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, origin.z) : origin;
        for (float t = 0f; t < 1f; t += Time.deltaTime * config.effectSpeed)
        {
            transform.position = Vector3.Lerp(origin, center, Evaluate(config.moveCurve, t));
            transform.localScale = config.vectorAllOne * Mathf.Lerp(1f, config.scaleFactor, Evaluate(config.scaleCurve, t));
            yield return null;
        }
        transform.position = center;
        transform.localScale = config.vectorAllOne * config.scaleFactor;
        yield return new WaitForSeconds(config.timeInCenter);

        // The banner flies onto the next plain ball, which is claimed only when it lands, so that
        // two banners in flight together load two balls.
        GameObject next = tileToBooster.cannon.pool.GetBalls().Find(b => b != null && b.GetComponent<Ball>().type == BallType.NORMAL);
        Vector3 target = next != null ? new Vector3(next.transform.position.x, next.transform.position.y, center.z) : center;
        for (float t = 0f; t < 1f; t += Time.deltaTime * config.effectSpeed)
        {
            transform.position = Vector3.Lerp(center, target, Evaluate(config.closeMoveCurve, t));
            transform.localScale = config.vectorAllOne * Mathf.Lerp(config.scaleFactor, 0f, Evaluate(config.closeScaleCurve, t));
            yield return null;
        }

        Ball ball = tileToBooster.FindBoosterCandidate();
        if (ball != null)
        {
            tileToBooster.ReplaceBall(ball, Cannon.GetBallType(booster));
        }
        Destroy(gameObject);
    }

    // A curve left unset runs linearly.
    private static float Evaluate(AnimationCurve curve, float t)
    {
        return curve != null && curve.length > 0 ? curve.Evaluate(t) : t;
    }
}
