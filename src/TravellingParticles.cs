/*
 * Flies the object along a curve from origin to destination in duration seconds, with control
 * points 2.5 units above the start and below the end. It then broadcasts
 * TravellingParticlesArrived and deactivates the object two seconds later.
 */
using UnityEngine;
using System.Collections;

public class TravellingParticles : MonoBehaviour {

    public float duration = 1;

    public void Travel(Vector3 origin, Vector3 destination)
    {
        StartCoroutine(TravelCoroutine(origin, destination));
    }

	IEnumerator TravelCoroutine(Vector3 origin, Vector3 destination)
    {
        var bezierCurve = new BezierCurve(null, origin, origin + Vector3.up * 2.5f, destination - Vector3.up * 2.5f, destination);
        float t = 0;
        while (t < 1)
        {
            transform.position = bezierCurve.GetPoint(t);
            t += Time.deltaTime / duration;
            yield return null;
        }

        Messenger.Broadcast("TravellingParticlesArrived");
        yield return new WaitForSeconds(2);
        gameObject.SetActive(false);
    }
}
