/*
 * Loads a how-to prefab named by boostersPack from Resources and parents it under this object with
 * zero rotation and unit scale. It repeats that placement one second later, then removes itself.
 */
using UnityEngine;

public class HowToBySegment : MonoBehaviour {

	public string sunBlast;
	public string boostersPack;

	GameObject instantiatedHowTo;
	Transform howToTransform;

	int counter;
	void Start () {
		if(instantiatedHowTo == null){
			instantiatedHowTo = (GameObject)GameObject.Instantiate(Resources.Load("OnDemand/UI/HowTo/" + boostersPack));
			howToTransform = instantiatedHowTo.transform;
			Reposition();
			Invoke("Reposition",1f);
		}
	}

	void Reposition(){
		counter++;
		if(howToTransform != null){
			howToTransform.SetParent(transform);
			howToTransform.localRotation = Quaternion.Euler(0f,0f,0f);
			howToTransform.localScale = Vector3.one;
		}
		// The first call, from Start, leaves counter at 1. The delayed call brings it to 2 and
		// destroys only this component, so the how-to stays as a child.
		if(counter == 2){
			Destroy(this);
		}
	}
}
