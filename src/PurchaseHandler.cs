/*
 * Bridges the game to the Google in-app billing plugin. Init starts billing, the handlers wired in
 * OnEnable react to its events, and PurchaseProduct starts a purchase. Owned items returned by the
 * inventory query and new purchases both go through PurchaseSucceeded. It notifies a waiting UI
 * object or replays the purchase once the main menu is loaded, then consumes 'tier' items so they
 * can be bought again. The static fields carry the current UI target and the last requested
 * product between calls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PurchaseHandler : MonoBehaviour
{
	/*
	 * 	Use this game object to access this instance from elsewhere
	 */ 
	public static GameObject productToUpdate;
	public static PurchaseHandler instance;

	/// <summary>
	/// The inventory query covers all of these IDs. IDs containing 'tier' are consumed; the rest
	/// stay owned and so come back on every query.
	/// </summary>
	private static string[] products = new string[]
	{
			"unlockcars", 
			"unlocktracks",
			"doubleprize",
			"allthethings",
			"tier.1",
			"tier.2",
			"tier.3",
			"tier.4",
			"tier.5",
			"tier.6",
			"tier1",
			"tier2",
			"tier3",
			"tier4",
			"tier5"
	};

	/// <summary>
	/// Set by PurchaseProduct and read by PurchaseFailed. It holds only the most recent request.
	/// </summary>
	private static string productBeingPurchased = string.Empty;

	/// <summary>
	/// Starts the billing plugin with the given id. The inventory query runs only from the
	/// BillingSupported handler below.
	/// </summary>
	public static void Init(string id)
	{
		Debug.Log("Initialise the purchasing");
		// Initialise the billing system before use
		GoogleIAB.init(id);
	}

	/// <summary>
	/// These are static event subscriptions, so OnDisable must remove exactly the same handlers to
	/// keep events from calling a disabled or destroyed object.
	/// </summary>
	private void OnEnable()
	{
		// Listen to all events for illustration purposes
		GoogleIABManager.billingSupportedEvent += BillingSupported;
		GoogleIABManager.billingNotSupportedEvent += BillingNotSupported;
		GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceeded;
		GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailed;
		GoogleIABManager.purchaseSucceededEvent += PurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent += PurchaseFailed;
		GoogleIABManager.consumePurchaseSucceededEvent += ConsumeSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent += ConsumeFailed;
	}

	private void OnDisable()
	{
		// Remove all event handlers
		GoogleIABManager.billingSupportedEvent -= BillingSupported;
		GoogleIABManager.billingNotSupportedEvent -= BillingNotSupported;
		GoogleIABManager.queryInventorySucceededEvent -= QueryInventorySucceeded;
		GoogleIABManager.queryInventoryFailedEvent -= QueryInventoryFailed;
		GoogleIABManager.purchaseSucceededEvent -= PurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent -= PurchaseFailed;
		GoogleIABManager.consumePurchaseSucceededEvent -= ConsumeSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent -= ConsumeFailed;
	}
	private void BillingSupported()
	{
		Debug.Log("Billing Supported");
		// Query inventory to see what has been purchased
		GoogleIAB.queryInventory(products);
	}

	private void BillingNotSupported(string error)
	{
		Debug.Log("Billing Not Supported: " + error);
	}

	private void QueryInventoryFailed(string error)
	{
		Debug.Log("Query Inventory Failed: " + error);
	}

	private void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		Debug.Log("returned " + purchases.Count + " purchases");
		String purchasesString = "Purchased Products: \n";
		for (int i = 0; i < purchases.Count; i++)
		{
			purchasesString += purchases[i].productId + "\n";
			// Each owned product is replayed as a fresh purchase, which restores it and consumes
			// it if it is a tier item.
			PurchaseSucceeded(purchases[i]);
		}
		Debug.Log(purchasesString);
	}

	private void Consume(String product)
	{
		// Matches 'tier.1' through 'tier.6' and 'tier1' through 'tier5'. No other product is ever
		// consumed.
		if (product.Contains("tier"))
		{
			Debug.Log("Consuming Product: " + product);
			GoogleIAB.consumeProduct(product);
		}
	}

	private void PurchaseSucceeded(GooglePurchase purchase)
	{
		Debug.Log("Purchased: " + purchase.productId);
		// When a UI object is waiting, it receives SuccessProcess. Otherwise, as during the
		// inventory replay, the purchase is sent as RestoreProcess once the main menu is loaded.
		if (productToUpdate != null) productToUpdate.SendMessage("SuccessProcess", SendMessageOptions.DontRequireReceiver);
		else StartCoroutine(RestorePurchaseIfMenu(purchase.productId));
		// Consume runs 0.1 s later through a coroutine on this component.
		StartCoroutine(WaitAndAction(delegate
		{
			Consume(purchase.productId);
		}, 0.1f));	
	}

	IEnumerator RestorePurchaseIfMenu(string id)
	{
		while (Application.loadedLevelName != "MainMenu") yield return new WaitForSeconds(0.5f);
		gameObject.SendMessage("RestoreProcess", id, SendMessageOptions.DontRequireReceiver);
	}

	IEnumerator WaitAndAction(Action action, float delay)
	{
		yield return new WaitForSeconds(delay);
		action.Invoke();
	}

	private void PurchaseFailed(string error)
	{
		Debug.Log("Purchase Failed: " + error);
		// Expects productToUpdate to have been set by whatever started the purchase.
		productToUpdate.SendMessage("FailProcess", SendMessageOptions.DontRequireReceiver);

		// An 'Item Already Owned' failure on a tier product means an earlier purchase was never
		// consumed. Consuming it frees the product for the next attempt.
		if (error.Contains("Item Already Owned") && productBeingPurchased.Contains("tier")) Consume(productBeingPurchased);
	}

	public static void PurchaseProduct(string id)
	{
		Debug.Log("Trying to purchase " + id);
		// Recorded before the request so that PurchaseFailed can tell which product failed.
		productBeingPurchased = id;
		GoogleIAB.purchaseProduct(id);
	}

	private void ConsumeSucceeded(GooglePurchase purchase)
	{
		Debug.Log("consumePurchaseSucceededEvent: " + purchase);
	}

	private void ConsumeFailed(string error)
	{	
		Debug.Log("consumePurchaseFailedEvent: " + error);
	}
}
