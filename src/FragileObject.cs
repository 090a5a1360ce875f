/*
 * Breaks a physics object into flying pieces when it is pushed or touched by a ball or hole,
 * unless the game is already won, and saves its position, rotation and hit count for undo.
 */
using System;
using UnityEngine;

public class FragileObjectMemento : PhysicsObjectMemento
{
	public int hits;
}

public class FragileObject : PhysicsObject
{
	public override void Push(Vector2 forceToApply, Vector2 contactPoint)
	{
		base.Push(forceToApply, contactPoint);
		if (!GameMode.GameWon())
		{
			this.Die();
		}
	}

	protected override void OnCollisionEnter2D(Collision2D collision)
	{
		// After a win only hole contacts go on: the object is hidden, then still passes through
		// the base handling and Die.
		if (GameMode.GameWon())
		{
			if (!collision.gameObject.CompareTag("Hole"))
			{
				return;
			}
			base.gameObject.SetActive(false);
		}
		base.OnCollisionEnter2D(collision);
		if (collision.gameObject.CompareTag("Hole") || collision.gameObject.GetComponent<Ball>() != null)
		{
			this.Die();
		}
	}

	protected override void Die()
	{
		base.Die();
		Messenger.Broadcast("FragileObjectBroken");
		for (int i = 0; i < this.breakPieces.Length; i++)
		{
			GameObject piece = UnityEngine.Object.Instantiate<GameObject>(this.breakPieces[i]);
			piece.transform.position = base.transform.position;
			piece.transform.parent = base.transform.parent;
			// Pushes each piece out from the centre: a piece whose collider centre lies 0.3 units
			// to the right gets an impulse of (3, 0); z is dropped in the Vector2 conversion.
			Vector2 force = (piece.GetComponentInChildren<PolygonCollider2D>().bounds.center - base.transform.position) * 10f;
			piece.GetComponentInChildren<Rigidbody2D>().AddForce(force, ForceMode2D.Impulse);
		}
	}

	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		// An inactive object adds no memento.
		if (base.gameObject.activeSelf)
		{
			FragileObjectMemento fragileObjectMemento = new FragileObjectMemento();
			fragileObjectMemento.position = base.transform.position;
			fragileObjectMemento.rotation = base.transform.rotation.eulerAngles.z;
			fragileObjectMemento.hits = this.hits;
			caretaker.AddMemento(this, fragileObjectMemento);
		}
	}

	public override void RestoreFromMemento(Memento memento)
	{
		// Expects a FragileObjectMemento; any other type leaves the cast null.
		FragileObjectMemento fragileObjectMemento = memento as FragileObjectMemento;
		base.transform.position = fragileObjectMemento.position;
		base.transform.rotation = Quaternion.AngleAxis(fragileObjectMemento.rotation, Vector3.forward);
		this.hits = fragileObjectMemento.hits;
		base.gameObject.SetActive(true);
	}

	public int hits = 1;

	public GameObject[] breakPieces;
}
