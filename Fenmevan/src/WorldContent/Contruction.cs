/*
 * An on-screen construction indicator pinned near the bottom center of the camera view. The
 * constructor and every Update place it 5 units left of the map rectangle's center X and 70 above
 * its bottom. Frames construct1 to construct3 play back and forth every 100 ms until the given
 * duration has passed. The camera is taken from game services at construction, and Update relies
 * on that reference being set.
 */
using MonoGame.Extended.Entities;
using Microsoft.Xna.Framework;
using Fenmevan.Entities;
using Fenmevan.Utils.Const;
using MonoGame.Extended.TextureAtlases;

namespace Fenmevan.WorldContent
{
	public class Contruction : IInteresting, IAppearance, IHandle
	{
		#region privs
		private Game _game;
		private double _timeIteration = 0;
		private byte _iteration;
		/// <summary>
		/// _increase picks the ping-pong direction. _duration and _cumTime are both whole
		/// milliseconds.
		/// </summary>
		private bool _increase;
		private int _duration;
		private int _cumTime;
		private Camera _camera;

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
			// Unlike the placed objects, this lookup has no try/catch, so any exception from the
			// atlas reaches the caller.
			return GameConfig.Atlas.GetRegion("construct" + this._iteration.ToString());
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
		public Contruction(int handle, Game game, int duration)
		{
			try
			{
				this._game = game;
				this.EntityType = EntityType.ConstructHammer;
				this.Color = Color.White;
				this._iteration = 1;
				this._increase = true;
				this.Scale = Vector2.One;
				this.Handle = handle;
				this.Depth = 0.5f;
				this.Rotation = 0;
				this.Name = "Construct";
				this.IsSelectable = false;
				this.Offset = Vector2.Zero;
				this._duration = duration;
				this._camera = _game.Services.GetService<Camera>();
				this.Position = new Vector2(_camera.MapRectangle.Center.X - 5, _camera.MapRectangle.Bottom - 70);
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
			// The int cast drops fractions, so a 16.67 ms update adds only 16, and the duration is
			// reached slightly later than the true elapsed time.
			this._cumTime += (int)gameTime.ElapsedGameTime.TotalMilliseconds;
			this.Position = new Vector2(_camera.MapRectangle.Center.X - 5, _camera.MapRectangle.Bottom - 70);

			// Once past the duration, every call returns false and the frame stops changing, while
			// Position still follows the camera.
			if (_cumTime > this._duration)
			{
				return false;
			}
			else if (_timeIteration > 100)
			{
				_timeIteration = 0;
				// Starting from frame 1, the frames shown are 2, 3, 2, 1, 1, 2, 3, …. Reaching 4
				// jumps to 2 and turns downward, and reaching 0 jumps to 1 and turns upward, so
				// frame 1 is held for two steps.
				if (_increase)
				{
					this._iteration++;
					if (this._iteration == 4)
					{
						this._iteration = 2;
						_increase = false;
					}
					return true;
				}
				else
				{
					this._iteration--;
					if (this._iteration == 0)
					{
						this._iteration = 1;
						_increase = true;
					}
					return true;
				}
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
