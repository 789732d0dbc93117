/*
 * A placed bomb world object that steps through atlas frames bomb1 to bomb6. Update adds elapsed
 * game time and advances the frame number every half second. GetImage builds the region name from
 * that number. The constructor dims the bomb on collision tiles flagged 2 to 5, in the same way as
 * the other placed objects.
 */
using MonoGame.Extended.Entities;
using Microsoft.Xna.Framework;
using Fenmevan.Entities;
using Fenmevan.Utils.Const;
using MonoGame.Extended.TextureAtlases;

namespace Fenmevan.WorldContent
{
	class Bomb : IInteresting, IAppearance, IHandle
	{
		#region privs
		private Game _game;
		/// <summary>
		/// Holds the milliseconds since the last frame step. _iteration is the number appended to
		/// "bomb" and starts at 1.
		/// </summary>
		private double _timeIteration = 0;
		private byte _iteration;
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

		public TextureRegion2D GetImage()
		{
			TextureRegion2D result;
			try
			{
				// Any exception from the lookup, for a frame name or otherwise, is caught and
				// returned as null.
				result = GameConfig.Atlas.GetRegion("bomb" + this._iteration.ToString());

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
		public Bomb(int handle, int x, int y, Game game)
		{
			try
			{
				this._game = game;
				this.EntityType = EntityType.Bomb;
				this.Color = Color.White;
				var renderer = game.Services.GetService<EntityRenderer>();

				var bombPosition = new Vector2(x, y);
				var gridFlag = renderer.CollisionGrid.CollisionWorld.GetTileData(bombPosition).Flag;
				if (gridFlag > 1 && gridFlag < 6)
					this.Color = new Color(this.Color, 75);

				// The frame starts at 1, so the first image drawn is bomb1.
				this._iteration = 1;
				this.Scale = Vector2.One;
				this.Handle = handle;
				this.Depth = 0.95f;
				this.Rotation = 0;
				this.Name = "Bomb";
				this.IsSelectable = false;
				this.Position = new Vector2(x, y);
				this.Offset = Vector2.Zero;
			}
			catch (System.Exception) { }
		}
		#endregion

		public void Update(byte size, byte color)
		{
			this.Scale = new Vector2(size, size);
		}

		public bool Update(GameTime gameTime)
		{
			this._timeIteration += gameTime.ElapsedGameTime.TotalMilliseconds;
			// More than 500 ms must pass, and any excess is dropped when the counter resets. With
			// 16.7 ms updates, 29 updates give 484 ms and 30 give 501 ms, so a step comes every 30
			// updates.
			if (_timeIteration > 500)
			{
				_timeIteration = 0;
				this._iteration++;
				// The frame stops at 6, but true is still returned every 500 ms after that even
				// though the image no longer changes.
				if (this._iteration > 6)
					this._iteration = 6;

				return true;
			}
			
			return false;
		}

		#region IActions
		public void HandleClick()
		{

		}
		#endregion
	}
}
