/*
 * Android-specific game class: it sets up full-screen rendering with a variable time step, creates
 * and sizes an on-screen virtual gamepad, and implements the FenmevanGame hooks by passing them to
 * Activity1 or to its Billing instance.
 */
using Android.App;
using Android.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Fenmevan;
using Fenmevan.Network;
using Fenmevan.Utils;

using System;
namespace Fenmevan.Droid
{
    public class Game1 : FenmevanGame
    {
        private VirtualGamePad _virtualGamePad;
        private Activity1 _activity;
        public Game1(Activity1 activity)
        {
            _activity = activity;
            Window.AllowUserResizing = false;
            Content.RootDirectory = "Content";
            IsMouseVisible = false;
        }

        /// <summary>
        /// Turns off vsync and the fixed time step, so Update and Draw run as frames come instead
        /// of at a set rate, and allows both portrait and both landscape orientations.
        /// </summary>
        protected override void Initialize()
        {
            try
            {
                Graphics.IsFullScreen = true;
                Graphics.SynchronizeWithVerticalRetrace = false;
                IsFixedTimeStep = false;
                Graphics.SupportedOrientations = DisplayOrientation.Portrait
                                                 | DisplayOrientation.PortraitDown
                                                 | DisplayOrientation.LandscapeLeft
                                                 | DisplayOrientation.LandscapeRight;
                base.Initialize();
            }
            catch (Exception)
            {
                throw;
            }

        }


        protected override void LoadContent()
        {
            try
            {
                int guiWidth = GameConfig.Orientation == WindowOrientation.Landscape ? GameConfig.GuiWidth : GameConfig.GuiHeight;
                // The pad's side is two fifths of the GUI width for the current orientation. A
                // landscape GuiWidth of 1280 gives 512, placed 10 from the left and 20 above the
                // bottom of the GUI height.
                int virtualGamePadSize = guiWidth * 2 / 5;
                var tex = Content.Load<Texture2D>("gamePad");
                _virtualGamePad = new VirtualGamePad
                {
                    Texture = tex,
                    DestRect = new Rectangle(10, GameConfig.GuiHeight - virtualGamePadSize - 20, virtualGamePadSize, virtualGamePadSize),
                    SourceRect = tex.Bounds,
                };

                // Registered with both input paths before base.LoadContent, so anything the base
                // class loads can already find the pad.
                InputManager.Instance.GamePad = _virtualGamePad;
                GameControls.GamePad = _virtualGamePad;
                base.LoadContent();
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void OnClientSizeChanged(object sender, EventArgs e)
        {
            try
            {
                base.OnClientSizeChanged(sender, e);
                // Size changes can arrive before LoadContent has created the pad or before the
                // device exists, so both are checked.
                if (Graphics.GraphicsDevice != null && _virtualGamePad != null)
                {
                    var guiWidth = GameConfig.Orientation == WindowOrientation.Landscape ? GameConfig.GuiWidth : GameConfig.GuiHeight;
                    var virtualGamePadSize = guiWidth * 2 / 5;
                    _virtualGamePad.DestRect = new Rectangle(10, GameConfig.GuiHeight - virtualGamePadSize - 20, virtualGamePadSize, virtualGamePadSize);
                    var screenWidth = GameConfig.Orientation == WindowOrientation.Landscape ? Window.ClientBounds.Width : Window.ClientBounds.Height;
                    var screenGamePadSize = screenWidth * 2 / 5;
                    // ScreenRect is in window pixels and sits flush with the window's bottom edge:
                    // a 2400 by 1080 landscape window gives a side of 960 at (10, 120).
                    _virtualGamePad.ScreenRect = new Rectangle(10, Window.ClientBounds.Height - screenGamePadSize, screenGamePadSize, screenGamePadSize);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        public override void OnOpenBrowser(string url)
        {
            _activity.OpenBrowser(this, url);
        }
        public override void OnSendEmail(string content)
        {
            _activity.SendEmail(this, content);
        }

        public override void OnCreatePurchase(PurchaseEventArgs e)
        {
            // CreatePurchase is async void, so this returns at its first await and does not wait
            // for the purchase to end.
            _activity.Billing.CreatePurchase(this,e);
        }

        public override void OnRestorePurchases()
        {
            _activity.Billing.RestorePurchases(this, EventArgs.Empty);
        }

        public override void OnCheckPurchases(long accountId)
        {
            _activity.Billing.CheckPurchases(this, accountId);
        }
        public override void OnFinishGame()
        {
            // Sends the whole task to the background in place of finishing the activity, so the
            // game can be resumed.
            _activity.MoveTaskToBack(true);
        }
        public override Texture2D GetSplashScreen()
        {
            return _activity.GetSplashScreen();
        }

        /// <summary>
        /// Async void: the alert is shown and the method returns without the caller waiting for the
        /// button.
        /// </summary>
        public override async void OnDisplayAlert(string message)
        {
            await _activity.DisplayAlert("Step", message, "OK");
        }
    }
}
