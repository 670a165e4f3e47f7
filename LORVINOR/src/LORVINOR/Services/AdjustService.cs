/*
 * Static pass-throughs from the game to the Adjust plug-in, each forwarding its arguments
 * unchanged. Only appDidLaunch adds logic: it chooses the environment and reads the app token and
 * log level from AdjustConfig.
 */
using System;
using System.Collections.Generic;
using com.adjust.sdk;
using LORVINOR.Base;

namespace LORVINOR.Services
{
    /// <summary>
    /// The game's calls to the Adjust plug-in; appDidLaunch starts it with the AdjustConfig app token,
    /// in production only for the "Production" environment.
    /// </summary>
    public static class AdjustService
    {
        public static void appDidLaunch()
        {
            // The label must match "Production" exactly, case included. Any other label, such as
            // "production" or a staging name, starts Adjust in Sandbox.
            AdjustUtil.AdjustEnvironment environment = AppConfig.EnvLabel.Equals("Production") ? AdjustUtil.AdjustEnvironment.Production : AdjustUtil.AdjustEnvironment.Sandbox;
            // Throws IndexOutOfRangeException when SelectedKeyIndex lies outside AdjustKeys. The
            // final false argument is passed to the plug-in as given.
            Adjust.appDidLaunch(AdjustConfig.Instance.AdjustKeys[AdjustConfig.Instance.SelectedKeyIndex], environment, AdjustConfig.LogLevel, false);
        }

        public static bool isEnabled()
        {
            return Adjust.isEnabled();
        }

        public static void setEnabled(bool enabled)
        {
            Adjust.setEnabled(enabled);
        }

        public static void trackEvent(string eventToken, Dictionary<string, string> parameters)
        {
            Adjust.trackEvent(eventToken, parameters);
        }

        public static void trackRevenue(double cents, string eventToken, Dictionary<string, string> parameters)
        {
            Adjust.trackRevenue(cents, eventToken, parameters);
        }

        public static void setResponseDelegate(Action<ResponseData> responseDelegate, string sceneName)
        {
            Adjust.setResponseDelegate(responseDelegate, sceneName);
        }
    }
}
