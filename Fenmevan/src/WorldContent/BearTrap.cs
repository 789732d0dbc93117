/*
 * A placed bear trap world object. It draws one fixed atlas image inside a 20 by 20 box at the
 * given position. It is dimmed when the collision tile beneath it has a flag from 2 to 5, and it
 * never animates or reacts to clicks.
 */
using MonoGame.Extended.Entities;
using Microsoft.Xna.Framework;
using Fenmevan.Entities;
using Fenmevan.Utils.Const;
using MonoGame.Extended.TextureAtlases;

namespace Fenmevan.WorldContent
{
	class BearTrap : IInteresting, IAppearance, IHandle
	{
		#region privs
		private Game _game;
		#endregion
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

		/// <summary>
		/// Any exception from the atlas lookup is caught and becomes null, so callers must cope
		/// with a null image.
		/// </summary>
		public TextureRegion2D GetImage()
		{
			TextureRegion2D result;
			try
			{
				result = GameConfig.Atlas.GetRegion("bear-trap1");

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

		/// <summary>
		/// The finite flag is ignored. The box is always 20 by 20 with its top-left at Position,
		/// and the int casts truncate toward zero, so 12.7 becomes 12.
		/// </summary>
		public Rectangle GetBounds(bool finite)
		{
			return new Rectangle((int)Position.X, (int)Position.Y, 20, 20);
		}


		#region Construction 
		public BearTrap(int handle, int x, int y, Game game)
		{
			try
			{
				this._game = game;
				this.EntityType = EntityType.BearTrap;
				this.Color = Color.White;
				// The collision grid is read only once here, so later tile changes do not alter
				// the trap's color.
				var renderer = game.Services.GetService<EntityRenderer>();

				var bearTrapPosition = new Vector2(x, y);
				var gridFlag = renderer.CollisionGrid.CollisionWorld.GetTileData(bearTrapPosition).Flag;
				// Flags 2, 3, 4 and 5 give alpha 75 out of 255. Every other flag keeps full
				// opacity.
				if (gridFlag > 1 && gridFlag < 6)
					this.Color = new Color(this.Color, 75);

				this.Scale = Vector2.One;
				this.Handle = handle;
				this.Depth = 0.95f;
				this.Rotation = 0;
				this.Name = "BearTrap";
				this.IsSelectable = false;
				this.Position = new Vector2(x, y);
				this.Offset = Vector2.Zero;
			}
			catch (System.Exception) { }
		}
		#endregion

		/// <summary>
		/// Only size is used, scaling both axes equally. The color argument is ignored.
		/// </summary>
		public void Update(byte size, byte color)
		{
			this.Scale = new Vector2(size, size);
		}

		/// <summary>
		/// Always returns false because the trap has a single frame, while the animated objects
		/// return true when their frame advances.
		/// </summary>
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
