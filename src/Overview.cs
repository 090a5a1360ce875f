/*
 * Toggles an overview panel between its show and hide animations, and while it is showing, moves
 * each friend indicator every frame to where its level button appears in the overview camera's
 * render.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Overview : MonoBehaviour {

	public Camera overviewCamera;
	public RawImage overviewRender;
	public GameObject friendIndicatorPrefab;

	private Animator _animator;
	private bool _showing;
	private Dictionary<LevelButton, GameObject> _friends;

	void Start () {
		_animator = GetComponent<Animator>();
	}

	public void ShowOverview () {
		if (!_showing) {
			_animator.Play("OverviewShow");
		} else {
			_animator.Play("OverviewHide");
		}

		_showing = !_showing;
	}

	void Update () {
		if (_showing) {
			RefreshLevelPositions();
		}
	}

	private void RefreshLevelPositions () {
		if (_showing && _friends != null) {
			foreach (KeyValuePair<LevelButton, GameObject> pair in _friends) {
				Vector2 newLocalPos = overviewCamera.WorldToViewportPoint(pair.Key.transform.position);
				// Viewport coordinates run 0 to 1; example: viewport (0.5, 0.5) in a rect at
				// (-100, -50) of size (200, 100) maps to (0, 0), the rect's centre.
				newLocalPos = overviewRender.rectTransform.rect.position + Vector2.Scale(newLocalPos, overviewRender.rectTransform.rect.size);
				pair.Value.GetComponent<RectTransform>().anchoredPosition = newLocalPos;
			}
		}
	}
}
