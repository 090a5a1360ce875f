/// <summary>
/// A/B test segment of the player, drawn once at random and kept in PlayerPrefs; it picks the
/// Config_ and LevelsData_ variants by name.
/// </summary>
public enum Segment { S0, S1, S2, S3, S4, S5, S6, S7, S8, S9, SA, SB, SC, SD, SE, SF }
