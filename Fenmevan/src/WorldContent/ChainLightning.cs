/*
 * A chain lightning world object that loops endlessly through atlas frames electricity1 to
 * electricity3, changing frame roughly every 20 ms. It also gives off light. Like the other placed
 * objects, it takes its collision tile's flag at construction and is dimmed on flags 2 to 5.
 */
using MonoGame.Extended.Entities;
using Microsoft.Xna.Framework;
using Fenmevan.Entities;
using Fenmevan.Utils.Const;
using MonoGame.Extended.TextureAtlases;

namespace Fenmevan.WorldContent
{
	class ChainLightning : IInteresting, IAppearance, IHandle
	{
		#region privs
		private Game _game;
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
				result = GameConfig.Atlas.GetRegion("electricity" + this._iteration.ToString());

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
		public ChainLightning(int handle, int x, int y, Game game)
		{
			try
			{
				this._game = game;
				this.EntityType = EntityType.ChainLightning;
				this.Color = Color.White;
				var renderer = game.Services.GetService<EntityRenderer>();

				var chainLightningPosition = new Vector2(x, y);
				var gridFlag = renderer.CollisionGrid.CollisionWorld.GetTileData(chainLightningPosition).Flag;
				if (gridFlag > 1 && gridFlag < 6)
					this.Color = new Color(this.Color, 75);

				this._iteration = 1;
				this.Scale = Vector2.One;
				this.Handle = handle;
				// Depth 0.99 and LightRadius 20 differ from BearTrap and Bomb, which use depth
				// 0.95 and leave LightRadius at 0.
				this.Depth = 0.99f;
				this.Rotation = 0;
				this.LightRadius = 20;
				this.Name = "ChainLightning";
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
			// A step needs more than 20 ms. At 60 updates per second, each 16.7 ms long, a step
			// happens every second update, about 33 ms apart.
			if (_timeIteration > 20)
			{
				_timeIteration = 0;
				this._iteration++;
				// The frames cycle 1, 2, 3, 1, … without end, because reaching 4 wraps back to 1.
				// Only electricity1 to electricity3 are ever requested.
				if (this._iteration == 4)
					this._iteration = 1;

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
