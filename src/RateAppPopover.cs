/*
 * A popover asking for a rating. Rating, closing, or Escape (while the loading alert is not
 * showing) logs the hide event and opens the next level summary, while the feedback path only
 * logs.
 */
using UnityEngine;
public class RateAppPopover : Popover
{
    public Animator snowgiesAnimator;
    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed) 
        {
            CloseRateAppPopover();
        }
    }

    public override void Show()
    {
        base.Show();
        snowgiesAnimator.Play("RateUp");
    }

    public void RateApp()
    {
        ShowNextLevelSummary();
    }
    public void CloseRateAppPopover()
    {
        ShowNextLevelSummary();
    }
    public void ShowFeedbackPopover()
    {
        HidePopupFTUE();
    }
    private void ShowNextLevelSummary()
    {
        HidePopupFTUE();
        MapController.instance.ShowNextLevelSummary();
    }

    private void HidePopupFTUE()
    {
        var level = Level.Instance.SelectedLevel;
        // Logs the hide event against the currently selected level.
        Singleton<FTUELogsManager>.Instance.LogFTUE("_rate_popup_hide", level);
    }


}
