using System;

namespace Fenmevan.Utils
{
    /// <summary>
    /// A store purchase the player asked for: the account that pays and the store product.
    /// </summary>
    public class PurchaseEventArgs : EventArgs
    {
        public long AccountId { get; }
        public string ProductId { get; }

        public PurchaseEventArgs(long accountId, string productId)
        {
            AccountId = accountId;
            ProductId = productId;
        }
    }
}
