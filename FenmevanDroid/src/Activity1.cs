/*
 * Hosts the game on Android. OnCreate builds Game1, puts its view on screen, installs crash
 * handlers and billing, then starts the game loop. The lifecycle overrides disconnect the game on
 * pause, reload content on resume and resize the viewport on start. Game1 calls back into this
 * activity to open links, send mail, show alerts, load the splash image and reach Billing, and the
 * activity hands store results to the billing plugin.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Fenmevan;
using Fenmevan.Network;
using Plugin.CurrentActivity;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using PurchaseError = Plugin.InAppBilling.Abstractions.PurchaseError;
using Uri = Android.Net.Uri;

namespace Fenmevan.Droid
{
    [Activity(
        Label = "Fenmevan",
        Icon = "@drawable/Icon",
        Theme = "@style/Theme.Splash",
        MainLauncher = true,
        AlwaysRetainTaskState = true,
        LaunchMode = LaunchMode.SingleInstance,
        ScreenOrientation = ScreenOrientation.FullUser,
        ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize | ConfigChanges.LayoutDirection)]
    public class Activity1 : AndroidGameActivity
    {
        private Game1 _game;
        private Bundle _bundle;

        private InputMethodManager _inputMethodManager;

        private TextWatcher _textWatcher;
        private readonly bool _setImmersive;
        private View _view;
        public Billing Billing { get; private set; }

        protected override async void OnCreate(Bundle bundle)
        {
            try
            {
                _bundle = bundle;
                base.OnCreate(bundle);
                // Set first so that the DisplayAlert dialogs here and in Billing, which are built
                // on CrossCurrentActivity.Current.Activity, have an activity even if a later step
                // fails.
                CrossCurrentActivity.Current.Activity = this;

                _game = new Game1(this);
                // The game provides its Android view through its service container, so the game
                // must exist before the content view can be set.
                _view = (View)_game.Services.GetService(typeof(View));
                SetContentView(_view);
                Exceptions.SetupExceptionHandlers(_game);
                Billing = new Billing();


                _inputMethodManager = (InputMethodManager)Application.GetSystemService(InputMethodService);
                _textWatcher = new TextWatcher(_game, this, _inputMethodManager);

                // Hides the soft keyboard only if it was shown implicitly, so it does not cover
                // the game at start.
                _inputMethodManager.HideSoftInputFromWindow(_view.WindowToken, HideSoftInputFlags.ImplicitOnly);

                _game.Run();

            }
            catch (Exception ex)
            {
                // OnCreate is async void, so this catch is the only place a startup failure
                // surfaces; the dialog shows the message and the stack trace.
                await DisplayAlert("Error", ex.Message + "\n" + ex.StackTrace, "OK");
            }
        }
        void GetDisplaySize(out int width, out int height)
        {
            var size = new Android.Graphics.Point();
            WindowManager.DefaultDisplay.GetRealSize(size);
            Console.WriteLine("Default Real Size: " + size);

#pragma warning disable CS0618 // Type or member is obsolete
            var defaultRectSize = new Rect();
            WindowManager.DefaultDisplay.GetRectSize(defaultRectSize);
#pragma warning restore CS0618 // Type or member is obsolete
            Console.WriteLine("Default Rect Size: " + defaultRectSize);

            // When _setImmersive is true the viewport takes the full real size; otherwise it takes
            // the rect size, which can be smaller by the system decorations.
            if (_setImmersive)
            {
                width = size.X;
                height = size.Y;
            }
            else
            {
                width = defaultRectSize.Width();
                height = defaultRectSize.Height();
            }
        }
        public Texture2D GetSplashScreen()
        {
            using (Bitmap bitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.splash_screen))
            {
                var imageStream = new MemoryStream();
                // PNG is lossless, so the quality of 100 has no effect; encoding to PNG gives
                // Texture2D.FromStream a format it can decode.
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, imageStream);
                bitmap.Recycle();
                // Rewinds after writing; otherwise FromStream would start at the end and find no
                // data.
                imageStream.Position = 0;
                return Texture2D.FromStream(_game.GraphicsDevice, imageStream);
            }
        }

        protected override void
            OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Hands every result to the billing plugin so a purchase flow started through it can
            // complete.
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // The power key disconnects the game, but the event still goes on to the base
            // dispatch.
            if (e.KeyCode == Keycode.Power)
            {
                _game.Disconnect();
            }
            return base.DispatchKeyEvent(e);
        }
        protected override void OnPause()
        {
            try
            {
                // Errors are only logged so that base.OnPause always runs; Android throws if an
                // activity skips the base call.
                _game?.Disconnect();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            base.OnPause();
        }
        protected override void OnResume()
        {
            // The device can still be null on the first resume after creation, when nothing has
            // been loaded that needs reloading.
            if (_game.GraphicsDevice != null)
            {
                _game.ReloadContent();
            }
            base.OnResume();
        }
        protected override void OnStart()
        {
            // The viewport is sized before base.OnStart so the game draws at the current display
            // size when it becomes visible.
            GetDisplaySize(out int width, out int height);
            _game.ResetViewport(width, height);
            base.OnStart();
        }


        public void SendEmail(object sender, string content)
        {
            var email = new Intent(Intent.ActionSend);
            email.PutExtra(Intent.ExtraEmail, new[] { "support@game.example" });
            email.PutExtra(Intent.ExtraSubject, "FenmevanError");
            email.SetType("text/plain");
            email.PutExtra(Intent.ExtraText, content);
            StartActivity(Intent.CreateChooser(email, "Send e-mail"));
        }
        public void OpenBrowser(object sender, string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                url = "http://" + url;
            }
            var intent = new Intent(Intent.ActionView, Uri.Parse(url));
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(intent);
        }
        /// <summary>
        /// Returns a task that completes with true when the button is tapped, so callers can await
        /// it; the builder is disposed after Show while the dialog stays up.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string button)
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
