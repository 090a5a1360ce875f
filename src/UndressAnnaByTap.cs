/*
 * Cycles two objects through three visibility states each time a "Shoot" message arrives. It
 * subscribes in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;

public class UndressAnnaByTap : MonoBehaviour
{
		public GameObject		hat;
		public GameObject		cape;

		int	i = 3;

		// Use this for initialization
		void Start ()
		{
				Messenger.AddListener ("Shoot", OnTap);
		}

		void OnDestroy ()
		{
				Messenger.RemoveListener ("Shoot", OnTap);
		}

		void OnTap ()
		{
				// Because i starts at 3, the first tap takes case 0 (hat hidden, cape shown), then
				// case 1 (both hidden), then case 2 (both shown), and the cycle repeats.
				switch (i % 3) {
				case 0:
						hat.gameObject.SetActive (false);
						cape.gameObject.SetActive (true);
						break;

				case 1:
						hat.gameObject.SetActive (false);
						cape.gameObject.SetActive (false);
						break;

				case 2:
						hat.gameObject.SetActive (true);
						cape.gameObject.SetActive (true);
						break;
				}

				i++;
		}
}
