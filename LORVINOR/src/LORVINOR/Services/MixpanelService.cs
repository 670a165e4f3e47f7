using System.Collections.Generic;
using LORVINOR.Base;

namespace LORVINOR.Services
{
    /// <summary>
    /// Sends the game's events to Mixpanel through its plug-in; super properties go with every event.
    /// </summary>
    public class MixpanelService : Singleton<MixpanelService>
    {
        /// <summary>
        /// The project token, set on the service's prefab.
        /// </summary>
        [UnityEngine.SerializeField]
        string token = string.Empty;

        public void StartService()
        {
            Mixpanel.Init(token);
        }

        public void SendEvent(string eventName, Dictionary<string, object> properties)
        {
            Mixpanel.Track(eventName, properties);
        }

        public void SetSuperProperties(Dictionary<string, object> properties)
        {
            Mixpanel.Register(properties);
        }
    }
}
