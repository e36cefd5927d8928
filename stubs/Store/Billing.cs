// Stand-in for the platform's billing (in-app purchase) service, where nothing is ever paid.
// Every purchase comes back cancelled, unless a test has said with SetPaid that the next purchase
// of a product is paid. A paid purchase stays pending until it is consumed.
using System.Collections.Generic;
using System.Linq;

namespace Store
{
	public class Product
	{
		public string ProductId;
		public string Title;
		public string Price;
	}

	public class Purchase
	{
		public string ProductId;
		public string TransactionId;
		public string Receipt;
		public string Signature;
	}

	public static class Billing
	{
		static readonly List<string> paidNext = new List<string>();
		static readonly List<Purchase> pending = new List<Purchase>();
		static int lastTransaction;

		/// <summary>
		/// For tests only: the next purchase of this product is paid.
		/// </summary>
		public static void SetPaid(string productId)
		{
			lock (paidNext) paidNext.Add(productId);
		}

		/// <summary>
		/// Purchases paid but not consumed yet.
		/// </summary>
		public static Purchase[] GetPendingPurchases()
		{
			lock (pending) return pending.ToArray();
		}

		/// <summary>
		/// The store's listing of these products.
		/// </summary>
		public static Product[] QueryProducts(string[] productIds)
		{
			return productIds.Select(x => new Product { ProductId = x, Title = x, Price = "" }).ToArray();
		}

		/// <summary>
		/// Asks the user to pay for the product: null when the purchase is not paid (cancelled).
		/// </summary>
		public static Purchase Buy(string productId)
		{
			lock (paidNext)
			{
				if (!paidNext.Remove(productId)) return null;
			}
			var id = "standin-" + (++lastTransaction);
			var purchase = new Purchase
			{
				ProductId = productId,
				TransactionId = id,
				Receipt = "receipt:" + productId + ":" + id,
				Signature = "signature:" + id,
			};
			lock (pending) pending.Add(purchase);
			return purchase;
		}

		/// <summary>
		/// Ends a paid purchase once its goods are given; it is no longer pending.
		/// </summary>
		public static void Consume(string transactionId)
		{
			lock (pending) pending.RemoveAll(x => x.TransactionId == transactionId);
		}
	}
}
