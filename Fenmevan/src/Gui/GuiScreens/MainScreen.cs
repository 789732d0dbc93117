/*
 * Runs the in-game view: each frame it advances entities, map, network channel, chat, lighting and
 * party state, and it passes input to the gameplay controls only while it is the active screen.
 * Drawing first renders the map and entities into an off-screen BackBuffer with depth testing. It
 * then draws that buffer to the window through the optional lighting effect, with FPS text, ping
 * text and the controls on top. Pointer events are turned into world coordinates and handed to the
 * entity renderer. Keys open the inventory, friends, spells, stats and quick-slot screens, each
 * returning to this one. The ping text is shared state: the network pong handler writes it and
 * Draw reads it.
 */
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Entities;
using Fenmevan.Gui.Controls;
using Fenmevan.Map;
using Fenmevan.Network;
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;
using System;
using Fenmevan.Utils;
using Fenmevan.Database;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Gui.Dialogs;

namespace Fenmevan.Gui.GuiScreens
{
    class MainScreen : Screen
    {
        public FenmevanGame Game { get; set; }
        private MapRenderer _mapRenderer;
        private SpriteBatch _spriteBatch;
        private EntityRenderer _entityRenderer;
        private AlphaTestEffect _alphaEffect;
        private GameplayControls _gameControls;
        private FramesPerSecondCounter _fpsCounter;
        /// <summary>
        /// Holds the last pong value as text and shows "-" until the first pong arrives.
        /// </summary>
        private String _ms = "-";
        private Camera _camera;
        public Lighting Lighting { get; set; }
        public GameplayControls GameControls { get; set; }

        /// <summary>
        /// The off-screen target the world is drawn into each frame; ResetViewport replaces it and
        /// it is reset when a map loads.
        /// </summary>
        private BackBuffer _mainTarget;
        public BackBuffer MainTarget
        {
            get
            {
                return _mainTarget;
            }
        }
        public MainScreen(Game game, Camera camera)
        {
            // The cast throws if the game passed in is not a FenmevanGame, so the screen only
            // works with that game type.
            Game = (FenmevanGame)game;
            _spriteBatch = Game.Services.GetService<SpriteBatch>();
            GameControls = Game.GameControls;
            Name = ScreenIndex.MainScreen.ToString();
            _camera = camera;
            _mapRenderer = Game.Services.GetService<MapRenderer>();
            _entityRenderer = Game.Services.GetService<EntityRenderer>();
            _fpsCounter = new FramesPerSecondCounter();

            _alphaEffect = new AlphaTestEffect(Game.GraphicsDevice) { VertexColorEnabled = true };

            _mapRenderer.LoadContent(13, game);

            // The handler reads the field when it fires, not now, so it acts on the buffer created
            // below or a later one from ResetViewport, even though it is subscribed before the
            // field is set.
            _mapRenderer.MapLoaded += (s, e) => _mainTarget.ResetRender(game, game.GraphicsDevice.PresentationParameters.Bounds);
            _gameControls = Game.GameControls;
            // The screen's GUI content is the shared GameplayControls object, so base Update and
            // Draw run on those same controls.
            Content = _gameControls;
            FenmevanClient.Channel.OnPong += (sender, e) => _ms = e.ToString();
            _ms = "-";
            _mainTarget = new BackBuffer(Game, Game.GraphicsDevice, GameConfig.VirtualWidth, GameConfig.VirtualHeight, DepthFormat.Depth24Stencil8);
            Lighting = new Lighting(Game);
        }

        /// <summary>
        /// Builds a new buffer at the virtual resolution rather than resizing the old one, then
        /// lets lighting rebuild its own viewport state.
        /// </summary>
        public void ResetViewport()
        {
            _mainTarget = new BackBuffer(Game, Game.GraphicsDevice, GameConfig.VirtualWidth, GameConfig.VirtualHeight, DepthFormat.Depth24Stencil8);
            Lighting.ResetViewPort();
        }

