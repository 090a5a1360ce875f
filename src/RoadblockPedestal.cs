/*
 * Map button for a roadblock that records the moment the user reached it in the user's progress
 * prefs, and opens the roadblock UI when the wait has run out, when flowers arrive, or when it is
 * clicked. The same time check runs when the cover animation ends, when user progress is updated
 * and when user info loads. It can also play a destroy particle before handing its node to the
 * pedestal manager.
 */
using UnityEngine;
using System.Collections;

public class RoadblockPedestal : ResizableMapButton {

	// Inspector
	public GameObject destroyParticle;
	public Transform particleSpawnPoint;

	override protected void Awake() {
		base.Awake();
		Messenger.AddListener("CoverAnimationEnded", OnCoverAnimationEnded);
		Messenger.AddListener("UserProgresUpdated", OnCoverAnimationEnded);
		Messenger.AddListener<string[]>("FlowersReceived", OnFlowersReceived);

        Messenger.AddListener("UserInfoLoaded", OnCoverAnimationEnded);
    }

    override protected void Start()
    {
        base.Start();
        // Called for its side effect: it stores a timestamp if the user is in a roadblock and none
        // is saved yet.
        GetTimeStamp();

        if (!MapController.IsUserInRoadblock)
		    this.interactable = false;
        else
            this.interactable = true;
    }

    override protected void OnDestroy()
    {
        base.OnDestroy();
		Messenger.RemoveListener("CoverAnimationEnded", OnCoverAnimationEnded);
		Messenger.RemoveListener("UserProgresUpdated", OnCoverAnimationEnded);
		Messenger.RemoveListener<string[]>("FlowersReceived", OnFlowersReceived);

        Messenger.RemoveListener("UserInfoLoaded", OnCoverAnimationEnded);
    }

    void OnCoverAnimationEnded(){
        // This also cancels a pending SubstituteAndDestroy coroutine.
        StopAllCoroutines();
        int stamp = GetTimeStamp();
        if (stamp < 0)
        {
            return;
        }

        if (stamp >= 0 && MapController.IsUserInRoadblock)
        {
            int waitTime = MapController.NextRoadblock.hours * 3600;

            // Seconds left in the wait. For a 2 hour roadblock this is 7200 minus the time since
            // the stamp; a stamp of 1000 with the clock at 8500 gives -300, so the UI opens.
            float pedestalTime = waitTime - (Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate - stamp);
            if (MapController.IsUserInRoadblock && pedestalTime <= 0)
            {
                Debug.LogWarning("Showing roadblock ui! TIME IS OVER!!!!");
                (UIController.Instance as MapUIController).RoadblockButtonClicked();
            }
        }
        else if (stamp > 0)
        {
            // Reached only when a stamp exists but the user is no longer in a roadblock, so the
            // stored stamp is reset to -1 and saved.
            Singleton<SaveManager>.Instance.User.SetIntProgressPref("RoadblockWaitTime", -1);
            Singleton<SaveManager>.Instance.SaveUser(null);
        }
    }

	void OnFlowersReceived(string[] flowersSenders){
        StopAllCoroutines();
        int stamp = GetTimeStamp();
        if (stamp < 0)
        {
            return;
        }

        if (MapController.IsUserInRoadblock)
        {
            (UIController.Instance as MapUIController).RoadblockButtonClicked(flowersSenders);
        }
    }

    int GetTimeStamp()
    {
        // A stored -1 means no stamp has been recorded yet.
        int stamp = Singleton<SaveManager>.Instance.User.GetIntProgressPref("RoadblockWaitTime", -1); //Valor por defecto

        if (stamp < 0 && !MapController.IsUserInRoadblock)
        {
            return -1;
        }
        else if (stamp < 0 && MapController.IsUserInRoadblock)
        {
            // First time in the roadblock: the current clock value becomes the stamp and is saved
            // immediately.
            stamp = Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate;

            Singleton<SaveManager>.Instance.User.SetIntProgressPref("RoadblockWaitTime", stamp);
            Singleton<SaveManager>.Instance.SaveUser(null);
        }


        return stamp;
    }

    public void SubstituteAndDestroy(LevelNode node)
    {
        StartCoroutine(SubstituteAndDestroyCoroutine(node));
    }

    IEnumerator SubstituteAndDestroyCoroutine(LevelNode node)
    {
        GameObject newPartice = Instantiate(destroyParticle);
        newPartice.transform.SetParent(particleSpawnPoint);
        newPartice.transform.localPosition = Vector3.zero;
        newPartice.transform.localScale = Vector3.one;
        // Turns the effect toward the camera using only the yaw, so it stays upright.
        Quaternion rotation = Quaternion.LookRotation(Camera.main.transform.position - transform.position);
        newPartice.transform.rotation = Quaternion.Euler(0, rotation.eulerAngles.y, 0);
        newPartice.transform.SetParent(null); // No quiero ser hijo de este objeto
        // Waits 0.6 seconds for the effect before the manager adds the pedestal for the node and
        // map listeners are told to refresh.
        yield return new WaitForSeconds(0.6f);
        PedestalsManager.instance.AddPedestal(node);
        Messenger.Broadcast("CameraDrag");
    }

    public override bool OnClick(bool ignoreBlock = false)
    {
        if (base.OnClick(ignoreBlock))
        {
            // Click no rechazado, retorna true
            GetTimeStamp();

            // Opens the roadblock UI and reports success only when the base click was accepted and
            // no overlay is showing.
            if (!Overlay.Instance.IsShowed)
            {
                (UIController.Instance as MapUIController).RoadblockButtonClicked();
                return true;
            }
        }

        return false;
    }
}
