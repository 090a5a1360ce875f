/*
 * At low quality on main-path levels, hides the three backgrounds and the board and enables this
 * object's own SpriteRenderer instead. At other qualities it destroys its GameObject. At low
 * quality on branch levels, it changes nothing.
 */
using UnityEngine;

public class BackgroundsLowQuality : MonoBehaviour {

	public SpriteRenderer leftBackground;
	public SpriteRenderer	rightBackground;
	public SpriteRenderer	centerBackground;
	public SpriteRenderer board;

	void Start () {
		if(Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW) {
			if(Level.Instance.SelectedLevel.branch > 0) {
				return;
			}
			leftBackground.enabled = false;
			rightBackground.enabled = false;
			centerBackground.enabled = false;
			board.enabled = false;
			GetComponent<SpriteRenderer>().enabled = true;
		}
		else {
			Destroy(gameObject);
		}
	}
}
