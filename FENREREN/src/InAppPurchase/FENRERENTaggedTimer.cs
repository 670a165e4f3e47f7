/*
 * A System.Timers.Timer that also carries a settable string tag.
 */
using System.Timers;

namespace FENREREN.InAppPurchase
{
	internal class FENRERENTaggedTimer : Timer 
	{
		public string Tag { get; set; }

		public FENRERENTaggedTimer(double interval) : base(interval) {
		}
	}
}
