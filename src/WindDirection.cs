/// <summary>
/// Two wind directions; a default WindDirection value is LEFT_WIND.
/// </summary>
public enum WindDirection { LEFT_WIND, RIGHT_WIND }
