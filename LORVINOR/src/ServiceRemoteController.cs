/*
 * Holds on/off flags per service from remote custom data. ServiceManager reads serviceControlDict
 * when it creates service objects, so ParseData must run before LoadAllServices to have any
 * effect.
 */
using System.Collections.Generic;
using LORVINOR.Base;
using UnityEngine;

[Prefab("ServiceRemoteController")]
public class ServiceRemoteController : Singleton<ServiceRemoteController>
{
    private void Awake()
    {
        serviceControlDict = new Dictionary<string, bool>();
    }

    public Dictionary<string, bool> serviceControlDict { get; private set; }

    public void ParseData(Dictionary<string, object> customDataDict)
    {
        // Null or empty data leaves the existing flags as they are.
        if (customDataDict == null || customDataDict.Count == 0)
        {
            return;
        }

        string moduleName = (string)customDataDict["controlModuleName"];

        List<object> services = customDataDict["services"] as List<object>;
        foreach (Dictionary<string, object> serviceDict in services)
        {
            var serviceName = (string)serviceDict["name"];
            // "active" must be the text "true" or "false", in any case; other text throws
            // FormatException. A repeated name overwrites the earlier flag.
            bool serviceActive = bool.Parse((string)serviceDict["active"]);

            DLog.Log("serviceName: " + serviceName + ", isActive: " + serviceActive);

            serviceControlDict[serviceName] = serviceActive;
        }
    }
}
