// Stand-in for the Prime31 Google In-App Billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase,
// GoogleSkuInfo). Billing can't be had here: the stand-in answers unpaid. Inventory queries list the SKUs
// asked for, with prices from IAB_STANDIN_PRICES ("sku=0.99,sku2=4.99"), else IAB_STANDIN_DEFAULT_PRICE,
// else "0.99" (plain numbers: AdjustHandler parses the price as a double), in IAB_STANDIN_CURRENCY (else
// "USD"). A purchase fails unless a test sets GoogleIAB.StandInPaid = true; a paid purchase stays owned,
// and listed by queryInventory, until consumed. Answers arrive on the main thread in a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
	public enum GooglePurchaseState { Purchased, Canceled, Refunded }

	public string packageName;
	public string orderId;
	public string productId;
	public long purchaseTime;
	public GooglePurchaseState purchaseState;
	public string purchaseToken;
	public string signature;
	public string originalJson;

	public override string ToString()
	{
		return string.Format("<GooglePurchase> orderId: {0}, productId: {1}, purchaseState: {2}, purchaseToken: {3}", orderId, productId, purchaseState, purchaseToken);
	}
}

public class GoogleSkuInfo
{
	public string productId;
	public string price;
	public string priceCurrencyCode;
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported() { PluginLoop.Post(() => { if (billingSupportedEvent != null) billingSupportedEvent(); }); }
	internal static void BillingNotSupported(string error) { PluginLoop.Post(() => { if (billingNotSupportedEvent != null) billingNotSupportedEvent(error); }); }
	internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { PluginLoop.Post(() => { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus); }); }
	internal static void QueryInventoryFailed(string error) { PluginLoop.Post(() => { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error); }); }
	internal static void PurchaseSucceeded(GooglePurchase purchase) { PluginLoop.Post(() => { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }); }
	internal static void PurchaseFailed(string error, int response) { PluginLoop.Post(() => { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }); }
	internal static void ConsumeSucceeded(GooglePurchase purchase) { PluginLoop.Post(() => { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); }); }
	internal static void ConsumeFailed(string error) { PluginLoop.Post(() => { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }); }
}

public static class GoogleIAB
{
	/// <summary>Test switch: only a test's own call makes purchases succeed. Billing answers unpaid otherwise.</summary>
	public static bool StandInPaid;

	/// <summary>SKU → price string, from IAB_STANDIN_PRICES.</summary>
	public static readonly Dictionary<string, string> StandInPrices = ReadPrices(Environment.GetEnvironmentVariable("IAB_STANDIN_PRICES"));

	const int BILLING_RESPONSE_RESULT_ERROR = 6;
	const int BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = 8;

	static bool initialized;
	static bool logging;
	static bool autoVerify;
	// Purchases made and not yet consumed, by SKU.
	static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();

	public static void init(string publicKey)
	{
		initialized = true;
		Log("init");
		// In this stub the key is only checked for being empty. The Prime31 plug-in instead binds
		// to the Google Play billing service and reports support from that service's answer.
		if (string.IsNullOrEmpty(publicKey)) GoogleIABManager.BillingNotSupported("no public key");
		else GoogleIABManager.BillingSupported();
	}

	public static void unbindService()
	{
		initialized = false;
		Log("unbindService");
	}

	public static void enableLogging(bool shouldEnable) { logging = shouldEnable; }

	/// <summary>
	/// In this stub the flag only changes the log suffix and every signature is empty. The Prime31
	/// plug-in checks purchase signatures against the public key when the flag is on.
	/// </summary>
	public static void setAutoVerifySignatures(bool shouldVerify) { autoVerify = shouldVerify; }

	/// <summary>
	/// Always false in this stub. The Prime31 plug-in asks the billing service.
	/// </summary>
	public static bool areSubscriptionsSupported() { return false; }

	public static void queryInventory(string[] skus)
	{
		if (!initialized) { GoogleIABManager.QueryInventoryFailed("billing not initialized"); return; }
		string fallback = Environment.GetEnvironmentVariable("IAB_STANDIN_DEFAULT_PRICE");
		string currency = Environment.GetEnvironmentVariable("IAB_STANDIN_CURRENCY");
		List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
		foreach (string sku in skus ?? new string[0]) {
			string price;
			if (!StandInPrices.TryGetValue(sku, out price)) price = string.IsNullOrEmpty(fallback) ? "0.99" : fallback;
			infos.Add(new GoogleSkuInfo { productId = sku, price = price, priceCurrencyCode = string.IsNullOrEmpty(currency) ? "USD" : currency });
		}
		GoogleIABManager.QueryInventorySucceeded(new List<GooglePurchase>(owned.Values), infos);
	}

	public static void purchaseProduct(string sku) { purchaseProduct(sku, string.Empty); }

	public static void purchaseProduct(string sku, string developerPayload)
	{
		Log("purchaseProduct " + sku);
		if (!initialized) { GoogleIABManager.PurchaseFailed("billing not initialized", BILLING_RESPONSE_RESULT_ERROR); return; }
		if (!StandInPaid) { GoogleIABManager.PurchaseFailed("Purchase not paid (billing stand-in)", BILLING_RESPONSE_RESULT_ERROR); return; }
		GooglePurchase p = new GooglePurchase {
			packageName = Environment.GetEnvironmentVariable("IAB_STANDIN_PACKAGE") ?? "standin",
			orderId = "standin." + Guid.NewGuid().ToString("N"),
			productId = sku,
			purchaseTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds,
			purchaseState = GooglePurchase.GooglePurchaseState.Purchased,
			purchaseToken = Guid.NewGuid().ToString("N"),
			signature = string.Empty,
		};
		p.originalJson = string.Format("{{\"orderId\":\"{0}\",\"packageName\":\"{1}\",\"productId\":\"{2}\",\"purchaseTime\":{3},\"purchaseState\":0,\"developerPayload\":\"{4}\",\"purchaseToken\":\"{5}\"}}",
			p.orderId, p.packageName, p.productId, p.purchaseTime, (developerPayload ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\""), p.purchaseToken);
		owned[sku] = p;
		GoogleIABManager.PurchaseSucceeded(p);
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase p;
		if (owned.TryGetValue(sku, out p)) {
			owned.Remove(sku);
			GoogleIABManager.ConsumeSucceeded(p);
		} else {
			GoogleIABManager.ConsumeFailed("Item not owned: " + sku + " (" + BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED + ")");
		}
	}

	public static void consumeProducts(string[] skus)
	{
		foreach (string sku in skus) consumeProduct(sku);
	}

	static Dictionary<string, string> ReadPrices(string setting)
	{
		Dictionary<string, string> prices = new Dictionary<string, string>();
		if (!string.IsNullOrEmpty(setting)) {
			foreach (string pair in setting.Split(',')) {
				int eq = pair.IndexOf('=');
				if (eq > 0) prices[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
			}
		}
		return prices;
	}

	static void Log(string message)
	{
		if (logging) Debug.Log("GoogleIAB (stand-in): " + message + (autoVerify ? " [auto-verify]" : string.Empty));
	}
}
