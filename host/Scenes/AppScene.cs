using UnityEngine;
using UnityEngine.StandIn;

namespace Host.SceneBuilders
{
    /// <summary>The game's first scene: the persistent AppController (with ForceUpgradeCheck) and MultiplayerService, which the code finds by name, and the native plug-in's bridge that Platform.Init finds by type.</summary>
    public static class AppScene
    {
        public static void Build()
        {
            Scenes.Create("NativeBridge", typeof(FENREREN.NativeBridge));
            // The StoreConfig asset's Google Play key (none here): the billing stand-in only needs one to start.
            LORVINOR.Base.StoreConfig.Instance.AndroidIABAppKey = "standin-iab-key";
            Scenes.Create("MultiplayerService", typeof(MultiplayerService));
            Scenes.Create("AppController", typeof(AppController), typeof(ForceUpgradeCheck));
        }
    }
}
