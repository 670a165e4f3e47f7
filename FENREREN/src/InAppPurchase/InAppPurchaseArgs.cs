/*
 * Event data for one purchase status check, carrying the fetched purchase in receipt and any
 * error.
 */
using System;
using FENREREN.Core;

namespace FENREREN.InAppPurchase
{
    public class InAppPurchaseArgs : EventArgs
    {
        public InAppPurchaseArgs()
        {
        }

        public InAppPurchase receipt { get; internal set; }

        public FENRERENError error { get; internal set; }
    }
}
