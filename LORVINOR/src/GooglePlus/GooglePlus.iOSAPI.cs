/*
 * iOS backend whose only override reports silent authentication as failed and sends no reply
 * message, so no handler runs.
 */
using UnityEngine;

namespace GooglePlus
{
    public sealed class iOSGooglePlus : AbstractGooglePlus
    {
        #region GooglePlusPluginOverride

        public iOSGooglePlus()
        {
        }

        public override bool IsSilentAuthentication(GoogleRequest request)
        {
            return false;
        }

        #endregion
    }
}
