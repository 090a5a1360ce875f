/// <summary>
/// A WaitForNextLevel that loads the build index set in WaitForLevelIdx instead; while it is 0
/// the next scene in the build order is loaded.
/// </summary>
public class WaitForNextLevelIdx : WaitForNextLevel {
	public int WaitForLevelIdx;

	protected override int NextLevelIdx {
		get { return WaitForLevelIdx > 0 ? WaitForLevelIdx : base.NextLevelIdx; }
	}
}
