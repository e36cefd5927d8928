/*
 * Declares a message-only exception and two plain field records: a product whose price is a
 * string, and a transaction carrying receipt, signature, title and an integer price.
 */
using System;

public class IAPException : Exception
{
    public IAPException(string message)
        : base(message)
    {
    }
}

public class IAPProduct
{
    public string ProductID;
    public string Name;
    public string Price;
}

public class IAPTransaction
{
    public string ProductID;
    public string Receipt;
    public string Signature;
    public string TransactionID;
    public string Title;
    public int Price;
}
