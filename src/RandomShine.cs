/*
 * Pops spinning shine sprites over UI elements, at high quality only. Awake adds one shine child
 * per non-null element, and Start parks each one at its element's top-right corner at zero scale.
 * The Shine coroutine scales a shine along sizeCurve, then sets it back to zero. StartShine plays
 * the shines in turn, and once _shining is set, Update fires random ones.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RandomShine : MonoBehaviour {

	public float frequency = 0.01f;

	public GameObject[] shiningElements;
	public Sprite shineSprite;
	public AnimationCurve sizeCurve;
	public float rotationSpeed;
	public bool shineFromStart; 
	QualityLevel qualityLevel;
	GameObject[] _shines;
	bool _shining = false;
	float _duration;
	float _timestamp = 0f;
	GameObject _element;
	
	void Awake () {
		// A shine lasts as long as the time of sizeCurve's last key, so the curve needs at least
		// one key.
		_duration = sizeCurve.keys[sizeCurve.length-1].time;
		_shines = new GameObject[shiningElements.Length];
		for (var i = 0; i < shiningElements.Length; i++) {
			if (shiningElements[i] != null){
				var shine = new GameObject("Shine");
				shine.AddComponent<Image>().sprite = shineSprite;
				shine.transform.SetParent(shiningElements[i].transform);
				_shines[i] = shine;
			}
		}
	}

	// Use this for initialization
	void Start () 
	{
		qualityLevel = AppConfig.Instance.Quality;
		if(qualityLevel == QualityLevel.HIGH)
		{
			for (var i = 0; i < _shines.Length; i++) {
				if (_shines[i] != null) {
					var rf = _shines[i].GetComponent<RectTransform>();
					rf.anchorMin = Vector2.one;
					rf.anchorMax = Vector2.one;
					_shines[i].transform.localPosition = Vector3.zero;
					// The shine is anchored at the parent's top-right corner and pulled inward a
					// quarter of the parent's height on both axes: a height of 32 gives an offset
					// of (-8, -8).
					rf.anchoredPosition = -Vector2.one * rf.parent.GetComponent<RectTransform>().rect.height/4f;
					_shines[i].transform.localScale = Vector3.zero;
				}
			}
			
			if(shineFromStart){
				_shining = true;
			}
		}	
		else
		{
			this.enabled = false;
		}

	}

	public void StartShine(){
		if (this.enabled){
			StartCoroutine(serialShining(0.25f));
		}
	}

	IEnumerator serialShining( float interval ){

		for (var i = 0; i < shiningElements.Length; i++) {	
			if (_shines[i] == null || !_shines[i].activeInHierarchy) continue;
			StartCoroutine(Shine(_shines[i]));	
			yield return new WaitForSeconds( interval );
		}

		_shining = true;

	}
	
	// Update is called once per frame
	void Update () 
	{
		if(_shining)
		{
			// This is a per-frame chance, so the rate depends on frame rate: 0.01 at 60 fps is
			// about 0.6 tries a second.
			if(Random.value < frequency)
			{
				// A random shine needs at least one second since the last shine finished, as
				// recorded at the end of Shine.
				if ((Time.time - _timestamp) > 1f) { 
					_element = _shines[Random.Range(0,shiningElements.Length)];
					if (_element != null && _element.activeInHierarchy) {
						StartCoroutine(Shine(_element));
					}
				}
			}
		}
	}

	void OnDisable () {
		foreach (var shine in _shines) {
			if (shine != null) {
				shine.transform.localScale = Vector3.zero;
			}
		}
	}
	
	IEnumerator Shine(GameObject shine)
	{
		var t = 0f;
		while (t < _duration) {			
			shine.transform.localScale = Vector3.one * sizeCurve.Evaluate(t);
			t += Time.deltaTime;
			shine.transform.rotation = Quaternion.Euler(0, 0, Time.time * rotationSpeed * 360f);
			yield return null;
		}
		shine.transform.localScale = Vector3.zero;
		_timestamp = Time.time;
	}
}
