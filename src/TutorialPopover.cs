/*
 * A popover that can spotlight one point. UseMask records a position, and the next Show zeroes the
 * plain background's alpha and shows a circular masked background there. Hide restores the saved
 * alpha and turns the mask off. The mask flag is cleared by Hide, so UseMask must be called again
 * before each masked Show.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialPopover : Popover
{
	public MaskedBackground maskedBackground;

	public Vector2 maskSize = new Vector2(1f, 1f);

	public Vector3 maskOffset = new Vector3(0f, 1f, 0f);

	protected Image normalBackground;

	private bool useMask;

	private Vector3 maskPosition;

	private float savedAlpha;

	protected override void Start()
	{
		base.Start();
		this.normalBackground = base.GetComponent<Image>();
	}

	protected override void Update()
	{
	}

	public override void SetTargetFrameRate()
	{
	}

	public void UseMask(Vector3 position)
	{
		this.useMask = true;
		// With the default offset (0,1,0), a position of (2,3,0) puts the mask at (2,4,0).
		this.maskPosition = this.maskOffset + position;
	}

	public override void Show()
	{
		base.Show();
		if (this.useMask)
		{
			Color color = this.normalBackground.color;
			// The alpha is saved so that Hide can restore the background exactly.
			this.savedAlpha = color.a;
			color.a = 0f;
			this.normalBackground.color = color;
			this.maskedBackground.gameObject.SetActive(true);
			this.maskedBackground.SetConfiguration(this.maskPosition, MaskedBackground.MaskShape.CIRCLE, this.maskSize, true, true);
		}
	}

	public override void Hide()
	{
		base.Hide();
		if (this.useMask)
		{
			this.useMask = false;
			this.maskedBackground.gameObject.SetActive(false);
			Color color = this.normalBackground.color;
			color.a = this.savedAlpha;
			this.normalBackground.color = color;
		}
	}

	public void HideNoBase()
	{
		// base.Hide binds to Popover.Hide, so this route skips this class's mask cleanup.
		UIController.PopoverAction(false, base.Hide, UISound.NONE);
	}
}
