/// <summary>
/// Version of the app bundle (dotted integers, as ForceUpgradeCheck compares them).
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly string version = "1.0.0";
}
