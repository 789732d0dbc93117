/*
 * Hosts the game loop: the constructor picks a back buffer from the window's shape, Initialize
 * builds the sprite batch, shared config and ScreenManager, and Update and Draw pass each frame to
 * ScreenManager. Window resizes, ReloadContent and a one-time request through InitializeViewports
 * all end in ResetViewport. ResetViewport recomputes the virtual resolution stored in GameConfig
 * and tells the screens and the gamepad to lay out again. A text box handed to OnShowKeyboard
 * stays the target for later TextEntered and KeyPressed calls from an on-screen keyboard. Platform
 * services such as email, browser, purchases and alerts are virtual methods that do nothing here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.Collections;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Network;
using Fenmevan.Screens;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.Linq;

namespace Fenmevan {
    public class FenmevanGame : Game {
        public SpriteBatch SpriteBatch;
        public ScreenManager ScreenManager;

        public GraphicsDeviceManager Graphics { get; }
        public bool InitializeViewports { get; set; }
        

        public FenmevanGame() {
            // Only switches to Landscape; a window that is not wider than tall keeps whatever
            // Orientation already holds.
            if (Window.ClientBounds.Width > Window.ClientBounds.Height)
                GameConfig.Orientation = WindowOrientation.Landscape;
            // When Orientation converts to 0 the buffer is 480 by 800; any other value gives 800
            // by 480.
            int screenWidth = (int)GameConfig.Orientation == 0 ? 480 : 800;
            int screenHeight = (int)GameConfig.Orientation == 0 ? 800 : 480;
            Graphics = new GraphicsDeviceManager(this) {
                IsFullScreen = !GameConfig.IsPC,

                SupportedOrientations = DisplayOrientation.PortraitDown | DisplayOrientation.Portrait | DisplayOrientation.LandscapeRight | DisplayOrientation.LandscapeLeft,
                PreferredBackBufferWidth = screenWidth,
                PreferredBackBufferHeight = screenHeight,
                PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8,

                SynchronizeWithVerticalRetrace = true
            };
            Graphics.ApplyChanges();

            Content.RootDirectory = "Content";

            GameControls = new Gui.GameplayControls(this);

            Window.ClientSizeChanged += OnClientSizeChanged;
        }

        private MonoGame.Extended.Gui.Controls.TextBox _inputTextbox;
        public EventHandler<TextboxEventArgs> ShowKeyboard;



        public Gui.GameplayControls GameControls;

        protected virtual void OnClientSizeChanged(object sender, EventArgs e) {
            // Unsubscribed while handling, so a size change raised by ApplyChanges inside
            // ResetViewport cannot re-enter this handler; it is subscribed again at the end.
            Window.ClientSizeChanged -= OnClientSizeChanged;

            if (Window.ClientBounds.Width > Window.ClientBounds.Height)
                GameConfig.Orientation = WindowOrientation.Landscape;
            else
                GameConfig.Orientation = WindowOrientation.Portrait;

            // Once the device exists, the full display mode size is used instead of the window's
            // client size.
            var width = GraphicsDevice == null ? Window.ClientBounds.Width : GraphicsDevice.DisplayMode.Width;
            var height = GraphicsDevice == null ? Window.ClientBounds.Height : GraphicsDevice.DisplayMode.Height;
                ResetViewport(width, height);

            Window.ClientSizeChanged += OnClientSizeChanged;
        }

        public void ResetViewport(int width, int height) {
            // An exception at any step ends the method quietly and leaves the later steps undone.
            try {
            int screenWidth = (int)GameConfig.Orientation == 0 ? 480 : 800;
            // Example: a width of 1080 with a base width of 480 gives VirtualScale 2.25.
            GameConfig.VirtualScale = width / (float)screenWidth;

            // Resizable windows keep a scale of 1, use the client size and leave ScreenScale as it
            // was.
            if (Window.AllowUserResizing) {
                    GameConfig.VirtualScale = 1;
                    width = Window.ClientBounds.Width;
                    height = Window.ClientBounds.Height;
                } else
                GameConfig.ScreenScale = Math.Max(width / (float)height, height / (float)width);

                // The player's scaling setting multiplies the scale, so a value above 1 shrinks
                // the virtual area.
                if (Account.Instance.Player != null)
                    GameConfig.VirtualScale *= Account.Instance.Player.Settings.GetScaling();

                // Rounded up: 1080 / 2.25 = 480 and 1920 / 2.25 = 853.3, giving a virtual size of
                // 480 by 854.
                GameConfig.VirtualWidth = (int)Math.Ceiling(width / GameConfig.VirtualScale);
                GameConfig.VirtualHeight = (int)Math.Ceiling(height / GameConfig.VirtualScale);
                Graphics.PreferredBackBufferWidth = width;
                Graphics.PreferredBackBufferHeight = height;
                Graphics.ApplyChanges();

                // Before the device exists, only GameConfig and the back buffer are updated.
                if (GraphicsDevice == null)
                    return;
                if (ScreenManager != null)
                    ScreenManager.SetViewPorts();
                
                if(InputManager.Instance.GamePad != null)
                    InputManager.Instance.GamePad.ResetLayout();

            } catch (Exception) {
            }
        }

        public void ReloadContent() {
            OnClientSizeChanged(null, EventArgs.Empty);
        }

        public void Disconnect() {
            FenmevanClient.Login.Disconnect();
            FenmevanClient.Channel.Disconnect();
            FenmevanClient.Chat.Disconnect();
        }

        protected override void Initialize() {
            SpriteBatch = new SpriteBatch(Graphics.GraphicsDevice);
            Services.AddService<SpriteBatch>(SpriteBatch);

            // Must run before Atlas is read, since Atlas loads through the game stored here.
            GameConfig.Initialize(this);

            ScreenManager = new ScreenManager(this);
            ScreenManager.Initialize();

            // Runs after ScreenManager exists, so the first sizing also sets its viewports.
            OnClientSizeChanged(null, EventArgs.Empty);

            base.Initialize();
        }

        protected override void LoadContent() {
            base.LoadContent();
        }




        internal void Reset() {
            var gui = Services.GetService<GuiSystem>();
            // Finds the main GUI screen by its enum name and initializes it again.
            var ms = (Gui.GuiScreens.MainScreen)gui.Screens.GetScreen(Gui.GuiScreens.ScreenIndex.MainScreen.ToString());
            ms.Initialize(gui);
        }

        /// <summary>
        /// Platform hooks that do nothing or return null unless a derived class overrides them.
        /// </summary>
        public virtual void OnSendEmail(string content) { }
        public virtual void OnOpenBrowser(string url) { }
        public virtual void OnCreatePurchase(PurchaseEventArgs e) { }
        public virtual void OnCheckPurchases(long accountId) { }
        public virtual void OnRestorePurchases() { }
        public virtual Texture2D GetSplashScreen() { return null; }
        public virtual IKeyboardListener GetKeyboardListener(Game game, KeyboardListenerSettings keyboardSettings) {
            return null;
        }
        public virtual void OnFinishGame() { }
        public virtual void OnDisplayAlert(string message) { }
        public virtual void OnShowKeyboard(MonoGame.Extended.Gui.Controls.TextBox txtbox, PointerEventArgs args) {
            // Kept as the target for TextEntered and KeyPressed until another text box replaces
            // it.
            _inputTextbox = txtbox;
            var textboxArgs = new TextboxEventArgs(_inputTextbox.Text, _inputTextbox.SelectionStart, false);
            ShowKeyboard?.Invoke(this, textboxArgs);
        }
        /// <summary>
        /// Replaces the whole text and caret position of the remembered text box and is ignored
        /// before OnShowKeyboard has run; errors are reported through PacketManager on the channel
        /// connection.
        /// </summary>
        public void TextEntered(String text, int selectionStart) {
            try {
                if (_inputTextbox == null)
                    return;

                _inputTextbox.Text = text;
                _inputTextbox.SelectionStart = selectionStart;

            } catch (Exception ex) {
                FenmevanClient.PacketManager.Exception(FenmevanClient.Channel, ex, false);
            }
        }
        public void KeyPressed(int unicodecharacter) {
            try {
                if (_inputTextbox == null)
                    return;
                // A code of -1 acts as backspace: with "abc" and the caret at 2, the text becomes
                // "ac" and the caret moves to 1; nothing happens with the caret at 0.
                if (unicodecharacter == -1 && _inputTextbox.Text.Length > 0 && _inputTextbox.SelectionStart > 0) {
                    _inputTextbox.Text = _inputTextbox.Text.Remove(_inputTextbox.SelectionStart - 1, 1);
                    _inputTextbox.SelectionStart--;
                } else if (unicodecharacter != -1) {
                    // Other codes become a string; an invalid code point throws and is reported
                    // below, and code 0 is ignored.
                    string enteredKey = char.ConvertFromUtf32(unicodecharacter);
                    if (enteredKey != "\0") {
                        _inputTextbox.CharacterAdded(enteredKey);
                    }
                }
            } catch (Exception ex) {
                FenmevanClient.PacketManager.Exception(FenmevanClient.Channel, ex, false);
            }
        }

        protected override void Update(GameTime gameTime) {
            if (ScreenManager != null)
                ScreenManager.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime) {
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
            if (ScreenManager != null)
                ScreenManager.Draw(gameTime);

            // The flag is cleared before resizing so this relayout happens once, and only after a
            // player exists so the player's scaling applies.
            if (InitializeViewports && Account.Instance.Player != null) {
                InitializeViewports = false;
                OnClientSizeChanged(null, EventArgs.Empty);
            }
        }

        protected override void OnActivated(object sender, EventArgs args) {
            base.OnActivated(sender, args);
        }
    }
}
