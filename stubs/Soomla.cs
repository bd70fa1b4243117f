// Stand-in for the Soomla store (billing). It charges nobody: BuyItem answers unpaid. Only a
// test's own call to CompletePurchase completes a purchase, which sets the item's balance and
// raises OnItemPurchased.
using System;
using System.Collections.Generic;

namespace Soomla.Store {
	public static class StoreInventory {
		public static readonly Dictionary<string, int> balances = new Dictionary<string, int>();

		public static void BuyItem(string itemId) { Console.WriteLine("store: " + itemId + " not paid"); }

		public static int GetItemBalance(string itemId) { return balances.TryGetValue(itemId, out var b) ? b : 0; }

		public static void CompletePurchase(string itemId) {
			balances[itemId] = GetItemBalance(itemId) + 1;
			StoreEvents.OnItemPurchased?.Invoke(itemId);
		}
	}

	public static class StoreEvents {
		public static Action<string> OnItemPurchased;
	}
}
