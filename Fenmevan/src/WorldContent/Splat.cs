using MonoGame.Extended.Entities;
using Microsoft.Xna.Framework;
using Fenmevan.Utils.Const;
using MonoGame.Extended.TextureAtlases;

namespace Fenmevan.WorldContent
{
	/// <summary>
	/// A splash left on a tile, sized by its level and tinted with one of the SplatColors. It never
	/// animates; the server grows or recolours it with SP_UPGRADE_SPLAT.
	/// </summary>
	class Splat : IInteresting, IAppearance, IHandle
	{
		#region IAppearance
		public int Handle { get; set; }
		public Vector2 Position { get; set; }
		public byte Z { get; set; }
		public Color Color { get; set; }
		public float Depth { get; set; }
		public float Rotation { get; set; }
		public Vector2 Scale { get; set; }

		public Vector2 Offset { get; set; }

		public string Name { get; set; }

		public Entity Entity { get; set; }

		public bool IsSelectable { get; }

		public bool CanDestroy { get; set; }

		public EntityType EntityType { get; set; }

		public int LightRadius { get; set; }
		#endregion

		public Vector2 GetPosition()
		{
			return this.Position;
		}

		public TextureRegion2D GetImage()
		{
			// A missing atlas region is turned into null so the caller can skip drawing.
			TextureRegion2D result;
			try
			{
				result = GameConfig.Atlas.GetRegion("splat");
			}
			catch
			{
				result = null;
			}
			return result;
		}

		public TextureRegion2D GetRegion(int index)
		{
			return GameConfig.Atlas.GetRegion(index);
		}

		public Rectangle GetBounds(bool finite)
		{
			return new Rectangle((int)Position.X, (int)Position.Y, 20, 20);
		}

		#region Construction
		/// <summary>
		/// x and y arrive as tile bytes and are scaled to pixels here. A new splat has the first
		/// colour.
		/// </summary>
		public Splat(int handle, byte level, byte x, byte y, Game game)
		{
			this.EntityType = EntityType.Splat;
			this.Handle = handle;
			// Depth 0.97 keeps it under loot, traps and bombs.
			this.Depth = 0.97f;
			this.Rotation = 0;
			this.Name = "Splat";
			this.IsSelectable = false;
			this.Position = new Vector2(x, y) * GameConfig.PixelSize;
			this.Offset = Vector2.Zero;
			Update(level, 0);
		}
		#endregion

		public void Update(byte size, byte color)
		{
			this.Scale = new Vector2(size, size);
			this.Color = SpriteAnimation.SplatColors.ColorList[color];
		}

		public bool Update(GameTime gameTime)
		{
			return false;
		}

		#region IActions
		public void HandleClick()
		{

		}
		#endregion
	}
}
