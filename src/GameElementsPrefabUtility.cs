/*
 * Loads a JSON text resource once, from the static constructor, and maps each GameElement enum
 * value found in it to a three-slot array holding a prefab, a width and a curves flag. The getters
 * and PrefabToEnum read that shared dictionary. The public prefabs list is filled afterwards, in
 * the dictionary's enumeration order.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// This class saves the base prefabs, widths and curve flags for each game element and provides static method for quickly accessing them
/// </summary>
public static class GameElementsPrefabUtility {
	private const string GAME_ELEMENTS_DATA_FILENAME = "GameElementsData"; 
	static private Dictionary<GameElement, object[]> dictionary;//GameElement to GameObject, width, curves mapping
	static public List<GameObject> prefabs;

	// Use this for initialization
	static GameElementsPrefabUtility () {
		PopulateDictionary (out dictionary);

		prefabs = new List<GameObject> ();
		foreach (KeyValuePair<GameElement, object[]> pair in dictionary) {
			prefabs.Add ((GameObject) pair.Value [0]);
		}
	}

	static private void PopulateDictionary(out Dictionary<GameElement, object[]> dict) {

		TextAsset textAsset = Resources.Load<TextAsset> (GAME_ELEMENTS_DATA_FILENAME);
		Dictionary<string, object> json = MiniJSON.Json.Deserialize (textAsset.text) as Dictionary<string, object>;

		dict = new Dictionary<GameElement, object[]> ();

		foreach (GameElement gameElement in System.Enum.GetValues(typeof(GameElement))) {
			object obj = null;
			if (json.TryGetValue (gameElement.ToString (), out obj)) {
				Dictionary<string, object> element = obj as Dictionary<string, object>;

				string name = (string) element ["name"];
				// Entries whose name is null are skipped, so those enum values have no entry; the
				// Enum getters below throw KeyNotFoundException for them.
				if (name != null) {
					object[] values = new object[3];
					values [0] = Resources.Load (name) as GameObject;
					// The unbox to double and then the cast to float need the width to arrive as a
					// boxed double; any other boxed type throws InvalidCastException.
					values [1] = (float)(double) element ["width"];
					if (element.TryGetValue ("curves", out obj)) {
						values [2] = (bool) obj;
					} else {
						values [2] = false;
					}

					dict.Add (gameElement, values);
				}
			}
		}
	}

	static public GameObject EnumToPrefab(GameElement gameElement) {
		return ((GameObject)dictionary [gameElement] [0]);
	}

	static public float EnumToWidth(GameElement gameElement) {
		return ((float)dictionary [gameElement] [1]);
	}

	static public bool EnumToCurves(GameElement gameElement) {
		return ((bool)dictionary [gameElement] [2]);
	}

	static public GameElement PrefabToEnum(GameObject gameElement) {
		foreach (KeyValuePair<GameElement, object[]> pair in dictionary) {
			if ((GameObject)pair.Value [0] == gameElement) {
				return pair.Key;
			}
		}

		// Any prefab not found in the dictionary, including null, falls back to BALL_BLUE rather
		// than failing.
		return GameElement.BALL_BLUE;
	}
}
