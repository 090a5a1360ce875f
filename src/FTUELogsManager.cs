/*
 * Records first-time-user-experience funnel steps to analytics, each at most once, in a fixed
 * order. A caller passes an action and optionally a level. LogFTUE builds the step name, finds its
 * position in the ordered list, and prefixes the name with that 1-based position to form a
 * PlayerPrefs key. If the key already exists the step is skipped. Otherwise any earlier steps that
 * are not yet stored are sent first, then this step is sent. PlayerPrefs keys are the only state
 * that persists between calls and sessions.
 */
using System.Collections.Generic;
using UnityEngine;

public class FTUELogsManager : Singleton<FTUELogsManager> 
{
	/// <summary>
	/// Ordered step names. Each entry's index plus one becomes its key prefix and its stored value,
	/// so inserting or reordering entries shifts the prefix of every later step, and keys stored
	/// under the old numbering no longer match.
	/// </summary>
	List<string> ftueEvents;

	public FTUELogsManager()
	{
		// Built in the constructor, so the list exists on every instance, including instances that
		// Awake does not keep as the shared one.
		ftueEvents = new List<string>()
		{
			"_age_gate_displayed",
			"_age_entered",
			"_level0_anna_elsa_animation_started",
			"_level0_swipe_tutorial_displayed",
			"_level0_swipe_tutorial_completed",
			"_level0_tap_tutorial_displayed",
			"_level0_tap_tutorial_completed",
			"_level0_break_tutorial_displayed",
			"_level0_break_tutorial_completed",
			"_level0_end_summary",
			"_level0_end_summary_next_pressed",
			"_level1_preview_displayed",
			"_level1_play_pressed",
			"_level1_loading_displayed",
			"_level1_break_tutorial_displayed",
			"_level1_break_tutorial_completed",
			"_level1_end_summary",
			"_level1_end_summary_next_pressed",
			"_level2_preview_displayed",
			"_level2_play_pressed",
			"_level2_loading_displayed",
			"_level2_end_summary",
			"_level2_end_summary_next_pressed",
			"_level2_congratulations_displayed",
			"_level2_congratulations_continue_pressed",
			"_level3_preview_displayed",
			"_level3_play_pressed",
			"_level3_loading_displayed",
			"_level3_super_aim_activation_displayed",
			"_level3_super_aim_activated",
			"_level3_super_aim_shot_used",
			"_level3_end_summary",
			"_level3_end_summary_next_pressed",
			"_level4_preview_displayed",
			"_level4_play_pressed",
			"_level4_loading_displayed",
			"_level4_trollgem_tutorial_displayed",
			"_level4_trollgem_tutorial_completed",
			"_level4_end_summary",
			"_level4_end_summary_next_pressed",
			"_level5_preview_displayed",
			"_level5_play_pressed",
			"_level5_loading_displayed",
			"_level5_end_summary",
			"_level5_end_summary_next_pressed",
			"_level5001_preview_displayed",
			"_level5001_play_pressed",
			"_level5001_loading_displayed",
			"_level5001_end_summary",
			"_level5001_end_summary_next_pressed",
			"_level5001_chest_tutorial_displayed",
			"_level5001_chest_tutorial_tap",
			"_level5001_chest_tutorial_collect_pressed",
			"_level6_preview_displayed",
			"_level6_play_pressed",
			"_level6_loading_displayed",
			"_level6_end_summary",
			"_level6_end_summary_next_pressed",
			"_level6_congratulations_displayed",
			"_level6_congratulations_continue_pressed",
			"_level7_preview_displayed",
			"_level7_play_pressed",
			"_level7_loading_displayed",
			"_level7_snowgies_tutorial_displayed",
			"_level7_snowgies_tutorial_completed",
			"_level7_end_summary",
			"_level7_end_summary_next_pressed",
			"_level7_wheel_tutorial_displayed",
			"_level7_wheel_tutorial_spin_pressed",
			"_level7_wheel_tutorial_chest_pressed",
			"_notifications_popup_showed",
			"_notifications_popup_hide",
			"_level8_preview_displayed",
			"_level8_play_pressed",
			"_level8_loading_displayed",
			"_level8_end_summary",
			"_level8_end_summary_next_pressed",
			"_level9_preview_displayed",
			"_level9_play_pressed",
			"_level9_loading_displayed",
			"_level9_end_summary",
			"_level9_end_summary_next_pressed",
			"_level10_preview_displayed",
			"_level10_play_pressed",
			"_level10_loading_displayed",
			"_level10_growing_hit_tutorial_displayed",
			"_level10_growing_howto_tutorial_displayed",
			"_level10_growing_howto_tutorial_completed",
			"_level10_end_summary",
			"_level10_end_summary_next_pressed",
			"_level10_rate_popup_showed",
			"_level10_rate_popup_hide",
			"_level11_preview_displayed",
			"_level11_play_pressed",
			"_level11_loading_displayed",
			"_level11_end_summary",
			"_level11_end_summary_next_pressed",
			"_level12_preview_displayed",
			"_level12_play_pressed",
			"_level12_loading_displayed",
			"_level12_torch_tutorial_displayed",
			"_level12_torch_tutorial_completed",
			"_level12_end_summary",
			"_level12_end_summary_next_pressed",
			"_level13_preview_displayed",
			"_level13_play_pressed",
			"_level13_loading_displayed",
			"_level13_end_summary",
			"_level13_end_summary_next_pressed",
			"_level14_preview_displayed",
			"_level14_play_pressed",
			"_level14_loading_displayed",
			"_level14_end_summary",
			"_level14_end_summary_next_pressed",
			"_level15_preview_displayed",
			"_level15_play_pressed",
			"_level15_loading_displayed",
			"_level15_fireball_hit_tutorial_displayed",
			"_level15_fireball_howto_tutorial_displayed",
			"_level15_fireball_howto_tutorial_completed",
			"_level15_end_summary",
			"_level15_end_summary_next_pressed",
			"_level16_preview_displayed",
			"_level16_play_pressed",
			"_level16_loading_displayed",
			"_level16_end_summary",
			"_level16_end_summary_next_pressed",
			"_level17_preview_displayed",
			"_level17_play_pressed",
			"_level17_loading_displayed",
			"_level17_end_summary",
			"_level17_end_summary_next_pressed",
			"_level17_congratulations_displayed",
			"_level17_congratulations_continue_pressed",
			"_level18_preview_displayed",
			"_level18_play_pressed",
			"_level18_loading_displayed",
			"_level18_fireball_powerup_activation_displayed",
			"_level18_fireball_powerup_activated",
			"_level18_end_summary",
			"_level18_end_summary_next_pressed",
			"_level19_preview_displayed",
			"_level19_play_pressed",
			"_level19_loading_displayed",
			"_level19_end_summary",
			"_level19_end_summary_next_pressed",
			"_level20_preview_displayed",
			"_level20_play_pressed",
			"_level20_loading_displayed",
			"_level20_end_summary",
			"_level20_end_summary_next_pressed",
		};
	}

