/*
 * Drives the game's screen layer as a drawable component. Until content loading reports completion
 * it draws a splash image with a progress line; after that it updates and draws the GUI system,
 * the camera and the player timers. LoadContent starts a ContentLoader whose progress events feed
 * the splash text and whose completion handler fetches the camera and GUI system from the game
 * services and then builds the viewport adapters. The _initialized flag gates Update, Draw and
 * SetViewPorts, so nothing touches the camera or GUI before loading finishes. A Back press on the
 * first gamepad runs Logout, which closes the active screen or asks for confirmation before
 * disconnecting the clients and ending the game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using MonoGame.Extended;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Gui;
using MonoGame.Extended.ViewportAdapters;
using Fenmevan.Gui;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.Screens;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using Fenmevan.Database;

namespace Fenmevan.Screens
{
    public class ScreenManager : DrawableGameComponent
    {
        public GuiSystem GuiSystem;

        MainScreen _gameScreen;
        Camera _camera;

        bool _initialized;
        /// <summary>
        /// Set while Logout is running, including while it awaits a dialog, so that repeated Back
        /// presses on later frames do not start a second logout.
        /// </summary>
        bool _isLogout;

        SpriteBatch _spritebatch;
        string _loadingMessage;
        Texture2D _splash;

        public ScreenManager(FenmevanGame game)
            : base(game)
        {
            TouchPanel.EnabledGestures = GestureType.Tap;

            // The sprite batch and splash texture are taken here rather than on load because
            // DrawSpashScreen needs them before content loading has finished.
            _spritebatch = Game.Services.GetService<SpriteBatch>();
            _splash = ((FenmevanGame)Game).GetSplashScreen();

            // An empty message means the splash screen draws no progress line.
            _loadingMessage = "";
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            ContentLoader cload = new ContentLoader(Game);
            // Each progress report replaces the splash text; a message "Maps" at progress 40 shows
            // as "Maps  40%".
            cload.SendProgress += (s, e) => _loadingMessage = e.Message + "  " + e.Progress + "%";
            cload.ContentLoaded += OnContentLoaded;
            cload.Run();
        }

        private void OnContentLoaded(object sender, EventArgs e)
        {
            // The services fetched here must already be registered when ContentLoaded fires,
            // because Update, Draw and SetViewPorts use them as soon as _initialized is true.
            _camera = Game.Services.GetService<Camera>();
            GuiSystem = Game.Services.GetService<GuiSystem>();
            _gameScreen = (MainScreen)GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
            Game.GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;

            // The flag is set before SetViewPorts, which returns early while it is false.
            _initialized = true;

            SetViewPorts();
        }

        public void SetViewPorts()
        {
            // Calls made before loading completes do nothing, since the camera and GuiSystem are
            // still null then.
            if (!_initialized) return;

            // A boxing adapter keeps the virtual resolution's aspect ratio and fills the spare
            // window area with bars.
            var boxingViewportAdapter = new BoxingViewportAdapter(Game.Window, Game.GraphicsDevice, GameConfig.VirtualWidth, GameConfig.VirtualHeight);
            _camera.SetViewPortAdapter(boxingViewportAdapter);

            var scale = 2f;
            _camera.ViewportScale = scale;

            // The GUI gets its own adapter, whose scale matrix is handed to the renderer so GUI
            // drawing is scaled to the window.
            var guiViewportAdapter = new BoxingViewportAdapter(Game.Window, GraphicsDevice, GameConfig.VirtualWidth, GameConfig.VirtualHeight);

            var renderer = new GuiSpriteBatchRenderer(Game.GraphicsDevice, guiViewportAdapter.GetScaleMatrix);
            renderer.BlendState = BlendState.NonPremultiplied;
            renderer.SamplerState = SamplerState.PointClamp;
            renderer.DepthStencilState = DepthStencilState.DepthRead;

            GuiSystem.ResetViewPortAdapter(guiViewportAdapter, renderer);

            var mainScr = (MainScreen)GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
            // Marking layout as required makes the main screen lay out its controls again under
            // the new adapter.
            mainScr.Content.IsLayoutRequired = true;
            mainScr.ResetViewport();
        }


        public override void Update(GameTime gameTime)
        {
            if (_initialized)
            {
                GuiSystem.Update(gameTime);
                _camera.Update(gameTime);
                UpdateTimers(gameTime);

                // The check runs on every frame the button is held, so _isLogout is what keeps
                // this to one logout flow.
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                    Logout();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (_initialized)
            {
                if (GuiSystemExt.Fade == GuiSystemExt.Transition.In)
                    GuiSystemExt.FadeIn(GuiSystem, Game.GraphicsDevice);
                else if (GuiSystemExt.Fade == GuiSystemExt.Transition.Out)
                    GuiSystemExt.FadeOut(GuiSystem, Game.GraphicsDevice);

                GuiSystem.Draw(gameTime);
                // While a fade is in progress, a black rectangle over the whole GUI area is drawn
                // after the GUI, with its alpha taken from GuiSystemExt.Alpha.
                if (GuiSystemExt.Fade != GuiSystemExt.Transition.Idle)
                {
                    GuiSystem.Renderer.Begin();
                    GuiSystem.Renderer.FillRectangle(
                        new Rectangle(0, 0, GameConfig.GuiWidth, GameConfig.GuiHeight), new Color(0f, 0f, 0f, GuiSystemExt.Alpha));
                    GuiSystem.Renderer.End();
                }
            }
            else
                DrawSpashScreen();
        }

        private void DrawSpashScreen()
        {
            Game.GraphicsDevice.Clear(Color.Black);

            _spritebatch.Begin();

            var w = 0;
            var h = 0;
            var width = (int)(GameConfig.GuiWidth * GameConfig.VirtualScale);
            var height = (int)(GameConfig.GuiHeight * GameConfig.VirtualScale);
            // The splash is drawn as a square sized to the shorter side and centred on the longer
            // one. For example, an 800 by 480 GUI at scale 1 gives diff 400 - 240 = 160, so a 480
            // by 480 image is drawn at x 160. Equal sides take the else branch with an offset of
            // 0.
            if (GameConfig.GuiWidth > GameConfig.GuiHeight)
            {
                var diff = width / 2 - height / 2;
                w = (int)diff;
                width = height;
            }
            else
            {
                var diff = height / 2 - width / 2;
                h = (int)diff;
                height = width;
            }

            _spritebatch.Draw(_splash, new Rectangle(w, h, (int)width, (int)height), Color.White);

            if (!string.IsNullOrEmpty(_loadingMessage))
            {
                // The progress text starts 10 pixels right of the splash's left edge and 100
                // scaled pixels above the bottom.
                var pos = new Vector2(w + 10, GameConfig.GuiHeight * GameConfig.VirtualScale - 100);
                _spritebatch.DrawString(GameConfig.Fonts["smallFont"], _loadingMessage, pos, Color.White, 0f, Vector2.Zero,
                    1f * GameConfig.VirtualScale, SpriteEffects.None, 1f);
            }

            _spritebatch.End();
        }

        private void UpdateTimers(GameTime gameTime)
        {
            if (Account.Instance.Player != null)
            {
                var invScr = (InventoryScreen)GuiSystem.Screens.GetScreen(ScreenIndex.InventoryScreen.ToString());
                if (invScr != null)
                    invScr.UpdateTimers();

                var elapsed = (float)gameTime.GetElapsedSeconds();

                // PotTime and EquipCoolTime count down in milliseconds. They can end below zero,
                // for example 10 minus 16 gives -6, after which the > 0 check stops further
                // decrements.
                if (Account.Instance.Player?.PotTime > 0)
                    Account.Instance.Player.PotTime -= elapsed * 1000;

                if (Account.Instance.Player?.EquipCoolTime > 0)
                    Account.Instance.Player.EquipCoolTime -= elapsed * 1000;

                foreach (var a in Account.Instance.Player?.Abilities.GetList() ?? Array.Empty<Ability>())
                {
                    // Only cooldowns of zero or more are reduced, by the elapsed milliseconds
                    // truncated to an integer, so 0.0167 s subtracts 16.
                    if (a.Cooldown < 0) continue;
                    a.Cooldown -= (int)(elapsed * 1000);
                }
            }
        }

        async void Logout()
        {
            if (_isLogout) return;
            _isLogout = true;

            var activeScreen = GuiSystem.ActiveScreen;
            // The home screen and the hero list, like the world, ask before leaving the game.
            if (activeScreen.Name != ScreenIndex.MainScreen.ToString() && activeScreen.Name != ScreenIndex.HomeScreen.ToString()
                && activeScreen.Name != ScreenIndex.CharacterSelectionScreen.ToString())
            {
                // Any other screen that closes on the back press takes the press instead of a
                // logout, a dialog going back to the screen it came from, so the flow ends here
                // with the flag reset.
                if (activeScreen.ForceClose())
                {
                    (activeScreen as DialogScreen)?.ReturnScreen?.Show();
                    _isLogout = false;
                    return;
                }
            }

            // With no player signed in, logout is accepted straight away without any dialog.
            var result = DialogResult.Cancel;
            if (Account.Instance.Player == null)
                result = DialogResult.OK;
            else if (Account.Instance.Player.Attackers.Count > 0 || Account.Instance.Player.EmoteLeft == Const.EmoteType.Skull ||
                    Account.Instance.Player.EmoteLeft == Const.EmoteType.Shield || Account.Instance.Player.EmoteLeft == Const.EmoteType.SkullAbuser)
            {
                // A player who is under attack or shows one of these emotes gets a warning dialog
                // instead of the normal exit question, and cancelling it ends the flow with the
                // flag reset.
                var r = await GuiSystem.ShowDialog(DbManager.FindMessage("CharacterAggro"), DialogType.OK_Cancel);
                if (r == DialogResult.Cancel)
                {
                    _isLogout = false;
                    return;
                }
                result = DialogResult.OK;
            }
            else
            {
                // The exit dialog is added to the GUI's screens before it is shown, and its
                // ReturnScreen points at the screen that was active when Back was pressed.
                var logoutDlg = new GeneralDialog(DialogType.OK_Cancel, DbManager.FindMessage("ExitFenmevan"));
                logoutDlg.Name = "Logout";
                logoutDlg.ReturnScreen = activeScreen;

                var guiSystem = Game.Services.GetService<GuiSystem>();
                guiSystem.Screens.Add(logoutDlg);

                if (await logoutDlg.ShowDialog() == DialogResult.OK)
                    result = DialogResult.OK;
            }

            if (result == DialogResult.OK)
            {
                // Each client connection is closed only if it is open, before the game is told to
                // finish.
                if (FenmevanClient.Login.IsConnected) FenmevanClient.Login.Disconnect();
                if (FenmevanClient.Chat.IsConnected) FenmevanClient.Chat.Disconnect();
                if (FenmevanClient.Channel.IsConnected) FenmevanClient.Channel.Disconnect();

                ((FenmevanGame)Game).OnFinishGame();
            }

            // The flag is cleared whatever the answer was, so a later Back press can start a new
            // logout.
            _isLogout = false;
        }
    } //. ScreenManager
} //. namespace Fenmevan
