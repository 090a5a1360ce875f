/*
 * Fills a branch trail as the camera moves along the main trail, and plays the animation that
 * reveals the branch when it is unlocked. While no reveal is running, each CameraDrag broadcast
 * maps the main trail's distance into this branch's start and end distances. Unveil instead sets
 * the trail full, runs a particle along the spline and grows each level node as the particle
 * passes it, with firework sounds. It then highlights the chest and broadcasts
 * BranchUnlockAnimationEnded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(SplineTrail))]
public class SplineTrailBranch : MonoBehaviour {

    public int branch;
	public float startDistance;
	public float endDistance;
	public GameObject unlockParticles;
    public GameObject unlockTrail;
    public GameObject chestParticles;
    public string chestName;
    private const float appearNodeScaleSpeed = 4;

    private AnimationCurve zCurve;
    private float pathCameraStartZ;
    private float pathCameraEndZ;
    private float pathCameraLengthZ;
    private float cameraStartZ;
    private SplineTrail splineTrail;
    private SplineTrailCameraFollow mainTrail;
    private bool appearing;
    ParticleSystem appearParticles;

    IEnumerator Start()
    {
        yield return null; // Wait a frame to have the data calculated.
        if (gameObject.activeInHierarchy)
        {
            // Only active branches listen, and the reveal runs on start when the won level is
            // level 0 of the previous branch.
            Messenger.AddListener("CameraDrag", UpdateTrailPosition);
            if (MapController.LevelWon == new Level.LevelIndex(branch - 1, 0))
            {
                Unveil();
            }
        }
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("CameraDrag", UpdateTrailPosition);
    }

	public void UpdateTrailPosition()
	{
        if (splineTrail == null)
        {
            splineTrail = GetComponent<SplineTrail>();
        }
        if (mainTrail == null)
        {
            mainTrail = FindObjectOfType<SplineTrailCameraFollow>();
        }
        // Skipped during the reveal so drag updates do not overwrite the full trail.
        if (!appearing)
        { 
            LevelData level = Level.Instance.GetLevel(1, branch);
            // Example: startDistance 100, endDistance 300 and a main distance of 250 give 0.75; a
            // missing or unavailable level keeps the trail empty.
            if (level == null) splineTrail.Position = 0;
            else splineTrail.Position = level.IsAvailable() ? Mathf.Clamp01(MathUtils.Remap(mainTrail.distanceInPath, startDistance, endDistance, 0, 1)) : 0;
        }
    }

    public void Unveil()
    {
        appearing = true;
        StartCoroutine(AppearAnimation());
    }

    IEnumerator AppearAnimation()
    {
        if (splineTrail == null)
        {
            splineTrail = GetComponent<SplineTrail>();
        }
        appearParticles = Instantiate(unlockTrail).GetComponent<ParticleSystem>();
        appearParticles.gameObject.SetActive(false);
        List<LevelNode> branchNodes = new List<LevelNode>();
        LevelNode tmpNode = null;
        // Collects the branch's nodes for levels 1 upward until a level is missing, hiding each
        // one at zero scale.
        for (int i = 1; Level.Instance.GetLevel(i, branch) != null; i++)
        {
            tmpNode = MapController.instance.GetNode(new Level.LevelIndex(i, branch));
            if (tmpNode != null)
            {
                tmpNode.transform.localScale = Vector3.zero;
                branchNodes.Add(tmpNode);
            }
            tmpNode = null;
        }
        splineTrail.Position = 1;
        appearParticles.transform.position = splineTrail.Spline.PositionAtDistance(0);
        // Cleared after the move so no trail segment links its spawn point to the spline start.
        appearParticles.GetComponent<TrailRenderer>().Clear();
        yield return new WaitForSeconds(1f);
        appearParticles.gameObject.SetActive(true);
        // Duration in seconds is a quarter of the spline length divided by branchAppearSpeed:
        // length 200 at speed 2 gives 25.
        float duration = (splineTrail.Spline.Length / 4f) * 1f / MapController.instance.branchAppearSpeed;
        float t = 0;
        // Shared static counter for PlayFireworkExplosion, which counts it down once per
        // explosion.
        fireworkIndex = Mathf.Max(SoundManager.Instance.fireworksExplosions.Count - 1, branchNodes.Count - 1);
        while (t < duration) {
            appearParticles.transform.position = splineTrail.Spline.PositionAtDistance(t / duration * splineTrail.Spline.Length);
            foreach (LevelNode node in branchNodes) {
                if (node != null)
                {
                    // Progress minus the node's fraction of the spline; it turns positive when the
                    // particle passes the node.
                    float normalizedPosition = (t / duration) - (node.distance / splineTrail.Spline.Length);
                    // Zero scale marks a node not yet reached, so its burst and sounds fire when
                    // it is first passed.
                    if (normalizedPosition > 0 && node.transform.localScale.sqrMagnitude == 0f)
                    {
                        GameObject unlockParticlesGO = Instantiate(unlockParticles, appearParticles.transform.position, unlockParticles.transform.rotation);
                        if (node.branch == 5)
                        {
                            ParticleSystem unlockParticlesSystem = unlockParticlesGO.GetComponent<ParticleSystem>();
                            unlockParticlesSystem.startLifetime = 1;
                            unlockParticlesSystem.startSpeed = 11;
                        }
                        SoundManager.Instance.PlayOneShot(SoundManager.Instance.fireworksShot);
                        Invoke("PlayFireworkExplosion", 0.8f);
                    }
                    // Because normalizedPosition is multiplied by 4, the node grows over a quarter
                    // of the duration after it is reached.
                    node.transform.localScale = Vector3.one * MapController.instance.branchScaleCurve.Evaluate(Mathf.Clamp01(normalizedPosition * 4f));
                }
            }
            t += Time.deltaTime;
            yield return null;
        }
        // The loop can end before the last nodes finish growing, so every node is set to full size
        // here.
        foreach (LevelNode node in branchNodes)
        {
            if (node != null)
            {
                node.transform.localScale = Vector3.one;
            }
        }
        // Stops new emission on the moving particle and its direct children while existing
        // particles finish.
        ParticleSystem.EmissionModule em = appearParticles.emission;
        em.enabled = false;
        ParticleSystem childParticles = null;
        foreach (Transform child in appearParticles.transform)
        {
            childParticles = child.GetComponent<ParticleSystem>();
            if (childParticles != null)
            {
                em = childParticles.emission;
                em.enabled = false;
            }
            childParticles = null;
        }
        GameObject chest = GameObject.Find(chestName);
        if (chest == null)
        {
            Debug.LogWarning("Branch trail cannot find chest with name \"" + chestName + "\"");
        }
        else
        {
            Instantiate(chestParticles, chest.transform.position, chestParticles.transform.rotation);
        }
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestHighlight);
        Messenger.Broadcast("BranchUnlockAnimationEnded");
        // Lets UpdateTrailPosition drive the trail again.
        appearing = false;
    }

    static int fireworkIndex = 0;

    void PlayFireworkExplosion()
    {
        // Steps through the clips toward the last one: with 3 clips and 5 nodes fireworkIndex
        // starts at 4, giving indices 0, 0, 0, 1, 2.
        int index = SoundManager.Instance.fireworksExplosions.Count - 1 - fireworkIndex;
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.fireworksExplosions[index < 0 ? 0 : index]);
        if (fireworkIndex > 0)
        {
            fireworkIndex--;
        }
    }
}
