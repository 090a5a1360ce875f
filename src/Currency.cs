/// <summary>
/// Names two currencies; a default Currency value is USD, at zero.
/// </summary>
public enum Currency { USD, EUR }
