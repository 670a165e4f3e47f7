using UnityEngine;

public static class ModuleHelpers
{
    /// <summary>
    /// False only when the module on this object has stopped; a module still starting is active.
    /// </summary>
    public static bool IsThisModuleActive(GameObject moduleObject)
    {
        ModuleStatus moduleStatus = moduleObject.GetComponent<ModuleStatus>();
        return moduleStatus == null || moduleStatus.status != ModuleStatusType.STOP;
    }
}
