// Stand-in for the Google billing plug-in, a billing service that can't be had here. It answers
// unpaid: billing is supported, a purchase fails, and only a test's own call makes a product owned.
using System;
using System.Collections.Generic;
using System.Linq;

public class GooglePurchase
{
	public string productId;
}

public class GoogleSkuInfo
{
	public string productId;
}

public static class GoogleIABManager
{
	public static Action billingSupportedEvent;
	public static Action<string> billingNotSupportedEvent;
	public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static Action<string> queryInventoryFailedEvent;
	public static Action<GooglePurchase> purchaseSucceededEvent;
	public static Action<string> purchaseFailedEvent;
	public static Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static Action<string> consumePurchaseFailedEvent;
}

public static class GoogleIAB
{
	// Products owned; nothing here adds to it: only a test's own call may.
	public static List<string> owned = new List<string>();

	public static void init(string publicKey)
	{
		GoogleIABManager.billingSupportedEvent?.Invoke();
	}

	public static void queryInventory(string[] skus)
	{
		List<GooglePurchase> purchases = skus.Where(owned.Contains).Select(s => new GooglePurchase { productId = s }).ToList();
		GoogleIABManager.queryInventorySucceededEvent?.Invoke(purchases, skus.Select(s => new GoogleSkuInfo { productId = s }).ToList());
	}

	public static void purchaseProduct(string sku)
	{
		GoogleIABManager.purchaseFailedEvent?.Invoke(owned.Contains(sku) ? "Unable to buy item: Item Already Owned" : "Unable to buy item: payment not made");
	}

	public static void consumeProduct(string sku)
	{
		if (owned.Remove(sku))
			GoogleIABManager.consumePurchaseSucceededEvent?.Invoke(new GooglePurchase { productId = sku });
		else
			GoogleIABManager.consumePurchaseFailedEvent?.Invoke("Item not owned: " + sku);
	}
}
