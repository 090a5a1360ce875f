/// <summary>
/// Names four villager animation states; Idle is the default value.
/// </summary>
public enum VillagerAnimation { Idle, Talking, Listening, Walking }
