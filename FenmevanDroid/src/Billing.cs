/*
 * Wraps the in-app billing plugin. Each public method connects to the store, works on the in-app
 * purchases it lists and disconnects in a finally block, even when the connection attempt returns
 * false. CreatePurchase writes a local Store-N record and starts a purchase tagged with the
 * account id. CheckPurchases later picks up purchases carrying that id, reports each to
 * CharacterSend.CP_VALIDATE_PURCHASE and consumes it. RestorePurchases does the same for every
 * purchased item and also saves a Purchase-N file. The methods are async void handlers, so callers
 * cannot await them, and each shows its own errors as an alert.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Plugin.CurrentActivity;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Fenmevan.Network;
using Fenmevan.Utils;
using InAppBillingPurchaseException = Plugin.InAppBilling.Abstractions.InAppBillingPurchaseException;
using PurchaseError = Plugin.InAppBilling.Abstractions.PurchaseError;

namespace Fenmevan.Droid
{
    public class Billing
    {
        /// <summary>
        /// One plugin instance is shared by all four methods, and each of them connects and
        /// disconnects it.
        /// </summary>
        private InAppBillingImplementation _billing;
        public Billing()
        {
            _billing = new InAppBillingImplementation();
        }        
        /// <summary>
        /// Items are picked by state alone: every Purchased in-app item that is not yet consumed
        /// gets consumed, whatever token is passed in.
        /// </summary>
        public async void ConsumePurchase(object sender, string token)
        {
            try
            {
                bool connected = await _billing.ConnectAsync();
                // Returning here still runs the finally block, so DisconnectAsync is called even
                // when no connection was made.
                if (!connected) return;
                var purchases = await _billing.GetPurchasesAsync(ItemType.InAppPurchase);
                foreach (var purchase in purchases)
                {
                    if (purchase.State != Plugin.InAppBilling.Abstractions.PurchaseState.Purchased || purchase.ConsumptionState == ConsumptionState.Consumed)
                        continue;
                    await _billing.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                await _billing.DisconnectAsync();
            }
        }
        public async void CheckPurchases(object sender, long accountId)
        {
            try
            {
                bool connected = await _billing.ConnectAsync();
                if (!connected) return;
                var purchases = await _billing.GetPurchasesAsync(ItemType.InAppPurchase);
                foreach (var purchase in purchases)
                {
                    // Only purchases whose payload equals the account id as text are handled. For
                    // account 42 the payload must be "42", which is what CreatePurchase passes to
                    // PurchaseAsync.
                    if (purchase.State != Plugin.InAppBilling.Abstractions.PurchaseState.Purchased || purchase.Payload != accountId.ToString()) continue;
                    // Validation is sent before consuming, and it is also sent for purchases that
                    // are already consumed.
                    CharacterSend.CP_VALIDATE_PURCHASE(purchase.ProductId, purchase.PurchaseToken);
                    if (purchase.ConsumptionState != ConsumptionState.Consumed)
                        await _billing.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                await _billing.DisconnectAsync();
            }
        }
        public async void RestorePurchases(object sender, EventArgs e)
        {
            try
            {
                bool connected = await _billing.ConnectAsync();
                if (!connected)
                {
                    await DisplayAlert("Error Connecting",
                        "Could not connect to the Google Play purchases", "OK");
                    return;
                }

                var purchases = await _billing.GetPurchasesAsync(ItemType.InAppPurchase);
                // ToList enumerates the result only to count it; with no purchases the message is
                // shown and the loop below does nothing.
                if (purchases.ToList().Count == 0)
                {
                    await DisplayAlert("Billing", "Could not find any previous purchases.", "Ok");
                }
                foreach (var purchase in purchases)
                {
                    if (purchase.State != Plugin.InAppBilling.Abstractions.PurchaseState.Purchased)
                        continue;
                    // Unlike CheckPurchases, no payload filter applies here: every Purchased item
                    // is saved, validated and, if needed, consumed, in that order.
                    var purchaseData = new PurchaseData(purchase.Id, purchase.PurchaseToken, (int)purchase.State, purchase.ProductId, purchase.TransactionDateUtc,purchase.Payload);
                    var manager = new JsonManager<PurchaseData>();
                    string folderPath = GameConfig.LocalFolder;
                    // Finds the first unused file name: with Purchase-1 and Purchase-2 present,
                    // the record goes to Purchase-3, so earlier records are never overwritten.
                    int counter = 1;
                    string filePath = Path.Combine(folderPath, $"Purchase-{counter}");
                    while (File.Exists(filePath))
                    {
                        counter++;
                        filePath = Path.Combine(folderPath, $"Purchase-{counter}");
                    }
                    manager.Save(filePath, purchaseData);
                    CharacterSend.CP_VALIDATE_PURCHASE(purchase.ProductId, purchase.PurchaseToken);
                    if (purchase.ConsumptionState != ConsumptionState.Consumed)
                        await _billing.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                }
            }
            catch (Exception ex)
            {

                await DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                await _billing.DisconnectAsync();
            }
        }

        public async void CreatePurchase(object sender, PurchaseEventArgs e)
        {
            try
            {
                bool connected = await _billing.ConnectAsync();
                if (!connected)
                {
                    await DisplayAlert("Error Connecting",
                        "Could not connect to the Google Play purchases", "OK");
                    return;
                }
                var manager = new JsonManager<PurchaseData>();
                // The record is written before the store flow starts, so it exists even if the
                // purchase fails or is cancelled. Id and token are empty because the store has not
                // issued them yet, and the time is local DateTime.Now.
                var purchaseBeginData = new PurchaseData("", "", (int)Plugin.InAppBilling.Abstractions.PurchaseState.Purchased,
                    e.ProductId, DateTime.Now, e.AccountId.ToString());
                string folderPath = GameConfig.LocalFolder;
                int counter = 1;
                string filePath = Path.Combine(folderPath, $"Store-{counter}");
                while (File.Exists(filePath))
                {
                    counter++;
                    filePath = Path.Combine(folderPath, $"Store-{counter}");
                }
                manager.Save(filePath, purchaseBeginData);

                // The account id becomes the payload that CheckPurchases later compares against;
                // nothing here consumes or validates the purchase.
                var purchase = await _billing.PurchaseAsync(e.ProductId, ItemType.InAppPurchase, e.AccountId.ToString());

            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                string message;
                // Each named error uses its own name as the alert text; any other value falls to
                // the default case, which adds the inner exception.
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.BillingUnavailable:
                        message = "BillingUnavailable";
                        break;
                    case PurchaseError.DeveloperError:
                        message = "DeveloperError";
                        break;
                    case PurchaseError.ItemUnavailable:
                        message = "ItemUnavailable";
                        break;
                    case PurchaseError.GeneralError:
                        message = "GeneralError";
                        break;
                    case PurchaseError.UserCancelled:
                        message = "UserCancelled.";
                        break;
                    case PurchaseError.AppStoreUnavailable:
                        message = "AppStoreUnavailable.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        message = "PaymentNotAllowed.";
                        break;
                    case PurchaseError.PaymentInvalid:
                        message = "PaymentInvalid";
                        break;
                    case PurchaseError.InvalidProduct:
                        message = "InvalidProduct";
                        break;
                    case PurchaseError.ProductRequestFailed:
                        message = "ProductRequestFailed";
                        break;
                    case PurchaseError.RestoreFailed:
                        message = "RestoreFailed";
                        break;
                    case PurchaseError.ServiceUnavailable:
                        message = "ServiceUnavailable";
                        break;
                    default:
                        message = purchaseEx.PurchaseError + "\n" + purchaseEx.InnerException;
                        break;
                }
                if (!string.IsNullOrWhiteSpace(message))
                    await DisplayAlert("Error", message, "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                await _billing?.DisconnectAsync();
            }
        }
        /// <summary>
        /// The same dialog helper as the activity's, built on whatever activity
        /// CrossCurrentActivity holds at call time; the task completes with true when the button is
        /// tapped.
        /// </summary>
        private Task<bool> DisplayAlert(string title, string message, string button)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (var alert = new AlertDialog.Builder(CrossCurrentActivity.Current.Activity))
            {
                alert.SetTitle(title);
                alert.SetMessage(message);
                alert.SetPositiveButton(button, (sender, args) => tcs.TrySetResult(true));
                alert.Show();
            }
            return tcs.Task;
        }

    }
}
