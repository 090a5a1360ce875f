/// <summary>
/// Separates production from development; a default EnvironmentType is PRODUCTION.
/// </summary>
public enum EnvironmentType { PRODUCTION, DEVELOPMENT }
