using System;

namespace Fenmevan.Utils
{
    /// <summary>
    /// A store receipt kept as JSON in the local folder (Store-N before the store flow, Purchase-N
    /// once bought) until the server has validated it. Payload holds the paying account id.
    /// </summary>
    public class PurchaseData
    {
        public string Id { get; set; }
        public string Token { get; set; }
        public int State { get; set; }
        public string ProductId { get; set; }
        public DateTime TransactionDate { get; set; }
        public string Payload { get; set; }

        /// <summary>
        /// For the JSON reader, which fills the properties by name.
        /// </summary>
        public PurchaseData()
        {
        }

        public PurchaseData(string id, string token, int state, string productId, DateTime transactionDate, string payload)
        {
            Id = id;
            Token = token;
            State = state;
            ProductId = productId;
            TransactionDate = transactionDate;
            Payload = payload;
        }
    }
}
