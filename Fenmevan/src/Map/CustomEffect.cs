/*
 * Adapts MonoGame.Extended's DefaultEffect for use as a tiled-map effect. It calls
 * UpdateMaterialColor after the base OnApply each time the effect is applied.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.Graphics.Effects;
using MonoGame.Extended.Tiled;
using MonoGame.Extended.Tiled.Renderers;

namespace Fenmevan.Map {
    public class CustomEffect : DefaultEffect, ITiledMapEffect, IEffectMatrices, ITextureEffect {
        public CustomEffect(GraphicsDevice graphicsDevice) : base(graphicsDevice) {
        }

        public CustomEffect(GraphicsDevice graphicsDevice, byte[] byteCode) : base(graphicsDevice, byteCode) {
        }

        public CustomEffect(Effect cloneSource) : base(cloneSource) {
        }

        protected override void OnApply() {
            base.OnApply();
            UpdateMaterialColor();
        }
        /// <summary>
        /// The Alpha reached through ITiledMapEffect is an explicit implementation that reads and
        /// writes the inherited Alpha.
        /// </summary>
        float ITiledMapEffect.Alpha { get => base.Alpha; set => base.Alpha = value; }
    }
}
