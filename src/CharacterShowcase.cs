/*
 * Cycles through showcase characters on each "Shoot" tap while every character spins about the
 * vertical axis each frame.
 */
using UnityEngine;

public class CharacterShowcase : MonoBehaviour
{

	public GameObject[] characters;
	int index = 0;
	public float speed;

	// Use this for initialization
	void Start ()
	{
		Messenger.AddListener<TapGesture>("Shoot", OnTap);
	}
	
	void OnDestroy()
	{
		Messenger.RemoveListener<TapGesture>("Shoot", OnTap);
	}

	private void OnTap(TapGesture gesture)
	{
		// With three characters, moving index to 1 turns on character 1 and turns off character
		// (1+2)%3 = 0, the previous one.
		index++;
		characters[index % characters.Length].SetActive(true);
		characters[(index + 2) % characters.Length].SetActive(false);
	}

	// Update is called once per frame
	void Update ()
	{
		foreach (GameObject c in characters)
			c.transform.Rotate(Vector3.up, speed * Time.deltaTime);
	}
}
