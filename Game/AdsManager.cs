/*
 * Keeps the first AdsManager as instance and destroys later copies' objects. Once per run it reads
 * whether "no_ads_lt" is owned and listens for its purchase, which sets GameData.isBuyed and
 * raises LeanTween event 6. CallAds shows an interstitial only while unbought.
 */
using UnityEngine;
using Soomla.Store;

[System.Serializable]
public class AdsManager : MonoBehaviour {

	[System.NonSerialized]
	public static AdsManager instance;
	public bool dontDestroy = false;

	public virtual void Awake () {
		if(instance == null)
			instance = this;
		else
			Destroy( gameObject );

		if ( dontDestroy ) DontDestroyOnLoad( this );

		// The store is joined once a run: a bought "no_ads_lt" turns the ads off.
		if(!GameData.isInitIAP) {
			GameData.isInitIAP = true;
			StoreEvents.OnItemPurchased += OnItemPurchased;
			GameData.isBuyed = StoreInventory.GetItemBalance("no_ads_lt") > 0;
		}
	}

	public virtual void OnItemPurchased(string itemId) {
		if(itemId == "no_ads_lt") {
			GameData.isBuyed = true;
			LeanTween.dispatchEvent(6);
		}
	}

	public virtual void CallAds() {
		if(!GameData.isBuyed)
			Ads.Interstitial.Show();
	}
}
