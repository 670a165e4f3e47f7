using System.Diagnostics;

public enum DLogColor
{
    CYAN, GREEN, LIGHTBLUE, LIME, MAGENTA, YELLOW
}

/// <summary>
/// Debug log calls that are compiled only where INCLUDE_DLOG is defined; a colour is shown with
/// Unity rich text.
/// </summary>
public static class DLog
{
    [Conditional("INCLUDE_DLOG")]
    public static void Log(object message)
    {
        UnityEngine.Debug.Log(message);
    }

    [Conditional("INCLUDE_DLOG")]
    public static void Log(object message, DLogColor color)
    {
        UnityEngine.Debug.Log("<color=" + color.ToString().ToLower() + ">" + message + "</color>");
    }

    [Conditional("INCLUDE_DLOG")]
    public static void LogError(object message, UnityEngine.Object context = null)
    {
        UnityEngine.Debug.LogError(message, context);
    }
}
