/*
 * Loads fonts, the GUI skin and textures on a BackgroundWorker thread, then builds the map
 * renderer, camera, entity renderer and GUI system and registers them as game services. Run starts
 * the worker, or asks a running one to cancel. DoWork calls LoadContent, whose steps report
 * through the worker, and ProgressChanged turns each report into a SendProgress event. When the
 * worker ends without cancellation or error, ContentLoaded is raised. ReloadContent rebuilds only
 * the services and screens, synchronously, and leaves fonts, skin, textures and DbManager files as
 * they are.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Gui;
using MonoGame.Extended.ViewportAdapters;
using Fenmevan.Database;
using Fenmevan.Entities;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Map;
using static Fenmevan.Network.FenmevanClient;
using System;
using System.ComponentModel;

namespace Fenmevan.Gui
{
    public class ContentLoader
    {
        /// <summary>
        /// Created once in the constructor and reused for every Run; its three handlers are
        /// attached in InitBW.
        /// </summary>
        private BackgroundWorker _bw;
        public Microsoft.Xna.Framework.Game Game { get; }

        /// <summary>
        /// Raised from BWProgressChanged with each report's message and percent; BackgroundWorker
        /// raises ProgressChanged on the synchronization context captured by RunWorkerAsync, if
        /// there was one.
        /// </summary>
        public event EventHandler<ProgressReport> SendProgress;

        /// <summary>
        /// Raised only after a run that was neither cancelled nor ended by an exception.
        /// </summary>
        public event EventHandler ContentLoaded;

        public ContentLoader(Microsoft.Xna.Framework.Game game)
        {
            Game = game;
            InitBW();
        }

        private void InitBW()
        {
            // Progress reporting must be enabled or ReportProgress throws, and cancellation
            // support is what lets Run call CancelAsync.
            _bw = new BackgroundWorker
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true
            };
            _bw.DoWork += BWDoWork;
            _bw.RunWorkerCompleted += BWRunWorkerComplete;
            _bw.ProgressChanged += BWProgressChanged;
        }

        /// <summary>
        /// Acts as a toggle: the first call starts loading on a pool thread, and a call while
        /// loading only requests cancellation, which DoWork sees before LoadContent starts or after
        /// it ends, not between its steps.
        /// </summary>
        public void Run()
        {
            if (_bw.IsBusy)
            {
                _bw.CancelAsync();
            }
            else
                _bw.RunWorkerAsync();
        }

        private void BWProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState carries the message string passed as the second argument of
            // ReportProgress.
            SendProgress(this, new ProgressReport(e.UserState.ToString(), e.ProgressPercentage));
        }

        private void BWRunWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled or failed load skips ContentLoaded, so listeners only hear about a complete load.
            if (e.Cancelled || e.Error != null)
                return;
            ContentLoaded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Cancellation is checked before and after LoadContent; a cancel requested during loading
        /// lets every step finish, then marks the run cancelled so ContentLoaded is not raised.
        /// </summary>
        private void BWDoWork(object sender, DoWorkEventArgs e)
        {
            if (_bw.CancellationPending) { e.Cancel = true; }
            else {
                LoadContent();
                if (_bw.CancellationPending) { e.Cancel = true; }
            }
        }

        private void LoadContent()
        {
            // Callback shared with DbManager.LoadFiles: it forwards a report to the worker and
            // returns false once cancellation is pending; the calls in this method ignore that
            // result.
            Func<ProgressReport, bool> bp = (ProgressReport p) =>
            {
                _bw.ReportProgress(p.Progress, p.Message);
                if (_bw.CancellationPending)
                    return false;
                return true;
            };

            // Running percent for the reports; steps add 10, 1 or 6, reaching 96 at Finalizing,
            // e.g. the eight sprite sheets move it from 12 to 19.
            var counter = 0;
            
             try
             {
                GameConfig.Fonts["smallFont"] = Game.Content.Load<BitmapFont>("gui/small_font");
                bp.Invoke(new ProgressReport("Loading Fonts", counter));
                GameConfig.Fonts["defaultFont"] = Game.Content.Load<BitmapFont>("gui/Roboto_Regular");
                GameConfig.Fonts["boldFont"] = Game.Content.Load<BitmapFont>("gui/Roboto_Bold");
                // Fonts are stored through the indexer, so a repeated load overwrites them, while
                // the textures below use Add.
                bp.Invoke(new ProgressReport("Loading Skin", counter += 10));
                Skin.Default = Skin.FromFile(Game.Content, "Content/gui/gui-skin.json");

                bp.Invoke(new ProgressReport("Setting Sample State", counter += 1));
                //Ensure Pixel Perfection
                for (int i = 0; i < 8; i++)
                    Game.GraphicsDevice.SamplerStates[i] = SamplerState.PointClamp;

                 // Emptied first so a second run can Add the same keys again.
                 GameConfig.Textures.Clear();
                bp.Invoke(new ProgressReport("Loading Characters 1", counter += 1));
                GameConfig.Textures.Add("characters", Game.Content.Load<Texture2D>("Entities/characters"));
                bp.Invoke(new ProgressReport("Loading Characters 2", counter += 1));
                GameConfig.Textures.Add("characters2", Game.Content.Load<Texture2D>("Entities/characters2"));
                bp.Invoke(new ProgressReport("Loading Characters 3", counter += 1));
                GameConfig.Textures.Add("characters3", Game.Content.Load<Texture2D>("Entities/characters3"));
                bp.Invoke(new ProgressReport("Loading Mobs 1", counter += 1));
                GameConfig.Textures.Add("mobs", Game.Content.Load<Texture2D>("Entities/mobs"));
                bp.Invoke(new ProgressReport("Loading Mobs 2", counter += 1));
                GameConfig.Textures.Add("mobs2", Game.Content.Load<Texture2D>("Entities/mobs2"));
                bp.Invoke(new ProgressReport("Loading Bosses", counter += 1));
                GameConfig.Textures.Add("bosses", Game.Content.Load<Texture2D>("Entities/bosses"));
                bp.Invoke(new ProgressReport("Loading NPC", counter += 1));
                GameConfig.Textures.Add("npc", Game.Content.Load<Texture2D>("Entities/npc"));
                bp.Invoke(new ProgressReport("Loading Mounts", counter += 1));
                GameConfig.Textures.Add("mounts", Game.Content.Load<Texture2D>("Entities/mounts"));
                bp.Invoke(new ProgressReport("Loading Texture", counter += 1));
                // A 1x1 opaque white pixel generated at runtime rather than loaded from content.
                var blankTexture = new Texture2D(Game.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
                blankTexture.SetData(new Microsoft.Xna.Framework.Color[] { Microsoft.Xna.Framework.Color.White });
                GameConfig.Textures.Add("blank", blankTexture);
                bp.Invoke(new ProgressReport("Loading Game Assets", counter += 10));
                // DbManager receives the same callback, so its messages go through the same worker
                // and SendProgress event.
                DbManager.LoadFiles(bp);
                
                bp.Invoke(new ProgressReport("Creating Map Renderer", counter += 6));
                MapRenderer mr = new MapRenderer(Game.GraphicsDevice, Game.Content);
                Game.Services.AddService(mr);

                bp.Invoke(new ProgressReport("Creating Viewport", counter += 10));
                // The GUI adapter scales the virtual size by VirtualScale and truncates to int,
                // e.g. 320 x 180 at scale 1.5 gives 480 x 270, while the camera adapter below uses
                // the unscaled virtual size.
                var viewportAdapter = new BoxingViewportAdapter(Game.Window, Game.GraphicsDevice, (int)(GameConfig.VirtualWidth * GameConfig.VirtualScale), (int)(GameConfig.VirtualHeight * GameConfig.VirtualScale));
                // The renderer takes the adapter's scale matrix, so GUI drawing follows the boxed
                // viewport; point sampling keeps the GUI unfiltered as well.
                var spriteBatchRenderer = new GuiSpriteBatchRenderer(Game.GraphicsDevice, viewportAdapter.GetScaleMatrix);
                spriteBatchRenderer.BlendState = BlendState.NonPremultiplied;
                spriteBatchRenderer.SamplerState = SamplerState.PointClamp;
                spriteBatchRenderer.DepthStencilState = DepthStencilState.DepthRead;
                
                bp.Invoke(new ProgressReport("Creating Camera", counter += 10));
                var viewportAdapter2 = new BoxingViewportAdapter(Game.Window, Game.GraphicsDevice, GameConfig.VirtualWidth, GameConfig.VirtualHeight);
                // Centred on the virtual area, e.g. 320 x 180 puts it at 160, 90; integer division
                // drops the half on odd sizes.
                var camera = new Camera(Game, viewportAdapter2)
                {
                    Position = new Microsoft.Xna.Framework.Vector2(
                        GameConfig.VirtualWidth / 2, GameConfig.VirtualHeight / 2)
                };
                Game.Services.AddService(camera);

                bp.Invoke(new ProgressReport("Creating Entity Renderer", counter += 10));
                var er = new EntityRenderer(Game);
                Game.Services.AddService(er);

                bp.Invoke(new ProgressReport("Creating Gui", counter += 10));
                MainScreen mainScreen = new MainScreen(Game, camera) { IsVisible = true };
                LoginScreen loginScreen = new LoginScreen((FenmevanGame)Game) { IsVisible = true };
                // Both screens are added and visible, but the login screen is made active.
                var guiSystem = new GuiSystem(viewportAdapter, spriteBatchRenderer)
                {
                    Screens = {
                    mainScreen,
                    loginScreen
                }
                };
                guiSystem.ActiveScreen = loginScreen;
                ((FenmevanGame)Game).GameControls.GuiSystem = guiSystem;
                Game.Services.AddService(guiSystem);

                bp.Invoke(new ProgressReport("Building Network", counter += 10));
                // PacketManager is given the finished GuiSystem, and the login screen is
                // initialised only after that.
                PacketManager.Initialize(Game, guiSystem);
                loginScreen.Initialize();
                bp.Invoke(new ProgressReport("Finalizing", counter += 10));
            }
             catch (Exception ex)
             {
                 // The failure is reported at the last percent reached and rethrown, so the worker
                 // records the error and BWRunWorkerComplete skips ContentLoaded.
                 bp.Invoke(new ProgressReport("Error Loading Content " + ex.Message, counter));
                 throw ex;
             }
        }

        /// <summary>
        /// Lets code outside this class emit a report through the same ProgressChanged path as
        /// LoadContent's steps.
        /// </summary>
        public void ReportProgress(String message, int percent)
        {
            _bw.ReportProgress(percent, message);
        }

        public void ReloadContent()
        {
            // Each service is removed before its replacement is added because
            // GameServiceContainer.AddService throws when a service of that type is already
            // registered.
            Game.Services.RemoveService(typeof(MapRenderer));
            Game.Services.RemoveService(typeof(EntityRenderer));
            Game.Services.RemoveService(typeof(Camera));
            Game.Services.RemoveService(typeof(GuiSystem));

            // Runs on the caller's thread without progress reports, repeating LoadContent's object
            // setup in the same order.
            MapRenderer mr = new MapRenderer(Game.GraphicsDevice, Game.Content);
            Game.Services.AddService(mr);

            var viewportAdapter = new BoxingViewportAdapter(Game.Window, Game.GraphicsDevice, (int)(GameConfig.VirtualWidth * GameConfig.VirtualScale), (int)(GameConfig.VirtualHeight * GameConfig.VirtualScale));
            var spriteBatchRenderer = new GuiSpriteBatchRenderer(Game.GraphicsDevice, viewportAdapter.GetScaleMatrix);
            spriteBatchRenderer.BlendState = BlendState.NonPremultiplied;
            spriteBatchRenderer.SamplerState = SamplerState.PointClamp;
            spriteBatchRenderer.DepthStencilState = DepthStencilState.DepthRead;

            var viewportAdapter2 = new BoxingViewportAdapter(Game.Window, Game.GraphicsDevice, GameConfig.VirtualWidth, GameConfig.VirtualHeight);
            var camera = new Camera(Game, viewportAdapter2)
            {
                Position = new Microsoft.Xna.Framework.Vector2(
                    GameConfig.VirtualWidth / 2, GameConfig.VirtualHeight / 2)
            };
            Game.Services.AddService(camera);

            var er = new EntityRenderer(Game);
            Game.Services.AddService(er);
            MainScreen mainScreen = new MainScreen(Game, camera) { IsVisible = true };
            LoginScreen loginScreen = new LoginScreen((FenmevanGame)Game) { IsVisible = true };
            var guiSystem = new GuiSystem(viewportAdapter, spriteBatchRenderer)
            {
                Screens = {
                    mainScreen,
                    loginScreen
                }
            };
            guiSystem.ActiveScreen = loginScreen;
            ((FenmevanGame)Game).GameControls.GuiSystem = guiSystem;
            Game.Services.AddService(guiSystem);
            PacketManager.Initialize(Game, guiSystem);
            loginScreen.Initialize();
        }
    }
}
