/*
 * Debug toggles for parts of the scene. The first five each flip one assigned object. The Level
 * switches act on objects tagged Level and cache their lookups on first use, so objects that
 * appear later are not picked up.
 */
using UnityEngine;
using ElmeNex;
using ElmeNex.Core.Utilities;


using UnityEngine.UI;

public class DebugSwitches : MonoBehaviour
{

		public GameObject characters;
		public GameObject scoreBar;
		public GameObject background;
		public GameObject cannon;
		public GameObject overlay;

		private GameObject[] _levelObjects;
		private SpriteRenderer[] _levelRenderers;
		private Collider2D[] _levelColliders;
		private Text[] _levelTexts;
	
		public void CharacterSwitch ()
		{
				characters.SetActive (!characters.activeSelf);
		}

		public void ScoreBarSwitch ()
		{
				scoreBar.SetActive (!scoreBar.activeSelf);
		}

		public void BackgroundSwitch ()
		{
				background.SetActive (!background.activeSelf);
		}

		public void CannonSwitch ()
		{
				cannon.SetActive (!cannon.activeSelf);
		}

		public void OverlaySwitch ()
		{
				overlay.SetActive (!overlay.activeSelf);
		}

		public void LevelSwitch ()
		{
				// The Level tag lookup runs only once and is shared by the collider and renderer
				// switches, whichever of them is called first.
				if (_levelObjects == null) {
						_levelObjects = GameObject.FindGameObjectsWithTag ("Level");
				}
				foreach (GameObject go in _levelObjects) {
						go.SetActive (!go.activeSelf);
				}
		}

		public void LevelCollidersSwitch ()
		{
				if (_levelObjects == null) {
						_levelObjects = GameObject.FindGameObjectsWithTag ("Level");
				}
				if (_levelColliders == null) {
						// Colliders come only from the first tagged object's hierarchy. Each
						// collider is flipped on its own, so one that was already off ends up on.
						_levelColliders = _levelObjects [0].GetComponentsInChildren<Collider2D> ();
				}
				foreach (Collider2D col in _levelColliders) {
						col.enabled = !col.enabled;
				}
		}

		public void LevelRenderersSwitch ()
		{
				if (_levelObjects == null) {
						_levelObjects = GameObject.FindGameObjectsWithTag ("Level");
				}
				if (_levelRenderers == null) {
						_levelRenderers = _levelObjects [0].GetComponentsInChildren<SpriteRenderer> ();
				}
				foreach (SpriteRenderer rend in _levelRenderers) {
						rend.enabled = !rend.enabled;
				}
		}

		public void LevelTextsSwitch ()
		{
				if (_levelTexts == null) {
						// Texts are gathered from the whole scene, not only the level, and only
						// those active at the first call are included.
						_levelTexts = FindObjectsOfType (typeof(Text)) as Text[];
				}
				foreach (Text text in _levelTexts) {
						text.enabled = !text.enabled;
				}
		}
}
