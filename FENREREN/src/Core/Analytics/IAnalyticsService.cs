using System.Collections.Generic;

namespace FENREREN.Core.Analytics
{
    /// <summary>
    /// An analytics service that AnalyticsManager forwards sessions and events to.
    /// </summary>
    public interface IAnalyticsService
    {
        void StartSession();

        void PostEvent(string key, Dictionary<string, string> parameters);
    }
}
