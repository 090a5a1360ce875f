/// <summary>
/// Lists level kinds, some combining others, such as COLORED_AND_TORCH.
/// </summary>
public enum LevelType { COLORED, TORCH, COLORED_AND_TORCH, DROP_HEART, TROLLS_CRYSTALS, TROLLS,
	BUILD_A_SCULPTURE, FIGHT_THE_FREEZING, HOLES, SNOWGIE, PAINT, SCORE }
