namespace Fenmevan.WorldContent
{
    /// <summary>
    /// The local player's current trade: the player asked to trade with, or null when none.
    /// </summary>
    public class Trade
    {
        public Player TradeBuddy { get; set; }

        public void Reset()
        {
            TradeBuddy = null;
        }
    }
}
