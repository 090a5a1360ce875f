/*
 * An undo power-up button that is interactable only while the game has a move to undo and the
 * power-up is not active.
 */
using UnityEngine;

public class UndoPowerUpButton : PowerUpButton
{
	protected override void Start()
	{
		Messenger.AddListener("UndoFinished", OnUndoFinished);
	}

	protected override void OnDestroy()
	{
		Messenger.RemoveListener("UndoFinished", OnUndoFinished);
	}

	private void Update()
	{
		this.button.interactable = (GameController.instance.IsThereSomethingToUndo() && !this.active);
	}

	protected override void PowerUpSelected()
	{
		base.PowerUpSelected();
		// The sound plays only when game sounds are loaded.
		if (SoundManager.Instance.GameSounds != null)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.undoPowerUp, 1f);
		}
	}

	private void OnUndoFinished()
	{
		// The power-up counts as used once an "UndoFinished" message arrives.
		OnPowerUpUsed(this.powerUpType);
	}
}
