/*
 * Picks a background configuration for the selected level and loads its sprites from Resources.
 * BackgroundConfig is an inspector-editable entry.
 */
using UnityEngine;

[System.Serializable]
public class BackgroundConfig {
	/// <summary>
	/// Upper level bound used for main-path levels. A nonzero branch marks an entry for a branch
	/// level.
	/// </summary>
	public int maxLevel;
	public int branch;
	public string holesBackgroundPath;
	public string holesForegroundPath;
	public string backgroundPath;
}

public class Backgrounds : MonoBehaviour {

	public BackgroundConfig[] backgroundConfigs;

	public SpriteRenderer leftBackground;
	public SpriteRenderer	rightBackground;
	public SpriteRenderer	centerBackground;
	public SpriteRenderer holesBackground;
	public SpriteRenderer holesForeground;

	public GameObject divisors;

	public IntroTutorial introTutorial;
	public Animator board;

	void Start () {
		// The intro tutorial receives the board animator only when quality is nonzero and the
		// level's tutorial is INTRO.
		if(Singleton<AppConfig>.Instance.Quality != 0) {
			Tutorials target = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
			if(target == Tutorials.INTRO) {
				introTutorial.BackgroundsLoaded(board);
			}
		}
		
		int level = Level.Instance.SelectedLevel.number;
		int branch = Level.Instance.SelectedLevel.branch;

		// The first entry is the fallback, so the array must not be empty. Main-path levels take
		// the first entry with maxLevel at least the level: with maxLevels 10 then 20, level 15
		// picks the second. Branch levels need an exact branch match.
		BackgroundConfig config = backgroundConfigs[0];

		foreach(BackgroundConfig bc in backgroundConfigs) {
			if(branch > 0) {
				if(bc.branch == branch) {
					config = bc;
					break;
				}
			}
			else {
				if(level <= bc.maxLevel) {
					config = bc;
					break;
				}
			}
		}


		// Divisors appear only for main-path configurations.
		divisors.SetActive(config.branch == 0);

		// At least three sprites must load; index 0 goes to center, 1 to left and 2 to right.
		Sprite[] bgSprites = Resources.LoadAll<Sprite>(config.backgroundPath);
		centerBackground.sprite = bgSprites[0];
		leftBackground.sprite = bgSprites[1];
		rightBackground.sprite = bgSprites[2];
		
		// An empty path leaves the existing sprite in place.
		if(!string.IsNullOrEmpty(config.holesBackgroundPath)) {
			holesBackground.sprite = Resources.Load<Sprite>(config.holesBackgroundPath);
		}
		
		if(!string.IsNullOrEmpty(config.holesForegroundPath)) {
			holesForeground.sprite = Resources.Load<Sprite>(config.holesForegroundPath);
		}
	}
}
