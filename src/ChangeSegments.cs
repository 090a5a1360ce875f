/*
 * Debug panel for choosing the app's segment. It starts from AppConfig's SegmentChosen and steps a
 * local copy on each SelectNextSegment. The choice is kept only when Change writes it to
 * PlayerPrefs and broadcasts "ShowRestartApp".
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeSegments : DebugElement
{
	public Text ActualSegmentText;
	public Text SelectedSegmentText;
	/// <summary>
	/// Local selection; AppConfig is read once in Start and is not written back here.
	/// </summary>
	private Segment SegmentChosen;

	public override void Start()
	{
		base.Start();

		SegmentChosen = Singleton<AppConfig>.Instance.SegmentChosen;
		SelectedSegmentText.text = this.SegmentChosen.ToString();
		ActualSegmentText.text = "Current Segment: " + this.SegmentChosen;
	}

	public void SelectNextSegment()
	{
		// Cycles S0 to S9, then SA to SF, and wraps from SF back to S0; a value outside these
		// sixteen stays unchanged.
		if (SegmentChosen == Segment.S0)
			SegmentChosen = Segment.S1;
		else if (SegmentChosen == Segment.S1)
			SegmentChosen = Segment.S2;
		else if (SegmentChosen == Segment.S2)
			SegmentChosen = Segment.S3;
		else if (SegmentChosen == Segment.S3)
			SegmentChosen = Segment.S4;
		else if (SegmentChosen == Segment.S4)
			SegmentChosen = Segment.S5;
		else if (SegmentChosen == Segment.S5)
			SegmentChosen = Segment.S6;
		else if (SegmentChosen == Segment.S6)
			SegmentChosen = Segment.S7;
		else if (SegmentChosen == Segment.S7)
			SegmentChosen = Segment.S8;
		else if (SegmentChosen == Segment.S8)
			SegmentChosen = Segment.S9;
		else if (SegmentChosen == Segment.S9)
			SegmentChosen = Segment.SA;
		else if (SegmentChosen == Segment.SA)
			SegmentChosen = Segment.SB;
		else if(SegmentChosen == Segment.SB)
			SegmentChosen = Segment.SC;
		else if(SegmentChosen == Segment.SC)
			SegmentChosen = Segment.SD;
		else if(SegmentChosen == Segment.SD)
			SegmentChosen = Segment.SE;
		else if(SegmentChosen == Segment.SE)
			SegmentChosen = Segment.SF;
		else if(SegmentChosen == Segment.SF)
			SegmentChosen = Segment.S0;

		SelectedSegmentText.text = SegmentChosen.ToString();
	}

	public void Change()
	{
		// Stores the enum's integer value under "ActualSegment".
		PlayerPrefs.SetInt("ActualSegment", (int)SegmentChosen);
		Messenger.Broadcast("ShowRestartApp");
	}
}
