/// <summary>
/// Value type holding three undo settings; the constructor sets all three at once, and each field
/// stays publicly writable.
/// </summary>
public struct UndoConfig
{
    public int surfacingTimes;
    public bool afterExtraBalls;
    public string conditions;

    public UndoConfig(int surfacingTimes, bool afterExtraBalls, string conditions)
    {
        this.surfacingTimes = surfacingTimes;
        this.afterExtraBalls = afterExtraBalls;
        this.conditions = conditions;
    }
}
