/*
 * Holds a store receipt's store, transaction id and payload, and a purchase record with its
 * currency amounts.
 */
namespace Network.Data
{
    public class UnityReceipt
    {
        public string Store;
        public string TransactionID;
        public string Payload;
    }

    public class IAPPurchase
    {
        public string produtId;
        public string transactionId;
        public CurrencyAmount[] currencies;
    }
}
