using System;

// One loading-screen tip of ShowRandomTip: the localization key of the tip, and when it may be
// shown (an empty segment or progress means always).
[Serializable]
public class RandomTip
{
    public string segment;
    public string progress;
    public string tip;
}
