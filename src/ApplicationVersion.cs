using UnityEngine;

/// <summary>
/// Version of the client as the config service and the settings window show it
/// </summary>
public static class ApplicationVersion
{
    public const string version = "1.0";
    public const string build = "1";

    public static string os
    {
        get { return Application.platform.ToString(); }
    }
}
