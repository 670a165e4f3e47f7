using UnityEngine;

public enum ModuleStatusType
{
    INIT, READY, STOP
}

/// <summary>
/// State of the module or service on this object: INIT until it reports READY or STOP.
/// </summary>
public class ModuleStatus : MonoBehaviour
{
    public ModuleStatusType status = ModuleStatusType.INIT;

    public void SetStatusReady()
    {
        status = ModuleStatusType.READY;
    }

    public void SetStatusStop()
    {
        status = ModuleStatusType.STOP;
    }
}
