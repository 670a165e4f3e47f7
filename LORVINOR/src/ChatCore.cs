/*
 * Singleton module with no chat logic of its own: starting it marks its ModuleStatus ready, and
 * destroying it marks it stopped.
 */
using FENREREN.Core;
using LORVINOR.Base;
using UnityEngine;

[Prefab("ChatCore")]
[RequireComponent(typeof(ModuleStatus))]
public sealed class ChatCore : Singleton<ChatCore>, IModule
{
    private ModuleStatus moduleStatus;

    // watch out the order while Execute all awake functions
    void Awake()
    {
        // RequireComponent guarantees ModuleStatus is on this object, so this lookup finds it.
        moduleStatus = GetComponent<ModuleStatus>();
    }

    void OnDestroy()
    {
        SetStop();
    }

    public void StartModule()
    {
        SetReady();
    }

    public void SetReady()
    {
        moduleStatus.SetStatusReady();
    }

    public void SetStop()
    {
        moduleStatus.SetStatusStop();
    }
}
