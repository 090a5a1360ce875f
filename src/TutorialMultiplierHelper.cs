/*
 * Mirrors the in-game score display for a tutorial. On Awake it copies the score text and both
 * stars' anchors from the first ScoreContainer found. Each frame it zeroes the offsets of three
 * rect transforms.
 */
using TMPro;
using UnityEngine;

public class TutorialMultiplierHelper : MonoBehaviour
{
	public TextMeshProUGUI points;

	public RectTransform firstStar;

	public RectTransform secondStar;

	public RectTransform scoreBar;

	public RectTransform pointsT;

	public RectTransform reference;

	private void Awake()
	{
		ScoreContainer scoreContainer = Object.FindObjectOfType<ScoreContainer>();
		this.points.text = scoreContainer.scoreText.text;
		this.firstStar.anchorMin = scoreContainer.firstStar.anchorMin;
		this.firstStar.anchorMax = scoreContainer.firstStar.anchorMax;
		this.secondStar.anchorMin = scoreContainer.secondStar.anchorMin;
		this.secondStar.anchorMax = scoreContainer.secondStar.anchorMax;
	}

	private void Update()
	{
		// With both offsets at zero, each rect fills exactly its anchor area, and doing it every
		// frame overrides any other change to them.
		this.scoreBar.offsetMin = Vector2.zero;
		this.scoreBar.offsetMax = Vector2.zero;
		this.pointsT.offsetMin = Vector2.zero;
		this.pointsT.offsetMax = Vector2.zero;
		this.reference.offsetMin = Vector2.zero;
		this.reference.offsetMax = Vector2.zero;
	}
}
