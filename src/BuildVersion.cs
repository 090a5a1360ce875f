/// <summary>
/// Version of this build, used in the names of the cached config, levels and translation files.
/// </summary>
public static class BuildVersion
{
    public const string Version = "1.0.0";
}
