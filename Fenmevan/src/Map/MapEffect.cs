/*
 * Adapts AlphaTestEffect so MapRenderer can pass it to the tiled-map renderer. Explicit interface
 * members forward Alpha and Texture to the effect's own properties, and vertex colours are turned
 * off at construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fenmevan.Map {
	public class MapEffect : AlphaTestEffect, MonoGame.Extended.Tiled.Renderers.ITiledMapEffect, IEffectMatrices, MonoGame.Extended.Graphics.Effects.ITextureEffect {
		public MapEffect(GraphicsDevice graphicsDevice) : base(graphicsDevice) {
			Initialize();
		}
        private void Initialize()
        {
			// MapRenderer's constructor also sets this to false.
			VertexColorEnabled = false;
		}

		#region ITextureEffect Members

		float MonoGame.Extended.Tiled.Renderers.ITiledMapEffect.Alpha {
			get => base.Alpha;
			set => base.Alpha = value;
		}
		Texture2D MonoGame.Extended.Graphics.Effects.ITextureEffect.Texture {
			get => base.Texture;
			set => base.Texture = value;
		}

		#endregion ITextureEffect Members
	}
}
