using System.Linq;
using UniRx;
using WebAPI.Gen;

/// <summary>
/// In-app purchase of stones over the platform's billing service (Store.Billing). A paid purchase
/// becomes stones only through FixTransaction, which sends its receipt to the server
/// (BuyChargesStone) and then consumes it at the store; a purchase whose receipt did not reach the
/// server stays pending and is offered again by InitAndResumeTransaction at the next start.
/// </summary>
public static class IAPManager
{
	/// <summary>
	/// The first pending (paid, not yet given) purchase, or null when there is none.
	/// </summary>
	public static IObservable<IAPTransaction> InitAndResumeTransaction()
	{
		return Observable.Defer(() =>
		{
			var purchase = Store.Billing.GetPendingPurchases().FirstOrDefault();
			return Observable.Return(purchase == null ? null : ToTransaction(purchase, string.Empty, 0));
		});
	}

	/// <summary>
	/// The store's data for these products.
	/// </summary>
	public static IObservable<IAPProduct[]> RequestProductData(string[] productIds)
	{
		return Observable.Defer(() => Observable.Return(Store.Billing.QueryProducts(productIds)
			.Select(x => new IAPProduct { ProductID = x.ProductId, Name = x.Title, Price = x.Price })
			.ToArray()));
	}

	/// <summary>
	/// Buys the product at the store: the paid transaction, or an IAPException when the purchase
	/// was not paid.
	/// </summary>
	public static IObservable<IAPTransaction> Purchase(string productId, string name, int price)
	{
		return Observable.Defer(() =>
		{
			var purchase = Store.Billing.Buy(productId);
			if (purchase == null)
			{
				return Observable.Throw<IAPTransaction>(new IAPException("The purchase was cancelled."));
			}
			return Observable.Return(ToTransaction(purchase, name, price));
		});
	}

	/// <summary>
	/// Gives the stones of a paid transaction: the server checks the receipt and answers the new
	/// stone count, then the purchase is consumed at the store.
	/// </summary>
	public static IObservable<BuyChargesStone.BuyChargesStoneResponse> FixTransaction(IAPTransaction transaction)
	{
		return Observable.Defer(() =>
		{
			var api = new BuyChargesStone(transaction.ProductID, transaction.Receipt, transaction.Signature, transaction.TransactionID);
			api.Call();
			return api.ToObservable()
				.Do(_ => Store.Billing.Consume(transaction.TransactionID));
		});
	}

	static IAPTransaction ToTransaction(Store.Purchase purchase, string title, int price)
	{
		return new IAPTransaction
		{
			ProductID = purchase.ProductId,
			Receipt = purchase.Receipt,
			Signature = purchase.Signature,
			TransactionID = purchase.TransactionId,
			Title = title,
			Price = price,
		};
	}
}
