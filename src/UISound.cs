/// <summary>
/// Names UI sound cues; NONE is zero and the default UISound.
/// </summary>
public enum UISound { 
        NONE, 
        CLICK, 
        CANCEL,
        PLAY_CLICK,
}
