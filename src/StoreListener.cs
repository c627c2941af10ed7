/*
 * Adapts Unity IAP's IStoreListener callbacks into C# events, so other code can subscribe instead
 * of implementing the interface.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;

public class StoreListener : IStoreListener
{
	/// <summary>
	/// Returned for every purchase; Complete tells Unity IAP the purchase is finished, while
	/// Pending keeps it open until confirmed.
	/// </summary>
	public PurchaseProcessingResult defaultPurchaseResult = PurchaseProcessingResult.Complete;
	
	/// <summary>
	/// Each event starts with an empty handler, so the callbacks can invoke it without a null
	/// check.
	/// </summary>
	public event System.Action<IStoreController, IExtensionProvider> InitSuccessEvent = (c, e) => {};
	public event System.Action<InitializationFailureReason> InitFailureEvent = (r) => {};
	public event System.Action<PurchaseEventArgs> PurchaseSuccessEvent = (a) => {};
	public event System.Action<Product, PurchaseFailureReason> PurchaseFailureEvent = (p, r) => {};
	
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		InitSuccessEvent (controller, extensions);
	}
	
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		InitFailureEvent (error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		PurchaseSuccessEvent (e);
		return defaultPurchaseResult;
	}
	
	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		PurchaseFailureEvent (i, p);
	}
}
