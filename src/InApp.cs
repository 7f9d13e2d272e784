/*
 * Wraps the Prime31 billing plugin as a singleton. After init with the Android key, it queries
 * product data only while in the main menu and retries until productsList holds a product. It
 * stores products by ID and writes the prices of skin and character products, converted to cents,
 * onto shop data. Purchases, restores and owned items all pass through OnMakePurchase, which
 * closes the purchasing popup, picks a callback (explicit, then exact ID, then two-segment prefix)
 * and records success. CloseOffer picks a souls or gems pack near a wanted amount.
 */
using UnityEngine;
using Prime31;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class InApp : Singleton<InApp> {

	public delegate void PurchaseAction(string v, bool didSucceed);
	public delegate void ShowDialog(bool didSucceed);

	[SerializeField]
	private string androidKey;
	private ShowDialog _showDialogCallback;

	public string priceSufix
	{
		get; protected set;
	}

	[SerializeField]
	private string[] crossProductIds = {"doz_1", "doz_2", "doz_3", "doz_4"};
	private Dictionary<string, PurchaseAction> purchaseEvent = new Dictionary<string, PurchaseAction>();
	private Dictionary<string, PurchaseAction> purchaseEventPrefixMap = new Dictionary<string, PurchaseAction>();
	public Dictionary<string, IAPProduct> productsList = new Dictionary<string, IAPProduct>();


	public string[] GetProductIds() { //only products that is present in each platforms
		// Returns a copy, so callers can change it without touching crossProductIds;
		// GetCrossProductIds hands out the array itself.
		string[] res = new string[crossProductIds.Length];
		System.Array.Copy(crossProductIds, res, crossProductIds.Length);
		return res;
	}

	public string[] GetCrossProductIds() { //only products that is present in each platforms
		return crossProductIds;
	}

	public override void AfterInitInstance() {
		priceSufix = null;
		string key = androidKey;
		IAP.init ( key );
	}

	void Awake() {
		InitInstance ();
	}

	/// <summary>
	/// The first request may schedule a 3-second retry; that retry is cancelled and replaced by a
	/// single retry after 4 seconds.
	/// </summary>
	void Start() {
		request ();
		CancelInvoke ("request");
		Invoke ("request", 4);
	}

	public void request() {
		if (Singleton<GameController>.Instance.gameState == GameController.GameState.GAME_MAIN_MENU) {
			IAP.requestProductData (crossProductIds, crossProductIds, productList =>
            {
				List<IAPProduct> products = new List<IAPProduct>();
				foreach (IAPProduct product in productList)
				{
					if (!product.productId.Contains("srmo.souls."))
					{
						products.Add(product);
					}
				}
                reciveData(products);
            });
		}
		// Checked straight after the request is issued, so while productsList is empty a retry is
		// scheduled every 3 seconds, whatever the game state.
		if (productsList.Count == 0) {
			CancelInvoke("request");
			Invoke ("request", 3f);
		}
	}

	public void reciveData(List<IAPProduct> productList, bool replace = true) {
		if (productList.Count > 0)
		{
			// The currency code of the first product stands for all of them; an empty list leaves
			// priceSufix unchanged.
			priceSufix = productList[0].currencyCode;
		}

        foreach (var p in productList)
        {
			try
			{
				// With replace false, products already stored are kept and their prices are not
				// read again.
				if (!productsList.ContainsKey(p.productId) || replace)
				{
					productsList[p.productId] = p;
					string priceStr = p.price;

					string skinPrefix = "srmo.skin.";
					if (p.productId.Contains(skinPrefix))
					{
                        string skinID = p.productId.Substring(skinPrefix.Length);
						SkinController.SkinInfo skin = Singleton<SkinController>.Instance.GetSkinToLowerCases(skinID);
						if (skin != null)
						{
							// In cents: one or two digits after the last ',' or '.' are the decimals; any other ',' or '.' groups thousands.
							Match decimals = Regex.Match(priceStr, @"[.,](\d{1,2})\D*$");
							// Examples: "1,234.99" keeps digits 123499 with two decimals, times 1
							// gives 123499; "4.5" gives 45 times 10 = 450; "$5" has no decimal
							// match, so 5 times 100 = 500. A price with no digits fails
							// float.Parse and is logged by the catch below.
							skin.shopInfo.money = Mathf.Round(float.Parse(Regex.Replace(priceStr, @"\D", "")) * (float)System.Math.Pow(10, 2 - decimals.Groups[1].Length));
						}
						else Debug.Log("cannot find skin: " + skinID);
					}

					string avatarPrefix = "srmo.character.";
					if (p.productId.Contains(avatarPrefix)) {
						string avatarID = p.productId.Substring (avatarPrefix.Length);
						foreach (AvatarController.CharShopInfo avatarInfo in Singleton<GameController>.Instance.avatarController.charAvatars) {
							// Character names match after lowercasing and turning spaces into
							// dots, so "Dark Knight" matches the ID suffix "dark.knight".
							if (avatarInfo.name.ToLower ().Replace (' ', '.') == avatarID) {
								Match decimals = Regex.Match(priceStr, @"[.,](\d{1,2})\D*$");
								avatarInfo.money = Mathf.Round(float.Parse(Regex.Replace(priceStr, @"\D", "")) * (float)System.Math.Pow(10, 2 - decimals.Groups[1].Length));
							}
						}
					}
				}
			}
			catch (System.Exception e)
			{
				Debug.LogWarning("cannot read price of " + p.productId + ": " + e.Message);
			}
        }

		// Check for already purchased products
		foreach (GooglePurchase item in IAP.androidPurchasedItems) {
			Debug.Log("Restore : item.productId " + item.productId + " ps=" + item.purchaseState);
			// Owned purchases are replayed as successes with no explicit action, so their ID or
			// prefix callbacks run again each time product data arrives.
			OnMakePurchase(item.productId, true, null);
		}
		Singleton<HintController>.Instance.ShopCalculate();
	}

	/// <summary>
	/// Only IDs containing the souls or gems prefix count (any other type uses an empty prefix,
	/// which every ID contains), and the first space-separated word of the description is read as
	/// the amount. Returns the smallest amount strictly above compareValue, else the nearest
	/// amount, else null. For example, wanting 120 among 100, 250 and 500 gives 250, and wanting
	/// 600 gives 500.
	/// </summary>
	public string CloseOffer(int compareValue, inappPanel.PurchaseType type)
	{
		int bestDiff = 10000000;
		int bestValBigger = compareValue + bestDiff;
		string bestIDBigger = null;
		string bestID = null;

		string findStr = string.Empty;
		if (type == inappPanel.PurchaseType.SOULS)
			findStr = "srmo.souls.";
		else if (type == inappPanel.PurchaseType.GEMS)
			findStr = "srmo.gems.";
		foreach (KeyValuePair<string, IAPProduct> product in productsList)
		{
			IAPProduct p = product.Value;
			if (p.productId.Contains(findStr))
			{
				int productVal = 0;
				if (int.TryParse(p.description.Split(' ')[0], out productVal))
				{
					int diff = Mathf.Abs(compareValue - productVal);
					if (productVal > compareValue && productVal < bestValBigger)
					{
						bestValBigger = productVal;
						bestIDBigger = p.productId;
					}
					if (diff < bestDiff)
					{
						bestDiff = diff;
						bestID = p.productId;
					}
				}
			}
		}
		if (bestIDBigger == null)
			return bestID;
		return bestIDBigger;
	}

	/// <summary>
	/// Makes the same choice as the other overload, but never returns ignoreProductID.
	/// </summary>
	public string CloseOffer(int compareValue, inappPanel.PurchaseType type, string ignoreProductID)
	{
		int bestDiff = 10000000;
		int bestValBigger = compareValue + bestDiff;
		string bestIDBigger = null;
		string bestID = null;

		string findStr = string.Empty;
		if (type == inappPanel.PurchaseType.SOULS)
			findStr = "srmo.souls.";
		else if (type == inappPanel.PurchaseType.GEMS)
			findStr = "srmo.gems.";
		foreach (KeyValuePair<string, IAPProduct> product in productsList)
		{
			IAPProduct p = product.Value;
			if (p.productId.Contains(findStr) && p.productId != ignoreProductID)
			{
				int productVal = 0;
				if (int.TryParse(p.description.Split(' ')[0], out productVal))
				{
					int diff = Mathf.Abs(compareValue - productVal);
					if (productVal > compareValue && productVal < bestValBigger)
					{
						bestValBigger = productVal;
						bestIDBigger = p.productId;
					}
					if (diff < bestDiff)
					{
						bestDiff = diff;
						bestID = p.productId;
					}
				}
			}
		}
		if (bestIDBigger == null)
			return bestID;
		return bestIDBigger;
	}


	#region InApp functions
	/// <summary>
	/// Adds v to every character code; a second call with -v restores the input as long as no code
	/// left the char range.
	/// </summary>
	private string EncryptOrDecrypt(string text, int v)
	{
		string res = string.Empty;
		for (int i = 0; i < text.Length; i++)
		{
			res += (char)((int)text[i] + v);
		}
		return res;
	}

	public void InitInApp(ShowDialog showDialogCallback)
	{
		_showDialogCallback = showDialogCallback;
	}

	/// <summary>
	/// Keeps one callback per product ID; registering again replaces it, and it takes precedence
	/// over prefix callbacks.
	/// </summary>
	public void AddCallbackForPurchace(string productId, PurchaseAction PurchaseAction) {
		purchaseEvent[productId] = PurchaseAction;
	}

	/// <summary>
	/// Prefix keys must have the shape OnMakePurchase derives, the ID up to its second dot, such as
	/// "srmo.gems".
	/// </summary>
	public void AddCallbackForPrefix(string prefix, PurchaseAction PurchaseAction) {
		purchaseEventPrefixMap[prefix] = PurchaseAction;
	}

	public void PurchaceConsumable(string productId, PurchaseAction purchaseAction = null, bool isShowDialog = true) {
		Debug.Log ("purchaseC " + productId);
		IAP.purchaseConsumableProduct(productId, ( didSucceed, error ) => {

			// Error text containing "response: 7" is handled as a successful purchase.
			if ( error != null && error.Contains( "response: 7" ) )
			{
				didSucceed = true;
			}

			Debug.Log ("purchasing product " + productId + " result: " + didSucceed);
			if ( !didSucceed ) {
				Debug.Log ("purchase error: " + error);
			}
			OnMakePurchase(productId, didSucceed, purchaseAction);
			if (isShowDialog) {
				ShowPopUp (didSucceed);
			}
		});
	}

	public void PurchaceNonConsumable(string productId, PurchaseAction purchaseAction = null, bool isShowDialog = true) {
		Debug.Log ("purchaseNC " + productId);
		IAP.purchaseNonconsumableProduct(productId, ( didSucceed, error ) => {

			if ( error != null && error.Contains( "response: 7" ) )
			{
				didSucceed = true;
			}

			Debug.Log ("purchasing product " + productId + " result: " + didSucceed);
			if ( !didSucceed ) {
				Debug.Log ("purchase error: " + error);
			}
			OnMakePurchase(productId, didSucceed, purchaseAction);
			if (isShowDialog) {
				ShowPopUp (didSucceed);
			}
		});
	}

	public void Restore()
	{
		bool isRestored = false;
		// Check for already purchased products
		foreach (GooglePurchase item in IAP.androidPurchasedItems) {
			OnMakePurchase(item.productId, true, null);
			isRestored = true;
		}

		// The callback shows a success dialog for each product it receives. The final dialog below
		// shows isRestored as it stands right after the request is issued.
		IAP.restoreCompletedTransactions (productId => {
			OnMakePurchase (productId, true, null);
			isRestored = true;
			ShowPopUp(true);
		});
		ShowPopUp(isRestored);
	}

	private void OnMakePurchase(string productID, bool didSucceed, PurchaseAction purchaseAction = null) {
		Singleton<PopUpController>.Instance.CloseFrontPopUp ("Purchasing");
		if (purchaseAction == null) {
			// For "srmo.gems.100" the scan stops at the second dot, so i = 9 and the prefix is
			// "srmo.gems"; an ID with fewer than two dots uses the whole ID.
			int i = 0, countDots = 0;
			for (; i < productID.Length; i++) {
				if (productID [i] == '.') {
					countDots++;
				}
				if (countDots >= 2) {
					break;
				}
			}
			string prefix = productID.Substring (0, i);
			if (purchaseEvent.TryGetValue (productID, out purchaseAction)) {
				purchaseAction (productID, didSucceed);
			} else {
				if (purchaseEventPrefixMap.TryGetValue (prefix, out purchaseAction)) {
					purchaseAction (productID, didSucceed);
				}
			}
		} else {
			purchaseAction (productID, didSucceed);
		}
		// Callbacks run for failures too, but only a success sets the purchased flag and
		// recalculates hints.
		if (didSucceed)
		{
			SPlayerPrefs.SetString ("purchased", "inp");
			Singleton<HintController>.Instance.Calculate ();
		}
	}

	void ShowPopUp(bool isRestored) {
		if (_showDialogCallback != null) {
			_showDialogCallback (isRestored);
		}
	}

	#endregion
}
