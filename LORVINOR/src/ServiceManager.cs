/*
 * Persistent singleton that creates the service objects and reports when all of them are ready.
 * LoadAllServices instantiates each prefab that ServiceRemoteController has not switched off,
 * parents it here and sends it "InitService". It then sets checkUpdate. Update polls every
 * ModuleStatus each frame until all read READY, then raises OnAllServicesLoaded once. Reset
 * destroys the created objects and stops the polling.
 */
using System;
using UnityEngine;
using LORVINOR.Base;
using System.Collections.Generic;

[Prefab("ServiceManager")]
public class ServiceManager : Singleton<ServiceManager>
{
	public event Action OnAllServicesLoaded;
	public List <GameObject> servicePrefabs = new List<GameObject>();
	public List <GameObject> serviceObjects = new List<GameObject>();

	private bool checkUpdate;

	void Awake()
	{     
        // When the helper returns true, Awake stops before the reset listener and
        // DontDestroyOnLoad are set up.
        if(GameObjectRemoveHelper.FindAndRemoveGameObject(gameObject,"ServiceManager"))
        {
            return;
        }

        DLog.Log("Service Manager On", DLogColor.GREEN);

        EnabledResetListener();

		DontDestroyOnLoad(gameObject);
	}
	
	void Update ()
	{
		if(checkUpdate)
		{
			if(CheckServicesReady())
			{
				// Cleared before the event is raised so it fires once per load. If nobody has
				// subscribed by then, the signal is not repeated.
				checkUpdate = false;

				if(OnAllServicesLoaded != null)
				{
					DLog.Log("OnAllServicesLoaded", DLogColor.GREEN);
					OnAllServicesLoaded();
				}
			}
		}
	}

	protected override void Reset()
	{
		DLog.LogError(gameObject.name + ": Reset function was triggered.");
		// Clearing the flag stops a pending ready event for objects that are being destroyed.
		checkUpdate = false;
		foreach (GameObject serviceObject in serviceObjects)
		{
			Destroy(serviceObject);
		}
		serviceObjects.Clear();
	}
	
    // Services that are "Remotely Off" is not instantiated.
	public void CreateServiceObjects()
	{
		foreach (GameObject serviceObjectPrefab in servicePrefabs)
		{
			// If service is 'remotely' active
			if (IsServiceRemotelyActive(serviceObjectPrefab.name))
			{
				GameObject serviceObject = (GameObject) Instantiate(serviceObjectPrefab);
				// Instantiate adds "(Clone)", so the prefab name is restored for lookups by name.
				serviceObject.name = serviceObjectPrefab.name;
				serviceObject.transform.parent = transform;

				serviceObjects.Add (serviceObject);
			}
		}
	}

    private bool IsServiceRemotelyActive(string servicePrefabName)
    {
        bool isActive = true;

        // A service with no remote entry counts as active.
        if (Singleton<ServiceRemoteController>.Instance.serviceControlDict.ContainsKey(servicePrefabName))
        {
            bool serviceControlVal = Singleton<ServiceRemoteController>.Instance.serviceControlDict[servicePrefabName];
            isActive = serviceControlVal;
        }

        return isActive;
    }
	
	public void LoadAllServices()
	{
		CreateServiceObjects();

		// The check depends on created objects: if there are none (no service prefab, or every one
		// remotely off), the empty list counts as ready and the event fires on the next frame.
		{
			// Set before InitService goes out, so services that become ready during the call are
			// still caught by the next Update.
			checkUpdate = true;
		
			foreach (GameObject serviceObject in serviceObjects)
			{
				// Unity's SendMessage logs an error when no component on the object has
				// InitService.
				serviceObject.SendMessage("InitService");
			}
		}
	}

	private bool CheckServicesReady()
	{
		bool isReady = true;

		foreach (GameObject serviceObject in serviceObjects)
		{
			// Each service object needs a ModuleStatus; one without it would throw here. Every
			// service must be READY, and STOP counts as not ready.
			if(serviceObject.GetComponent<ModuleStatus>().status != ModuleStatusType.READY)
			{
				isReady = false;
			}
		}

		return isReady;
	}

	public void UnsupportedAPI()
    {
		DLog.LogError("Unsupported API");
    }

    public void ServerUnreachable()
    {
		DLog.LogError("Server Unreachable");
    }

    public void ServerMaintenance()
    {
		DLog.LogError("Server Maintenance");
    }

    public void WebSocketError()
    {
		DLog.LogError("ServiceManager: SOCKET ERROR");
    }
}
