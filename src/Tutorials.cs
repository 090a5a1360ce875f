/// <summary>
/// Numbers tutorials and their steps; both enums start at -1 for none, so the first real entry is
/// zero.
/// </summary>
public enum Tutorials { NONE = -1, INTRO, UNDO, SUPER_AIM, SCORE_MULTIPLIER, SNOWGIES, SPIRAL, TORCH, HEART, 
	HOLES, BLIZZARD, GROWING_BALL, DOUBLE_BALL, FIRE_BALL, SHOCK_WAVE, SUN_BLAST, BOOSTERS_PACK, PAINT, COLORED, PULL_SNOWGIES, FIRE_BALL_POWERUP, TOUCH3D }

/// <summary>
/// Steps do not line up with Tutorials one to one, because some tutorials take several entries; for
/// example, SUPER_AIM is 2 in Tutorials, but SuperAim_step_1 is 3, after three Introduction steps.
/// </summary>
public enum TutorialsSteps { None = -1, Introduction_step_1, Introduction_step_2, Introduction_step_3, 
	SuperAim_step_1, SuperAim_step_2, SuperAim_step_3, Snowgies, Torch, Heart, Holes, 
	Blizzard_step_1, Blizzard_step_2, Sun_Blast_step1, Sun_Blast_step2, Sun_Blast_step3, Sun_Blast_step4, Boosters_Pack, Fireball_PowerUp, Spiral, Paint_step_1, Colored_step_1, Colored_step_2, Colored_step_3, Pull_Snowgies_1
}
