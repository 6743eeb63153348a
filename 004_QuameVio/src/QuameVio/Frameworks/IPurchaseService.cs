/*
 * Purchase service contract that extends IService. It is initialised with product ids and a key,
 * then looks up product data and prices by id and buys a product, reporting the result as a
 * TransactionInfo. Two flags show whether a request is still pending.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using QuameVio.ServerService;
using RALRENOR.Framework;

namespace QuameVio.Frameworks {
	public interface IPurchaseService : IService {
		void InitService(string[] ProductIds, string iapKey, bool enableDebugLogging, Action<bool> callback);
		bool PurchaseEnabled();
		bool HasProductData(string itemId);
		string GetProductPrice(string itemId);
		ProductData GetProductData(string itemId);
		bool PurchaseProduct(string ProductId, Action<TransactionInfo> callback);
		bool isWaitingForRequestProductResponse { get; }
		bool isWaitingForPurchaseResponse { get; }
	}

	/// <summary>
	/// Statuses carried by TransactionInfo.
	/// </summary>
	public enum TransactionStatus {
		Initiated,
		Successful,
		Failed
	}

}
