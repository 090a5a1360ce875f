/*
 * Swaps places with the settings popover. Showing it hides settings, and hiding it plays a cancel
 * sound and reopens settings with the remembered in-game flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class HowToPlayPopover : Popover {
    private bool _inGame;
    public Text multiplier1;
    public Text growing1;
    public Text double1;

    protected override void Start() {        
        base.Start();
        Invoke("TranslateBoosterQuantities", 1f);
    }

    /// <summary>
    /// Fills the {0} placeholder in each text with the fixed quantities 20, 10 and 3. It runs once,
    /// a second after Start.
    /// </summary>
    private void TranslateBoosterQuantities() {
        multiplier1.text = string.Format(multiplier1.text, 20);
        growing1.text = string.Format(growing1.text, 10);
        double1.text = string.Format(double1.text, 3);
    }

    public void Show(bool inGame) {
        // Stored so Hide can pass the same flag back to settingsPopover.Show.
        _inGame = inGame;
        UIController.Instance.settingsPopover.Hide();
        base.Show();
    }

    public override void Hide() {
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.guiCancel);
        base.Hide();
        UIController.Instance.settingsPopover.Show(_inGame);
    }
}
