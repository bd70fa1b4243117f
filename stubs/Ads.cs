// Stand-in for the ad network: an interstitial is only printed.
using System;

namespace Ads {
	public static class Interstitial {
		public static void Show() { Console.WriteLine("ad: interstitial shown"); }
	}
}