        /// <summary>
        /// Does nothing when no gameplay controls exist; otherwise lighting is reset before the
        /// controls load, and the controls attach to the player only if one exists.
        /// </summary>
        public override void Initialize(IGuiContext context)
        {
            if (_gameControls != null)
            {
                Lighting.Reset();
                _gameControls.LoadContent();
                if (WorldContent.Account.Instance.Player != null)
                    _gameControls.Attach(WorldContent.Account.Instance.Player);
            }
        }
        public override void Update(GameTime gameTime)
        {

            // World, network, chat, lighting and party updates run every frame even while another
            // screen is on top, so the game keeps moving behind menus.
            _entityRenderer.Update(gameTime);
            _mapRenderer.UpdateMap(gameTime, _camera);

            _fpsCounter.Update(gameTime);

            FenmevanClient.Channel.Update(gameTime);
            FenmevanClient.Chat.Update(gameTime);
            Lighting.Update(gameTime);
            _gameControls.UpdateChatWait(gameTime);
            if (WorldContent.Account.Instance.Player != null)
                WorldContent.Account.Instance.Player.Party.Update(gameTime);


            // Input is read, and the controls and base GUI update, only when this is the active
            // screen or a layout pass is pending, so overlay screens get the keys and clicks
            // instead.
            if (Parent.ActiveScreen == this || IsLayoutRequired)
            {
                InputManager.Instance.Update();
                _gameControls.Update(gameTime);
                base.Update(gameTime);
            }
        }

        /// <summary>
        /// Any exception thrown while drawing is swallowed, so a failed frame is skipped rather
        /// than crashing the game. If it happens between Begin and End, the sprite batch is
        /// ended, and the error is written to the debug output.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            bool batchOpen = false;
            try
            {
                // Everything up to DrawTopLevel goes into the off-screen buffer at virtual
                // resolution, not to the window.
                Game.GraphicsDevice.SetRenderTarget(_mainTarget);
                Game.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);

                var viewMatrix = _camera.GetViewMatrix();
                // Orthographic projection with its origin at the top-left and y growing downward,
                // covering half the GUI width and height; near 0 and far -1 set the depth range
                // the map and sprites use.
                var projectionMatrix = Matrix.CreateOrthographicOffCenter(
                    0,
                    GameConfig.GuiWidth / 2f,
                   GameConfig.GuiHeight / 2f,
                    0,
                    0, -1);

                _alphaEffect.Projection = projectionMatrix;
                _alphaEffect.View = viewMatrix;

                Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                // Depth testing and writing are both on for the map pass, so the map fills the
                // depth buffer that later passes test against.
                Game.GraphicsDevice.DepthStencilState = new DepthStencilState
                {
                    DepthBufferEnable = true,
                    DepthBufferWriteEnable = true,
                };

                _mapRenderer.DrawMap(ref viewMatrix, ref projectionMatrix, null, 0);

                // Entities are sorted back to front and drawn with DepthRead, so nearer map depth
                // hides them but they write no depth of their own; _alphaEffect carries the same
                // view and projection as the map pass.
                _spriteBatch.Begin(
                           sortMode: SpriteSortMode.BackToFront,
                            blendState: BlendState.NonPremultiplied,
                            samplerState: SamplerState.PointClamp,
                            depthStencilState: DepthStencilState.DepthRead,
                            rasterizerState: RasterizerState.CullNone,
                            transformMatrix: viewMatrix,
                            effect: _alphaEffect);
                batchOpen = true;

                _entityRenderer.Draw(gameTime);
                _spriteBatch.End();
                batchOpen = false;

                Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                // Top-level map layers test depth but do not write it, so they sort against
                // entities by depth without changing the buffer.
                Game.GraphicsDevice.DepthStencilState = new DepthStencilState
                {
                    DepthBufferEnable = true,
                    DepthBufferWriteEnable = false,
                };
                _mapRenderer.DrawTopLevel(ref viewMatrix, ref projectionMatrix);
                // Switching back to the default target ends the off-screen pass; everything after
                // this draws to the window.
                Game.GraphicsDevice.SetRenderTarget(null);

                _fpsCounter.Draw(gameTime);
                string fps = string.Format("FPS: {0}", _fpsCounter.FramesPerSecond);
                string ms = "ms: " + _ms;

                Effect lightEffect = null;
                // When lighting can draw, the lights gathered from map, entities and camera are
                // drawn first, and its effect then shades the world image; otherwise the image
                // uses the default sprite effect.
                if (Lighting.CanDraw)
                {
                    var lights = Lighting.GetLights(_mapRenderer, _entityRenderer, _camera);
                    Lighting.Draw(_spriteBatch, lights);
                    lightEffect = Lighting.LightEffect;
                }

