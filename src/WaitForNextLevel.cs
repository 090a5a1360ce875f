using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the scene that follows the active one in the build order and reports the load's
/// progress, from 0 to 1, to OnLoadProgressEvent every frame until it is done.
/// </summary>
public class WaitForNextLevel : MonoBehaviour {
	[System.Serializable]
	public class LoadProgressEvent : UnityEvent<float> { }

	public LoadProgressEvent OnLoadProgressEvent = new LoadProgressEvent();

	protected virtual int NextLevelIdx {
		get { return SceneManager.GetActiveScene().buildIndex + 1; }
	}

	public void LoadNextLevel () {
		StartCoroutine(Load());
	}

	IEnumerator Load () {
		AsyncOperation operation = SceneManager.LoadSceneAsync(NextLevelIdx);
		while (!operation.isDone) {
			OnLoadProgressEvent.Invoke(operation.progress);
			yield return null;
		}
		OnLoadProgressEvent.Invoke(1f);
	}
}
