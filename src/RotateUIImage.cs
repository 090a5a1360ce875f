/*
 * Spins a RectTransform about its z axis at angle degrees per second, and disables itself if it
 * has no RectTransform.
 */
using UnityEngine;

public class RotateUIImage : MonoBehaviour {

	[Range(-360,360)]
	public float angle = -1f;

	RectTransform _myRectTransfom;

	void Start () 
	{
		_myRectTransfom = GetComponent<RectTransform>();
		if(_myRectTransfom == null)
		{
			this.enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		_myRectTransfom.Rotate(0, 0, angle * Time.deltaTime);
	}
}