                _spriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.NonPremultiplied,
                    SamplerState.PointClamp,
                    null,
                    null,
                    lightEffect,
                    null);
                batchOpen = true;

                // Stretches the whole world texture into its destination rectangle on screen.
                _spriteBatch.Draw((Microsoft.Xna.Framework.Graphics.Texture2D)_mainTarget,
                    _mainTarget.DestinationRectangle,
                    ((Microsoft.Xna.Framework.Graphics.Texture2D)_mainTarget).Bounds,
                    Microsoft.Xna.Framework.Color.White);

                // FPS and ping text (at y 96 and 112), the controls and the base GUI appear only
                // while this screen is active; with an overlay on top, only the world image is
                // drawn.
                if (Parent.ActiveScreen == this)
                {
                    Game.ScreenManager.GuiSystem.Renderer.DrawText(GameConfig.Fonts["smallFont"], fps,
                            new Vector2(8, 96), Microsoft.Xna.Framework.Color.White);

                    Game.ScreenManager.GuiSystem.Renderer.DrawText(GameConfig.Fonts["smallFont"], ms,
                        new Vector2(8, 96 + 16), Microsoft.Xna.Framework.Color.White);

                    _gameControls.Draw(Game.ScreenManager.GuiSystem.Renderer);

                    base.Draw(gameTime);
                }
                _spriteBatch.End();
                batchOpen = false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
                if (batchOpen)
                {
                    try { _spriteBatch.End(); }
                    catch (Exception endEx) { System.Diagnostics.Debug.WriteLine(endEx); }
                }
            }
        }

        /// <summary>
        /// GUI drawing through the GUI system is skipped while another screen is active, as in the
        /// frame Draw.
        /// </summary>
        public override void Draw(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Microsoft.Xna.Framework.Rectangle? clippingRectange)
        {

            if (Parent.ActiveScreen == this)
                base.Draw(context, renderer, deltaSeconds, clippingRectange);
        }



        public override void OnPointerDown(PointerEventArgs e)
        {
            if (Parent != null)
            {
                Control c = Parent.FindControlAtPoint(e.Position);
                // A press with no control under it, or on a Button, is ignored, so button clicks
                // do not also act on the world.
                if (c == null || c.GetType() == typeof(Button))
                    return;

                // Camera position, cut to whole units, plus the pointer divided by the viewport
                // scale: camera (100.7, 50), pointer (40, 20) and scale 2 give (120, 60).
                Vector2 point = new Vector2((int)_camera.Position.X + e.Position.X / _camera.ViewportScale, (int)_camera.Position.Y + e.Position.Y / _camera.ViewportScale);
                // Removes the back buffer's on-screen offset, divided by ScreenScale times
                // VirtualScale, so the buffer's position inside the window does not shift the hit
                // point.
                point = new Vector2(point.X - _mainTarget.DestinationRectangle.X / (GameConfig.ScreenScale * GameConfig.VirtualScale), point.Y - _mainTarget.DestinationRectangle.Y / (GameConfig.ScreenScale * GameConfig.VirtualScale));
                // A press inside the on-screen game pad's rectangle, compared in virtual-scaled
                // coordinates, stays with the pad and never reaches entities.
                if (GameControls.GamePad != null && GameControls.GamePad.DestRect.Contains(e.Position.X * GameConfig.VirtualScale * _camera.ViewportScale, e.Position.Y * GameConfig.VirtualScale * _camera.ViewportScale))
                    return;

                ICharacter c1 = _entityRenderer.OnPointerDown(point);
            }
        }


        public override void OnPointerHold(PointerEventArgs e)
        {
            if (Parent != null)
            {
                Control c = Parent.FindControlAtPoint(e.Position);
                if (c == null ||  c.GetType() == typeof(Button))
                    return;

                // Maps GUI pixels to virtual pixels per axis: if VirtualWidth were 480 and
                // GuiWidth 960, ns is 0.5 and pointer x 200 lands 100 units right of the camera.
                float ns = ((float)GameConfig.VirtualWidth / (float)GameConfig.GuiWidth);
                float ns2 = ((float)GameConfig.VirtualHeight / (float)GameConfig.GuiHeight);

                // Unlike OnPointerDown, this mapping uses those ratios and does not subtract the
                // back buffer's destination offset.
                Vector2 point = new Vector2((int)_camera.Position.X + e.Position.X * ns,
                    (int)_camera.Position.Y + e.Position.Y * ns2);
                if (GameControls.GamePad != null && GameControls.GamePad.DestRect.Contains(e.Position.X * GameConfig.VirtualScale * ns, e.Position.Y * GameConfig.VirtualScale * ns2))
                    return;

                _entityRenderer.OnPointerHold(point);
            }
        }

        /// <summary>
        /// A release goes through the same filters and ratio mapping as OnPointerHold before it
        /// reaches the entity renderer.
        /// </summary>
        public override void OnPointerUp(PointerEventArgs e)
        {
            if( Parent !=null)
            {
                Control c = Parent.FindControlAtPoint(e.Position);
                if (c == null || c.GetType() == typeof(Button))
                    return;

                float ns = ((float)GameConfig.VirtualWidth / (float)GameConfig.GuiWidth);
                float ns2 = ((float)GameConfig.VirtualHeight / (float)GameConfig.GuiHeight);

                Vector2 point = new Vector2((int)_camera.Position.X + e.Position.X * ns, (int)_camera.Position.Y + e.Position.Y * ns2);
                if (GameControls.GamePad != null && GameControls.GamePad.DestRect.Contains(e.Position.X * GameConfig.VirtualScale * ns, e.Position.Y * GameConfig.VirtualScale * ns2))
                    return;

                _entityRenderer.OnPointerUp(point);
            }
        }

        /// <summary>
        /// Declared async void, so the handler returns to its caller at the first await while the
        /// quick-slot dialog stays open.
        /// </summary>
        public override async void OnKeyPressed(KeyboardEventArgs e)
        {
            GuiSystem guiSystem = Game.Services.GetService<GuiSystem>();
            if (e.Key == Microsoft.Xna.Framework.Input.Keys.Enter || e.Key == Microsoft.Xna.Framework.Input.Keys.Space)
                GameControls.ShowChat();
            else if (e.Key == Microsoft.Xna.Framework.Input.Keys.I)
            {
                InventoryScreen scn = new InventoryScreen(Game);
                scn.ReturnScreen = this;
                guiSystem.Screens.Add(scn);
                scn.Show();
            }
            else if (e.Key == Microsoft.Xna.Framework.Input.Keys.F)
            {
                FriendsScreen scn = new FriendsScreen(Game);
                scn.ReturnScreen = this;
                guiSystem.Screens.Add(scn);
                scn.Show();
            }
            else if (e.Key == Microsoft.Xna.Framework.Input.Keys.B)
            {
                SpellsScreen scn = new SpellsScreen(Game);
                scn.ReturnScreen = this;
                guiSystem.Screens.Add(scn);
                scn.Show();
            }
            else if (e.Key == Microsoft.Xna.Framework.Input.Keys.T)
            {
                StatsScreen scn = new StatsScreen(Game);
                scn.ReturnScreen = this;
                guiSystem.Screens.Add(scn);
                scn.Show();
            }
            else if (e.Key == Microsoft.Xna.Framework.Input.Keys.Q && GameConfig.KeyboardLayout != Const.Keyboards.ZQSD)
            {
                QuickSlotDialog dlg = new QuickSlotDialog(Game);
                dlg.ReturnScreen = this;
                guiSystem.Screens.Add(dlg);
                if (await dlg.ShowDialog() == DialogResult.OK)
                {
                    CharacterSend.CP_UPDATE_SETTINGS(Game);
                }
            }
        }
        /// <summary>
        /// Overridden empty and without calling base.Hide, so hiding this screen has no effect.
        /// </summary>
        public override void Hide()
        {
        }
        public override void Show()
        {
            // Clears a Menu emote on the player's right side before showing, so it does not stay
            // when this screen comes back.
            if (WorldContent.Account.Instance.Player != null && WorldContent.Account.Instance.Player.EmoteRight == Const.EmoteType.Menu)
                WorldContent.Account.Instance.Player.SetEmote(Const.EmoteType.None, true, true);
            base.Show();
        }
    }
}
