/*
 * Keeps a pedestal on each level node near the camera, pooling pedestal instances per button
 * prefab. Awake groups the scene's LevelNodes by prefab. At LOWEST quality Start fills every node
 * once; otherwise each "CameraDrag" message fills nodes inside a depth window and returns the
 * others' pedestals to the pool. SetPedestalValues places the pedestal and rebuilds user
 * indicators from node.users, so the indicators survive reuse; DeleteUserIndicators clears them
 * from the scene and from those lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class PedestalsManager : MonoBehaviour {
	public SplineBase[] paths;
	public GameObject levelNodePrefab;
	public GameObject branchPedestalPrefab;
	public GameObject roadblockPedestalPrefab;

	/* Singleton Pattern */
	public static PedestalsManager instance;
	/* *** */

	private Dictionary<GameObject, List<LevelNode>> nodes;
	/// <summary>
	/// Holds every instance created for a prefab; inactive ones are free for AddPedestal to reuse.
	/// </summary>
	private Dictionary<GameObject, List<Transform>> pedestals;

	void Awake () {
		instance = this;

		nodes = new Dictionary<GameObject, List<LevelNode>>();
		pedestals = new Dictionary<GameObject, List<Transform>>();
		// Nodes without a buttonPrefab get no pool and are left out of every later pass; each kept
		// node's users list starts empty.
		LevelNode[] levelNodes = FindObjectsOfType<LevelNode>();
		foreach(LevelNode node in levelNodes) {
			if (node.buttonPrefab != null) {
				if (!nodes.ContainsKey(node.buttonPrefab)) {
					nodes.Add(node.buttonPrefab, new List<LevelNode>());
					pedestals.Add(node.buttonPrefab, new List<Transform>());
				}
				nodes[node.buttonPrefab].Add(node);
				node.users = new List<FacebookUser>();
			}
		}
		// At LOWEST quality no drag listener is added, so pedestals never change after Start.
		if (AppConfig.Instance.Quality != QualityLevel.LOWEST) {
			Messenger.AddListener("CameraDrag", UpdatePedestals);
		}
	}

	void Start () {
		if (AppConfig.Instance.Quality == QualityLevel.LOWEST) {
			InstantiateAllPedestals();
		}
	}

	void OnDestroy () {
		Messenger.RemoveListener("CameraDrag", UpdatePedestals);
		instance = null;
	}

	private void UpdatePedestals () {
		foreach (List<LevelNode> nodeList in nodes.Values) {
			foreach (LevelNode node in nodeList) {
				// Example: with the camera at z 100, nodes from just above 130 to just below 210
				// keep a pedestal; nodes at exactly 130 or 210 release theirs.
				if (node.transform.position.z > Camera.main.transform.position.z + 30f
				    && node.transform.position.z < Camera.main.transform.position.z + 110f) {
					if (node.instantiatedButton == null) {
						AddPedestal(node);
					} else if (node.transform.childCount == 0) {
						node.instantiatedButton = null;
					} else if (!node.instantiatedButton.gameObject.activeSelf) {
						node.instantiatedButton.gameObject.SetActive(true);
					}
				} else {
					if (node.instantiatedButton != null) {
						// Release: indicators are destroyed and the pedestal deactivated so the
						// pool can reuse it; a roadblock pedestal is not pooled, so it is
						// destroyed.
						foreach(Transform child in node.instantiatedButton.GetComponent<ResizableMapButton>().pivot.GetChild(0)) {
							Destroy(child.gameObject);
						}
						node.instantiatedButton.gameObject.SetActive(false);
						node.instantiatedButton = null;
						if (node.GetComponentInChildren<RoadblockPedestal>(true)) {
							Destroy(node.GetComponentInChildren<RoadblockPedestal>(true).gameObject);
						}
					}
				}
			}
		}
	}

	private void InstantiateAllPedestals () {
		foreach (List<LevelNode> nodeList in nodes.Values) {
			foreach (LevelNode node in nodeList) {
				if (node.instantiatedButton == null) {
					AddPedestal(node);
				}
			}
		}
	}

	public void AddPedestal (LevelNode node) {
		// Requires the node's prefab to have a pool, which Awake builds only for non-null prefabs.
		foreach (Transform pedestalTransform in pedestals[node.buttonPrefab]) {
			if (!pedestalTransform.gameObject.activeSelf) {
				node.instantiatedButton = pedestalTransform;
				SetPedestalValues(node, pedestalTransform);
				return;
			}
		}

		GameObject newPedestal = Instantiate(node.buttonPrefab);
		pedestals[node.buttonPrefab].Add(newPedestal.transform);
		node.instantiatedButton = newPedestal.transform;

		SetPedestalValues(node, newPedestal.transform);
	}

	private void SetPedestalValues (LevelNode node, Transform tr) {
		// The node of the next roadblock on branch 0 gets a new roadblock instance instead, and
		// the pooled pedestal goes back to the pool inactive.
		if (node.branch == 0 && MapController.NextRoadblock != null && node.number == MapController.NextRoadblock.level) {
			tr.gameObject.SetActive(false);
			tr = Instantiate(roadblockPedestalPrefab).transform;
			node.instantiatedButton = tr;
		} else if (node.GetComponentInChildren<RoadblockPedestal>()) {
			Destroy(node.GetComponentInChildren<RoadblockPedestal>().gameObject);
			tr.gameObject.SetActive(true);
		} else {
			tr.gameObject.SetActive(true);
		}
		tr.parent = node.transform;
		tr.position = node.transform.position;
		tr.rotation = node.transform.rotation;
		ResizableMapButton button = tr.GetComponent<ResizableMapButton>();
		// Instances without a ResizableMapButton get no indicators or level data.
		if (button == null) {
			return;
		}
		button.path = node.path;
		button.distance = node.distance;
		foreach (FacebookUser user in node.users) {
			InstantiateUserIndicator(user, node);
		}
		LevelButton levelButton = tr.GetComponent<LevelButton>();
		if (levelButton == null) {
			return;
		}
		levelButton.number = node.number;
		levelButton.branch = node.branch;
		levelButton.Init();
	}

	public void DeleteUserIndicators (bool player = false, bool friends = true) {
		foreach (List<LevelNode> nodeList in nodes.Values) {
			foreach (LevelNode node in nodeList) {
				if (node.instantiatedButton != null) {
					foreach (ResizableMapButton button in node.GetComponentsInChildren<ResizableMapButton>()) {
						foreach (Transform child in button.pivot.GetChild(0)) {
							// Matches the names InstantiateUserIndicator gives: "Player - " for
							// the current user, "User - " for others.
							if (child.name.Contains("Player") && player
							    || !child.name.Contains("Player") && friends) {
								Destroy(child.gameObject);
							}
						}
					}
				}
				List<FacebookUser> toRemoveUsers = new List<FacebookUser>();
				foreach (FacebookUser user in node.users) {
					// The player means "Anonymous" or the current user's ID. Matches are collected
					// first because the list cannot change while it is enumerated.
					if ((user.FBUserID == "Anonymous" || user.FBUserID == SaveManager.Instance.User.FBUserID) && player
					    || user.FBUserID != "Anonymous" && user.FBUserID != SaveManager.Instance.User.FBUserID && friends) {
						toRemoveUsers.Add(user);
					}
				}
				foreach (FacebookUser user in toRemoveUsers) {
					node.users.Remove(user);
				}
			}
		}
	}

	public void InstantiateUserIndicator (FacebookUser user, LevelNode node) {
		ResizableMapButton button = node.GetComponentInChildren<LevelButton>();
		if (button == null) {
			button = node.GetComponentInChildren<ResizableMapButton>();
			if (button == null) {
				return;
			}
		}
		if (node.number == 106) {
			return;
		}
		int index = 0;

		// The current user takes slot 0. Example for others: with MaxLevel 10, a friend on node 11
		// whose pivot already holds one indicator gets 1 + 1 = 2, and with two already there gets
		// 3 and is skipped.
		if (user != SaveManager.Instance.User) {
			index = node.number == SaveManager.Instance.User.MaxLevel + 1 ? 1 : 0; // If it's the next level to current max level, it gets an offset index
			index += button.pivot.GetChild(0).childCount;
		}

		if (index > 2 && user != SaveManager.Instance.User) {
			return;
		}

		GameObject newIndicator = Instantiate(MapController.instance.friendIndicatorPrefab);
		newIndicator.name = string.Format("User - {0}", user.Name);
		newIndicator.transform.SetParent(button.pivot.GetChild(0), true);
		newIndicator.transform.localPosition = MapController.instance.friendPosOffset;
		newIndicator.transform.localRotation = Quaternion.identity;
		newIndicator.transform.localScale = Vector3.one * MapController.instance.firstIndicatorScale;
		
		if (user == SaveManager.Instance.User) {
			newIndicator.name = string.Format("Player - {0}", user.Name);
			newIndicator.transform.GetChild(0).gameObject.SetActive(false);
			newIndicator.transform.GetChild(3).gameObject.SetActive(true);
			newIndicator.transform.GetChild(2).gameObject.SetActive(false);
			newIndicator.transform.localScale = newIndicator.transform.localScale * 1.2f;
			LevelData levelData = Level.Instance.GetLevel(node.number, node.branch);
			if (levelData == null || levelData.maxScore == 0) {
				newIndicator.transform.localPosition -= Vector3.up * .15f;
				newIndicator.transform.GetChild(4).gameObject.SetActive(true);
			} else {
				if (MapController.instance.GetNode(new Level.LevelIndex(1, node.number))) {
					newIndicator.transform.localPosition += node.indicatorOffset;
					if (node.indicatorOnSide) {
						newIndicator.transform.localPosition += (node.indicatorLeft ? Vector3.left : Vector3.right) * 1f - Vector3.up * .85f;
						newIndicator.transform.GetChild(4).transform.Rotate(0, 0, node.indicatorLeft ? 90 : -90);
						newIndicator.transform.localPosition += node.indicatorLeft ? Vector3.left * .17f : Vector3.right * .17f;
					} else {
						newIndicator.transform.localPosition += Vector3.up * .17f;
					}
					// At most one of the two tests can pass. Example: an angle of 10° gives cos
					// 0.98, so child 4 shows; at 45° both values are 0.71, so it hides.
					Vector3 triVector = Quaternion.AngleAxis(15f, Vector3.right) * new Vector3(0f, -.4f, .9f);
					float angle = Vector3.Angle(Vector3.right, Vector3.ProjectOnPlane(newIndicator.transform.position - node.transform.position, triVector));
					newIndicator.transform.GetChild(4).gameObject.SetActive(Mathf.Abs(Mathf.Sin(angle * Mathf.Deg2Rad)) > .87f ^ Mathf.Abs(Mathf.Cos(angle * Mathf.Deg2Rad)) > .87f);

				}
			}
		} else if (node.number <= SaveManager.Instance.User.MaxLevel) {
			// Friends at or below the user's max level use the node's offsets; friends ahead of it
			// are lowered by 0.3.
			newIndicator.transform.localPosition += node.indicatorOffset;
			if (node.indicatorOnSide) {
				newIndicator.transform.localPosition += (node.indicatorLeft ? Vector3.left : Vector3.right) * 1f - Vector3.up * .85f;
			}
		} else {
			newIndicator.transform.localPosition -= Vector3.up * .3f;
		}
		
		// Slots 1 and 2 move further sideways, down and forward and shrink to MapController's
		// second and third scales. They shift left only when the node is below MaxLevel + 1 and
		// indicatorLeft is set.
		switch (index) {
			case 0:
				break;
			case 1:
				newIndicator.transform.localPosition += (node.number < SaveManager.Instance.User.MaxLevel + 1 && node.indicatorLeft ? Vector3.left : Vector3.right) * .35f - Vector3.up * .15f + Vector3.forward * .1f;
				newIndicator.transform.localScale = Vector3.one * MapController.instance.secondIndicatorScale;
				break;
			case 2:
				newIndicator.transform.localPosition += (node.number < SaveManager.Instance.User.MaxLevel + 1 && node.indicatorLeft ? Vector3.left : Vector3.right) * .48f - Vector3.up * .25f + Vector3.forward * .2f;
				newIndicator.transform.localScale = Vector3.one * MapController.instance.thirdIndicatorScale;
				break;
		}
	}
}
