using LORVINOR.Base;

namespace LORVINOR.Services
{
    /// <summary>
    /// Holds the Flurry plug-in's agent, through which FlurryHandler runs its sessions and events.
    /// </summary>
    public class FlurryService : Singleton<FlurryService>
    {
        public FlurryAgent flurryAgent = new FlurryAgent();
    }
}