	void Awake()
	{
		// Only the first instance becomes the shared instance and is kept across scene loads;
		// later instances are not registered and are not destroyed here.
		if (Singleton<FTUELogsManager>._instance == null)
		{
			Singleton<FTUELogsManager>._instance = this;
			DontDestroyOnLoad(this.gameObject);
		}
	}

	#region Logging
	/// <summary>
	/// When level is null, action is the full step name; otherwise action is the suffix placed
	/// after the level prefix.
	/// </summary>
	public void LogFTUE(string action, LevelData level = null)
	{
		// A MaxFTUELevel of zero or less skips the level check. A positive value limits logging to
		// levels that compare at or below it; a step without a level always logs.
		if ((Singleton<AppConfig>.Instance.MaxFTUELevel <= 0) || level == null || (level.CompareToMaxFTUELevel() <= 0))
		{
			// Continues only for a user whose FBUserID is "Anonymous", or when the LogFTUE pref
			// equals 1; the -1 default makes an unset pref count as off.
			if ((Singleton<SaveManager>.Instance.User.FBUserID == "Anonymous") ||
			    (PlayerPrefs.GetInt("LogFTUE", -1) == 1))
			{
				string declaredAction = string.Empty;
				if (level == null)
				{
					declaredAction = action;
				}
				else
				{
					// For example, a codified index of 3 and action "_play_pressed" give
					// "_level3_play_pressed".
					declaredAction = "_level" + level.AnalyticsCodifiedIndex() + action;
				}
				
				// A codified index of -1999 is mapped onto the level 0 end-summary entries; other
				// actions with that index are not in the list and end at the warning below.
				if (declaredAction == "_level-1999_end_summary")
				{
					declaredAction = "_level0_end_summary";
				}
				else if (declaredAction == "_level-1999_end_summary_next_pressed")
				{
					declaredAction = "_level0_end_summary_next_pressed";
				}
				
				// IndexOf matches the whole string exactly, so a name with any difference is
				// treated as unknown, a warning is logged and nothing is sent.
				int ftueOrder = ftueEvents.IndexOf(declaredAction);
				if (ftueOrder == -1)
				{
					Debug.LogWarning("FTUELogsManager, LogFTUE: not exist " + declaredAction);
					return;
				}
				
				// For example, "_level1_play_pressed" sits at index 12, so the key becomes
				// "13_level1_play_pressed".
				declaredAction = (ftueOrder + 1).ToString() + declaredAction;

				// A step already stored by an earlier call or session is never sent again.
				if (PlayerPrefs.HasKey(declaredAction))
				{
					return;
				}

				// The first entry has no predecessors to fill in.
				if (ftueOrder > 0)
				{
					RegisterPreviousEvents(ftueOrder);
				}
				// Earlier steps are sent before this one, so analytics receives them in list
				// order. The key is written after sending, so the HasKey check above blocks
				// repeats on later calls.
				Singleton<AnalyticsManager>.Instance.LogFTUE(declaredAction);
				PlayerPrefs.SetInt(declaredAction, ftueOrder + 1);
			}
		}
	}

	/// <summary>
	/// Walks every entry before ftueOrder and sends and stores each one that has no key yet, so
	/// skipped steps still appear in the funnel. This costs one PlayerPrefs lookup per earlier
	/// step.
	/// </summary>
	void RegisterPreviousEvents(int ftueOrder)
	{
		string eventName = string.Empty;
		for (int i = 0; i < ftueOrder; i++)
		{
			// Uses the same position-plus-name key format as LogFTUE, so keys written by either
			// method are recognised by both.
			eventName = (i + 1).ToString() + ftueEvents[i];
			if (!PlayerPrefs.HasKey(eventName))
			{
				Singleton<AnalyticsManager>.Instance.LogFTUE(eventName);
				PlayerPrefs.SetInt(eventName, i + 1);
			}
		}
	}

	#endregion
}
