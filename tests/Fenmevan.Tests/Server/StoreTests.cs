using Android.Views;
using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.WorldContent;
using MonoGame.Extended.Gui.Controls;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// The Nummus store of the account menu against the stand-in, where billing is never paid: a purchase
    /// ends in the launcher's refusal, nothing is restored or refunded, and a purchase token or refund that
    /// reaches the stand-in anyway is refused.
    /// </summary>
    public class StoreTests : ServerTestBase
    {
        public StoreTests(GameFixture game) : base(game)
        {
        }

        /// <summary>
        /// What the launcher writes to the console (its alerts) while the action runs, once it holds the
        /// text.
        /// </summary>
        static void Alerted(string text, Action action)
        {
            var written = new StringWriter();
            var console = Console.Out;
            Console.SetOut(written);
            try
            {
                action();
                GameFixture.WaitFor(() => written.ToString().Contains(text));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void StoreRefusesPaymentAndFindsNothingToRestoreOrRefund()
        {
            CreateAccount();
            CreateHero();
            _game.Tap(AccountMenu("Store"));
            Alerted("Could not find any previous purchases.", () => Press("RestorePurchases"));
            Press("Refund");
            GameFixture.WaitFor(() => _game.Gui.ActiveScreen?.Name == "PurchaseListDialog");
            Assert.DoesNotContain(Controls(_game.Gui.ActiveScreen.Content), c => c.Tag is Purchase);
            Press("Back");

            Alerted("BillingUnavailable", () => _game.Tap(Box<Button>("buyBtn")));
            Find(DbManager.FindMessage("PleaseWait"));
            // The Back key leaves the store.
            _game.OnGameThread(() => _game.Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back)));
            _game.OnGameThread(() => _game.Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back)));
            GameFixture.WaitFor(() => _game.Screen("Store") == null);
            Assert.Equal(0, Account.Instance.Nummus);
        }

        [Fact]
        public void TokenAndRefundTheStandInHasNotSeenAreRefused()
        {
            CreateAccount();
            CreateHero();
            // A purchase the store holds, though the stand-in never took its payment.
            InAppBillingImplementation.Purchases.Add(new InAppBillingPurchase { Id = "1", ProductId = "nummus1", PurchaseToken = "token1", State = PurchaseState.Purchased });
            try
            {
                _game.Tap(AccountMenu("Store"));
                Press("RestorePurchases");
                Find(DbManager.FindMessage("PurchaseConsumed"));
                Press("OK");
                Send.SP_REFUND(_hero, 1);
                Find(DbManager.FindMessage("CannotRefund"));
                Assert.Equal(0, Account.Instance.Nummus);
            }
            finally
            {
                InAppBillingImplementation.Purchases.Clear();
                foreach (var file in Directory.GetFiles(GameConfig.LocalFolder, "Purchase-*"))
                    File.Delete(file);
            }
        }
    }
}
