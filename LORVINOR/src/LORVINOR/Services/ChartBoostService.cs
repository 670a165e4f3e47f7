using LORVINOR.Base;
using UnityEngine;

namespace LORVINOR.Services
{
    /// <summary>
    /// Starts the Chartboost ads plug-in with the app's id and signature, set on the service's prefab.
    /// </summary>
    public class ChartBoostService : Singleton<ChartBoostService>
    {
        [SerializeField]
        string appId = string.Empty;
        [SerializeField]
        string appSignature = string.Empty;

        public void StartService()
        {
            Chartboost.Init(appId, appSignature);
        }
    }
}
