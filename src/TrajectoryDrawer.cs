/*
 * Draws the predicted path of the cannon's next shot as a dashed Vectrosity line with a hit
 * indicator at its end, and erases it again either over time or step by step. DrawLong asks
 * TrajectoryPredictor for the path, removes near-duplicate points and flattens the per-segment
 * lists into the line. Each point's z holds a fixed-step count, which HideLine and
 * OnDemandHideStep use to drop points from the cannon end after reversing the list. The private
 * _hiding flag blocks redrawing while a hide runs. A ball type passed to ChangeConfig during a
 * hide is applied only when that hide completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Vectrosity;

public class TrajectoryDrawer : MonoBehaviour
{
    const float separation = 0.25f;
    public Transform origin;
    public Color lineColor;
    public float maxVelocity;
    public float minVelocity;
    public GameObject hitIndicator;
    [System.NonSerialized] public SpriteRenderer hitIndicatorRederer;
    public float ballRadius;
    public bool superAim;
    /// <summary>
    /// When false, DrawLong does nothing; StartOnDemandHide clears it when no redraw is wanted.
    /// </summary>
    [HideInInspector] public bool draw = true;
    public Material defaultMaterial;
    public Material superAimMaterial;
    public GameObject superAimParticles;
    public DrawerConfig[] drawerConfigs;
    public ParticleSystem boosterParticles;
    [HideInInspector]
    public int superAimSteps = 3, drawingSteps = 3;
    [SerializeField]
    [HideInInspector]
    public bool simulateMoveIfSuperAim = true;

    VectorLine _vectorLine;
    MeshRenderer _vectorLineRenderer;
    MaterialOffsetAnimator _materialOffsetAnimator;
    private TrajectoryData trajectoryData;
    public float width = 0.2f;
    public float offsetSpeed = -1f;
    public float dashesPerUnit = 3f;
    /// <summary>
    /// Set by Hide, HideNoAnim and StartOnDemandHide; only HideLine, a completed OnDemandHideStep
    /// and ShowTrajectory clear it.
    /// </summary>
    bool _hiding = false;
    /// <summary>
    /// Ball type queued by ChangeConfig, applied by SetLineConfig once no hide is running.
    /// </summary>
    BallType nextType;
    
    public float timeAfterDisappear = 2f;
    List<Vector3> trajectory = new List<Vector3>();
    Ball firstBall;
    [HideInInspector]
    public bool attenuate = false;
    public Cannon cannon;

    public bool inIntroSecuence;

    void Awake()
    {
        InstantiateLine();
    }

    void Start()
    {
		if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST && IntroTutorial.IsCharacterIntro())
			cannon.introTutorial.TrajectoryDrawerLoaded();
        
        // Per-drawer copies, so the SetColor calls in DrawLong and SetLineConfig do not change the
        // shared material assets. The line keeps the asset material assigned in Awake until the
        // next DrawLong assigns a copy.
        defaultMaterial = Instantiate(defaultMaterial);
        superAimMaterial = Instantiate(superAimMaterial);
    }

    void OnDestroy()
    {
        if(_vectorLine != null)
        {
            VectorLine.Destroy (ref _vectorLine);
        }
    }

    public void Hide(bool showAgainAfterAWhile)
    {
        _hiding = true;

        // Cancels any running hide, fade or pending redraw first, so two coroutines never remove
        // points from the same list. The redraw only happens if the hide has finished within
        // timeAfterDisappear.
        StopAllCoroutines();
        StartCoroutine(HideLine());
        if(showAgainAfterAWhile)
            StartCoroutine(ShowAgainTrajectory());
    }

    public void HideNoAnim()
    {
       // Leaves _hiding set, so DrawLong stays idle until ShowTrajectory is called.
       _hiding = true;

        StopAllCoroutines();
        _vectorLine.active = false;
        hitIndicator.SetActive(false);
	}

	public void InstantiateLine()
	{
		// VectorLine widths are in screen pixels, so the world width is converted by measuring the
		// screen distance between the world origin and a point width units to its right.
		float width = (Camera.main.WorldToScreenPoint(this.width * Vector3.right) - Camera.main.WorldToScreenPoint(Vector3.zero)).magnitude;
		_vectorLine = new VectorLine("DrawerLine", new List<Vector3> (), null, width, LineType.Continuous, Joins.Weld);
		_vectorLine.rectTransform.position = Vector3.zero;
		_vectorLine.rectTransform.localScale = Vector3.one;
        _vectorLine.layer = LayerMask.NameToLayer("Default");
        _vectorLine.Draw3D();
		_vectorLine.maxWeldDistance = 10f;
		// With width 0.2 and 3 dashes per unit, this gives 1 / 0.2 / 3 ≈ 1.67.
		_vectorLine.textureScale = 1f / this.width / this.dashesPerUnit;
		_vectorLineRenderer = _vectorLine.rectTransform.GetComponent<MeshRenderer>();
        _vectorLineRenderer.sharedMaterial = defaultMaterial;
        _vectorLineRenderer.sortingOrder = 2;
		// Scrolls the texture offset so the dashes move along the line. HideLine and
		// OnDemandHideStep flip its sign after reversing the points and restore it when done.
		_materialOffsetAnimator = _vectorLineRenderer.gameObject.AddComponent<MaterialOffsetAnimator>();
		_materialOffsetAnimator.offset = new Vector2(offsetSpeed, 0);
		_materialOffsetAnimator.period = 1.0f; //a constant non zero value, the speed is not zero
	}
	
	void OnDrawGizmosSelected() {
        Gizmos.color = Color.yellow;
        foreach (var point in trajectory)
        {
            Gizmos.DrawWireSphere((Vector2)point, firstBall != null ? firstBall.radius : ballRadius);
        }
    }
	
	public List<Vector3> CurrentDrawerPoints
	{
		// Each read builds a new flat list from the segments of the last DrawLong, and returns
		// null before the first one.
		get { return linePoints == null ? null : linePoints.SelectMany(x => x).ToList(); }
	}

	private List<List<Vector3>> linePoints;

	public void  DrawLong (Vector3 initialVelocity)
	{
		if (!_hiding && draw)
		{
			// Uses the first pooled ball's gravity scale and radius when one exists, otherwise
			// gravity 1 and ballRadius.
			firstBall = cannon.pool.GetFirstBall();
            trajectoryData = TrajectoryPredictor.GetTrajectoryData(firstBall != null ? firstBall.gravityScale : 1, origin.position, initialVelocity, superAim ? superAimSteps : 1, firstBall != null ? firstBall.radius : ballRadius, GameController.instance.predictionLayerMask, 500, true, this.drawingSteps);

            if (!hitIndicator.activeSelf)
                hitIndicator.SetActive(true);

            // The indicator is only moved when the line already holds points from an earlier draw.
            if (_vectorLine.points3.Count > 0)
                hitIndicator.transform.position = trajectoryData.lineData.indicatorPosition;

            linePoints = trajectoryData.lineData.linePoints;
			trajectory = trajectoryData.trajectory;

            // Thins the segments in place, so trajectoryData.lineData.linePoints changes too.
            // Distances are 2D because z is a step count. A squared distance of 0.03 is about 0.17
            // units: if segment 0 ends at (1,1) and segment 1 starts at (1.1,1), the squared
            // distance is 0.01, so segment 0's last point is dropped.
            for (int i = 1; i < linePoints.Count; ++i)
            {
                if (((Vector2)(linePoints[i][0] - linePoints[i - 1][linePoints[i - 1].Count - 1])).sqrMagnitude < 0.03f)
                {
                        linePoints[i - 1].RemoveAt(linePoints[i - 1].Count - 1);
                }
                if (linePoints[i].Count > 1)
                {
                    if (((Vector2)(linePoints[i][1] - linePoints[i][0])).sqrMagnitude < 0.03f)
                    {
                        linePoints[i].RemoveAt(1);
                    }
                }
                // Checks interior points only, keeping each segment's first two and last two. The
                // j-- re-checks the point that shifted into index j. The limit 0.01 means 0.1
                // units.
                for (int j = 2; j < linePoints[i].Count-2; ++j)
                {
                    if (((Vector2)(linePoints[i][j] - linePoints[i][j - 1])).sqrMagnitude < 0.01f)
                    {
                        linePoints[i].RemoveAt(j);
                        j--;
                    }
                }
            }
            _vectorLine.points3 = linePoints.SelectMany(x => x).ToList();
            _vectorLineRenderer.sharedMaterial = superAim ? superAimMaterial : defaultMaterial;
            // Copies the default material's tint into whichever material is active, so super aim
            // shows the tint chosen by SetLineConfig.
            _vectorLineRenderer.sharedMaterial.SetColor("_TintColor", defaultMaterial.GetColor("_TintColor"));
            superAimParticles.SetActive(superAim && Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST);

            _vectorLine.Draw3D();
			

        }
	}


    static Vector3 zeroZ(Vector3 source)
    {
        return new Vector3(source.x, source.y);
    }

    IEnumerator HideLine()
    {
        //You can hide line or just disable object and don't waste resources
        float elapsedTime = 0f;
        
        elapsedTime = 0f;

        // Reversing moves the points nearest the cannon to the list end, where they are removed.
        // The texture offset is shifted by the fractional part of the total length times
        // dashesPerUnit, and the scroll direction is reversed.
        _vectorLine.points3.Reverse();
        _vectorLine.textureOffset -= trajectoryData.lineData.lineLength.Sum() * dashesPerUnit % 1;
        _materialOffsetAnimator.offset = new Vector2(-offsetSpeed, 0);
        _vectorLine.Draw3D();
        // Ends early when physics is paused; any points left stay, but the state below is still
        // reset.
        while (_vectorLine.points3.Count > 0 && !GameController.instance.physicsPaused)
        {
            yield return null;
            elapsedTime += Time.deltaTime;
            // With fixedDeltaTime 0.02 and 0.1 s elapsed, this gives 5, so every trailing point
            // with z up to 5 is removed. The line shrinks at the step rate the prediction used.
            // Convert.ToInt32 rounds to the nearest integer.
            int targetFrameCount = System.Convert.ToInt32(elapsedTime / Time.fixedDeltaTime);
            while (_vectorLine.points3.Count > 0 && (targetFrameCount >= _vectorLine.points3[_vectorLine.points3.Count - 1].z))
            {
                _vectorLine.points3.RemoveAt(_vectorLine.points3.Count - 1);
            }
            _vectorLine.Draw3D();
        }
        _vectorLine.textureOffset = 0;
        _materialOffsetAnimator.offset = new Vector2(offsetSpeed, 0);
        hitIndicator.SetActive(false);
        _hiding = false;
        // Applies the type queued by ChangeConfig during the hide.
        SetLineConfig(nextType);
    }

    public void StartOnDemandHide(bool showAgainWhenFinished)
    {
        _hiding = true;

        // After this call, points are removed only by OnDemandHideStep. Without a redraw request,
        // draw is cleared, so DrawLong stays idle until draw is set again.
        StopAllCoroutines();

        if (showAgainWhenFinished)
            StartCoroutine(ShowAgainTrajectory());
        else
            draw = false;
    }

    public void OnDemandHideStep(int stepsToHide = 1)
    {
        if (!_hiding || stepsToHide == 0)
        {
            return;
        }

        // A first z of 0 means the list is still in drawn order, so the first step reverses it the
        // way HideLine does. Later steps see a reversed list and skip this.
        int pointFrame = (int)_vectorLine.points3[0].z;
        if (pointFrame == 0)
        {
            _vectorLine.points3.Reverse();
            _vectorLine.textureOffset -= trajectoryData.lineData.lineLength.Sum() * dashesPerUnit % 1;
            _materialOffsetAnimator.offset = new Vector2(-offsetSpeed, 0);
            _vectorLine.Draw3D();
        }

        pointFrame = (int)_vectorLine.points3[_vectorLine.points3.Count - 1].z;
        // Each removed point lowers the limit by one. For trailing z values 4, 5, 6 and
        // stepsToHide 2, the limit 6 removes 4, then the limit 5 removes 5, then the limit 4 keeps
        // 6.
        while (_vectorLine.points3.Count > 0 && (pointFrame + stepsToHide >= _vectorLine.points3[_vectorLine.points3.Count - 1].z))
        {
            _vectorLine.points3.RemoveAt(_vectorLine.points3.Count - 1);
            --stepsToHide;
        }
        _vectorLine.Draw3D();

        // Once every point is gone, the hide completes like HideLine: offsets reset, the indicator
        // is hidden and the queued type is applied.
        if (_vectorLine.points3.Count == 0)
        {
            _vectorLine.textureOffset = 0;
            _vectorLine.points3.Reverse();
            _materialOffsetAnimator.offset = new Vector2(offsetSpeed, 0);
            hitIndicator.SetActive(false);
            _hiding = false;
            SetLineConfig(nextType);
        }
    }

    /// <summary>
    /// Lerps only the alpha from its current value to target over time seconds, then sets the exact
    /// target. A time of zero or less sets it at once. A null renderer just waits one frame before
    /// the optional redraw.
    /// </summary>
    IEnumerator FadeSprite(SpriteRenderer renderer, float target, float time, bool showAgainAfterAWhile)
    {
        if (renderer != null)
        {
            float elapsedTime = 0.0f;

            Color originalColor = renderer.color;
            float origin = originalColor.a;

            while (elapsedTime < time)
            {
                var newColor = new Color(
                    originalColor.r,
                    originalColor.g,
                    originalColor.b,
                    Mathf.Lerp(origin, target, (elapsedTime / time))
                );
                renderer.color = newColor;
                yield return null;
                elapsedTime += Time.deltaTime;
            }
            Color targetColor = new Color(originalColor.r, originalColor.g, originalColor.b, target);
            renderer.color = targetColor;
        }
        else
        {
            yield return null;
        }
        if (showAgainAfterAWhile)
            StartCoroutine(ShowAgainTrajectory());
    }

    IEnumerator ShowAgainTrajectory()
    {
        yield return new WaitForSeconds(this.timeAfterDisappear);

        // Redraws only if draw is still on and no other hide began during the wait, fetching the
        // cannon from GameController if the field is empty.
        if (draw && !_hiding)
        {
            if (cannon == null)
            {
                cannon = GameController.instance.cannon;
            }
            DrawLong(cannon.GetDrawLongData());
            cannon.DrawLine = true;
        }
    }

    /// <summary>
    /// Shows the existing points again without recomputing them, and cancels any running hide or
    /// pending redraw.
    /// </summary>
    public void ShowTrajectory()
    {
        StopAllCoroutines();
        _hiding = false;
        cannon.DrawLine = true;
        _vectorLine.active = true;
        _vectorLine.Draw3D();
        hitIndicator.SetActive(true);
    }

    public void ChangeConfig(BallType type)
    {
        nextType = type;
        if (!_hiding)
            SetLineConfig(nextType);
    }

    void SetLineConfig(BallType type)
    {
        // Only the indicator of the config matching type can stay active, and it becomes
        // hitIndicator at the last predicted indicator position. The config's tint goes into the
        // default material copy. Booster particles show for non-NORMAL types, tinted with that
        // colour while each system, including direct children, keeps its own alpha.
        for(int i = 0; i<drawerConfigs.Length; i++)
        {
            drawerConfigs[i].indicator.SetActive((drawerConfigs[i].ballType == type) ? hitIndicator.activeSelf : false);
            if (drawerConfigs[i].ballType == type)
            {
                lineColor = drawerConfigs[i].lineColor;
                defaultMaterial.SetColor("_TintColor", drawerConfigs[i].tintColor);
                hitIndicator = drawerConfigs[i].indicator;
                hitIndicator.transform.position = trajectoryData.lineData.indicatorPosition;

                if(boosterParticles != null)
                {
                    boosterParticles.gameObject.SetActive(!(type == BallType.NORMAL));
                }

                if(type != BallType.NORMAL)
                {
                    boosterParticles.startColor = new Color(drawerConfigs[i].tintColor.r, drawerConfigs[i].tintColor.g, drawerConfigs[i].tintColor.b, boosterParticles.startColor.a);

                    for (int j = 0; j < boosterParticles.transform.childCount; j++)
                    {
                        var childPs = boosterParticles.transform.GetChild(j).GetComponent<ParticleSystem>();
                        childPs.startColor = new Color(drawerConfigs[i].tintColor.r, drawerConfigs[i].tintColor.g, drawerConfigs[i].tintColor.b, childPs.startColor.a);
                    }
                }
            }
        }
    }
	
	public void SetDrawerSortingOrder(int sortingOrder)
	{
		_vectorLineRenderer.sortingOrder = sortingOrder;
        // The super aim particles share the line's sorting so they layer together with it.
        foreach (var a in superAimParticles.GetComponentsInChildren<Renderer>())
        {
            a.sortingOrder = sortingOrder;
        }
	}
    public void SetDrawerSortingLayerName(string sortingLayer)
    {
        _vectorLineRenderer.sortingLayerName = sortingLayer;
        foreach (var a in superAimParticles.GetComponentsInChildren<Renderer>())
        {
            a.sortingLayerName = sortingLayer;
        }
    }

    public void DisableDrawerRenderer()
    {
        _vectorLineRenderer.enabled = false;

        // Fetched once from the indicator current at the first call, then reused.
        if (hitIndicatorRederer == null)
            hitIndicatorRederer = hitIndicator.GetComponent<SpriteRenderer>();
        hitIndicatorRederer.enabled = false;
    }

    public void EnableDrawerRenderer()
    {
        _vectorLineRenderer.enabled = true;

        if (hitIndicatorRederer == null)
            hitIndicatorRederer = hitIndicator.GetComponent<SpriteRenderer>();
        hitIndicatorRederer.enabled = true;
    }
}
