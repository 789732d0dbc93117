using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.Gui;
using Fenmevan.Entities;
using Fenmevan.Map;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.GuiScreens
{
    /// <summary>
    /// Day and night for the world view. Draw puts a light map on the screen where the world image
    /// goes: the ambient light of the hour plus a soft disc for each light. LightEffect then
    /// multiplies the world image into it, so lights brighten a dark world.
    /// </summary>
    public class Lighting
    {
        /// <summary>
        /// Ambient light at midnight, and always on maps marked isInside.
        /// </summary>
        private const float NightLight = 0.3f;

        private Game _game;
        private RenderTarget2D _lightMap;
        private Texture2D _lightTexture;
        private float _scale = 1f;

        public Lighting(Game game)
        {
            _game = game;
            _lightTexture = CreateLightTexture(game.GraphicsDevice);
            LightEffect = new MultiplyEffect(game.GraphicsDevice);
            ResetViewPort();
        }

        /// <summary>
        /// The hour of the game day, 0 to 24, as the server sends it; it runs on with real time.
        /// </summary>
        public float TimeOfDay { get; set; } = 12f;

        public Effect LightEffect { get; }

        /// <summary>
        /// Full light from 6 to 18 h, falling to NightLight at midnight.
        /// </summary>
        private float Ambient
        {
            get
            {
                if (Account.Instance.Player?.Map.IsInside == true)
                    return NightLight;
                var daylight = (float)Math.Cos((TimeOfDay - 12f) / 24f * MathHelper.TwoPi);
                return MathHelper.Clamp(NightLight + (1f - NightLight) * (daylight + 1f), NightLight, 1f);
            }
        }

        /// <summary>
        /// Lighting needs a player in the world, and in full daylight there is nothing to draw.
        /// </summary>
        public bool CanDraw => GameConfig.IsInitialized && Account.Instance.Player != null && Ambient < 1f;

        /// <summary>
        /// The map and entity lights near the view, relative to the view's top-left corner. Lights
        /// on neighbouring tiles, such as a lava field, are thinned out first (RemoveDuplicates).
        /// </summary>
        public Light[] GetLights(MapRenderer mapRenderer, EntityRenderer entityRenderer, Camera camera)
        {
            _scale = camera.ViewportScale;
            var lights = mapRenderer.GetLights(camera);
            lights.AddRange(entityRenderer.GetLights());
            var sorted = lights.Select(f => new Vector4(f.Position, f.Radius, (int)f.LightType)).OrderBy(f => f.Y).ThenBy(f => f.X);
            var kept = Utility.RemoveDuplicates(sorted).Select(f => new Light(new Vector2(f.X, f.Y), (int)f.Z, (LightType)f.W)).ToList();
            return Utility.TransformToScreenCoords(camera, kept);
        }

        public void Draw(SpriteBatch spriteBatch, Light[] lights)
        {
            var graphicsDevice = _game.GraphicsDevice;
            var ambient = Ambient;
            graphicsDevice.SetRenderTarget(_lightMap);
            graphicsDevice.Clear(new Color(ambient, ambient, ambient));
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            foreach (var light in lights)
            {
                // World units become light-map pixels at the camera's scale.
                var radius = light.Radius * _scale;
                var centre = light.Position * _scale;
                spriteBatch.Draw(_lightTexture, new Rectangle((int)(centre.X - radius), (int)(centre.Y - radius), (int)(radius * 2), (int)(radius * 2)), light.Color);
            }
            spriteBatch.End();
            graphicsDevice.SetRenderTarget(null);

            var screen = (MainScreen)_game.Services.GetService<GuiSystem>().Screens.GetScreen(ScreenIndex.MainScreen.ToString());
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            spriteBatch.Draw(_lightMap, screen.MainTarget.DestinationRectangle, Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Starts again from a fresh light map.
        /// </summary>
        public void Reset()
        {
            ResetViewPort();
        }

        /// <summary>
        /// The light map matches the back buffer, which follows the virtual resolution. Like the
        /// back buffer, the old one is dropped, not disposed: it may be created off the game
        /// thread and still be waiting to be built there.
        /// </summary>
        public void ResetViewPort()
        {
            _lightMap = new RenderTarget2D(_game.GraphicsDevice, GameConfig.VirtualWidth, GameConfig.VirtualHeight);
        }

        public void Update(GameTime gameTime)
        {
            TimeOfDay = (TimeOfDay + (float)gameTime.ElapsedGameTime.TotalHours) % 24f;
        }

        /// <summary>
        /// A white disc whose alpha falls from the centre to the rim.
        /// </summary>
        private static Texture2D CreateLightTexture(GraphicsDevice graphicsDevice)
        {
            const int size = 64;
            var data = new Color[size * size];
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    var distance = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(size / 2f)) / (size / 2f);
                    var strength = MathHelper.Clamp(1f - distance, 0f, 1f);
                    data[y * size + x] = new Color(1f, 1f, 1f, strength * strength);
                }
            }
            var texture = new Texture2D(graphicsDevice, size, size);
            texture.SetData(data);
            return texture;
        }

        /// <summary>
        /// The sprite effect with a multiplying blend: what it draws is multiplied into what is
        /// already on the target (here the light map). SpriteBatch applies it just before drawing,
        /// after it has set its own blend state.
        /// </summary>
        private class MultiplyEffect : SpriteEffect
        {
            private readonly BlendState _multiply = new BlendState
            {
                ColorSourceBlend = Blend.DestinationColor,
                ColorDestinationBlend = Blend.Zero,
                AlphaSourceBlend = Blend.Zero,
                AlphaDestinationBlend = Blend.One
            };

            public MultiplyEffect(GraphicsDevice graphicsDevice) : base(graphicsDevice)
            {
            }

            protected override void OnApply()
            {
                base.OnApply();
                GraphicsDevice.BlendState = _multiply;
            }
        }
    }
}
