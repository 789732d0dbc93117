/*
 * A frame-by-frame sprite animation that shows atlas regions named Name1 to NameN. It can loop,
 * start late, rotate, move, play in reverse or spawn a follow-up animation when it ends. Position
 * and rotation are read through delegates, so the sprite tracks whatever supplies them. Update
 * drives everything: it waits out StartDelay, then advances one frame each time more than
 * _duration ms have built up, and at the end sets CanDestroy. GetImage draws whichever frame index
 * Update last left behind.
 */
using System;
using MonoGame.Extended.Entities;
using System.Collections.Generic;
using Fenmevan.Entities;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using static Fenmevan.Utils.Const.Animations;
using Microsoft.Xna.Framework;
using MonoGame.Extended.TextureAtlases;

namespace Fenmevan.WorldContent
{
	public class SpriteAnimation : IInteresting, IAppearance, IHandle
	{
		#region privs
		private Game _game;
		private int _animationIndex;
		private int _duration;
		/// <summary>
		/// Adds up elapsed game time. It is reset after each frame step and once the start delay
		/// ends.
		/// </summary>
		private TimeSpan _time;
		private int _frames;
		private PositionDelegate _positionDelegate;
		private RotationDelegate _rotationDelegate;
		private bool _isRotating;
		private bool _isMoving;
		private AnimationData _anim;
		private int _loopIndex;
		private int _rotationIndex;
		#endregion
		#region IInteresting
		/// <summary>
		/// Image Name
		/// </summary>
		public string Name { get; set; }
		public int Handle { get; set; }
		public ICharacter Parent { get; set; }
		/// <summary>
		/// The setter discards values, so Position always comes from the current delegate.
		/// </summary>
		public Vector2 Position { get { return _positionDelegate.Invoke(); } set { } }
		public byte Z { get; set; }
		public Color Color { get; set; }
		public float Depth { get; set; }
		/// <summary>
		/// Setting Rotation has no effect. DoRotate changes the result by replacing the delegate
		/// instead.
		/// </summary>
		public float Rotation { get { return _rotationDelegate.Invoke(); } set { } }
		public Vector2 Scale { get; set; }
		public Entity Entity { get; set; }
		public EntityType EntityType { get; set; }
		public bool IsSelectable { get; }
		public int LoopCount { get; set; }
		public Vector2 Offset { get; set; }
		public int StartDelay { get; set; }
		public float RotationOffset { get; set; }
		public short Id { get; set; }
		public bool CanDestroy { get; set; }
		public int LightRadius { get; set; }
		#endregion
		#region Construction 
		/// <param name="loopCount">0: Play once, 1: Play twice, etc...</param>
		public SpriteAnimation(int handle, ICharacter character, Func<Vector2> getPosition, Func<float> getRotation, Color color, float scale, Game game, string animationName, int duration, int loopCount, int frames)
		{
			try
			{
				this._game = game;
				// This constructor makes an empty AnimationData, so Update and GetImage, which
				// read _anim, find an object.
				this._anim = new AnimationData();
				this._duration = duration;
				this._animationIndex = 1;
				this._frames = frames;
				this.EntityType = EntityType.SpriteAnimation;
				this.Parent = character;
				this.Color = color;
				this.Name = animationName;
				this.Scale = new Vector2(scale, scale);
				this.Handle = handle;
				this.Depth = 0.6f;
				this.IsSelectable = false;

				this._rotationDelegate = new RotationDelegate(getRotation.Invoke);
				this._positionDelegate = new PositionDelegate(getPosition.Invoke);

				this.LoopCount = loopCount;
				this.Offset = Vector2.Zero;
			}
			catch (Exception) { }
		}

		public SpriteAnimation(int handle, AnimationData data, Game game)
		{
			try
			{
				this._anim = data;
				this._game = game;
				this._duration = data.Duration;
				this._animationIndex = 1;
				this._frames = data.Frames;
				this.Parent = data.Character;
				this.LoopCount = data.LoopCount;
				this.Id = data.Id;
				this.EntityType = EntityType.SpriteAnimation;
				this.Color = data.Color;
				this.Name = data.Name;
				this.Scale = data.Scale;
				this.Handle = handle;
				this.Depth = data.Depth;
				this.StartDelay = data.StartDelay;
				this.IsSelectable = false;
				this.LightRadius = data.LightRadius;

				this.Offset = data.PositionOffset;
				this.RotationOffset = data.RotationOffset;
				this._rotationDelegate = new RotationDelegate(data.Rotation.Invoke);
				this._positionDelegate = new PositionDelegate(data.Position.Invoke);
				this._isMoving = data.DoesMove;
				this._isRotating = data.DoesRotate;
				// Raising Terminate on the data runs OnTerminate for this animation.
				data.Terminate += (s, e) => OnTerminate();
			}

			catch (Exception) { }
		}
		#endregion
		/// <summary>
		/// Pushing _time 60 s ahead makes the next Update treat the frame timer as expired when
		/// _duration is below 60 s. Setting _loopIndex to LoopCount stops any further restarts, so
		/// the animation ends after its last frame. If a StartDelay is still pending, the jump only
		/// ends that delay.
		/// </summary>
		private void OnTerminate()
		{
			_time = _time.Add(TimeSpan.FromSeconds(60));
			_loopIndex = LoopCount;
		}

		/// <summary>
		/// The new character's Entity is first written onto the previously stored character, and
		/// only then is the reference replaced.
		/// </summary>
		public void ResetEntity(ICharacter character)
		{
			if (_anim == null)
				return;
			_anim.Character.Entity = character.Entity;
			_anim.Character = character;
		}

		public void Update(byte size, byte color)
		{
			this.Scale = new Vector2(size, size);
			// color indexes SplatColors.ColorList, which has five entries, so it must be 0 to 4 or
			// the List indexer throws.
			this.Color = SplatColors.ColorList[color];
		}

		public bool Update(GameTime gameTime)
		{
			if (_anim.NeedsRefresh)
				Refresh();
			_time = _time.Add(gameTime.ElapsedGameTime);
			// The first Update after the delay has run only clears StartDelay and restarts the
			// timer, so the first frame interval is counted from that point.
			if (StartDelay > 0 && _time.TotalMilliseconds < StartDelay)
				return false;
			else if (StartDelay > 0)
			{
				StartDelay = 0;
				_time = new TimeSpan();
				return false;
			}
			else if (_time.TotalMilliseconds > _duration)
			{
				_animationIndex++;
				if (_isRotating)
					Rotation = DoRotate();
				if (_isMoving)
					_anim.DoMove();
				// Example with 3 frames and LoopCount 1: indices 1, 2, 3, then 4 wraps to 1 with
				// _loopIndex 1, then 2, 3. The next 4 ends the animation, giving two passes.
				if (_loopIndex < LoopCount && _animationIndex > _frames)
				{
					_animationIndex = 1;
					_loopIndex++;
				}
				else if (_animationIndex > _frames)
				{
					// After the last frame, any configured follow-up is spawned, CanDestroy is
					// set, and false is returned without resetting _time.
					if (_anim != null && _anim.NextAnimation != AnimationIDs.None)
						CrateNextAnimation();
					CanDestroy = true;
					var renderer = _game.Services.GetService<EntityRenderer>();
					return false;
				}
				_time = TimeSpan.Zero;
				return true;
			}
			else
				return false;
		}

		private void Refresh()
		{
			this.Scale = _anim.Scale;
		}

		private void CrateNextAnimation()
		{
			var animations = new Animations();
			short animationIndex = (short)_anim.NextAnimation;
			AnimationData[] nextAnim = new AnimationData[0];
			// eye-beam follow-ups aim at a tile. The name becomes the next animation's enum name
			// and the pattern becomes Target9. The pixel position is divided by 20 and rounded, so
			// (205, 398) becomes (10, 20), and Math.Round sends halves to the even number. These
			// changes are written into the shared _anim.
			if (_anim.Name == "eye-beam")
			{
				_anim.Name = ((AnimationIDs)animationIndex).ToString();
				_anim.Pattern = AnimationPatternId.Target9;
				var temp = _anim.Position.Invoke() / 20f;
				var pos = new Position((int)Math.Round(temp.X, 0), (int)Math.Round(temp.Y, 0), 0);
				nextAnim = animations.GetAnimations(animationIndex, pos, this._anim.Pattern);
			}
			else
			{
				nextAnim = animations.GetAnimations(animationIndex, Parent, this._anim.Pattern);
			}

			// Each returned AnimationData becomes its own SpriteAnimation with a fresh handle and
			// is registered through the renderer.
			foreach (var anim in nextAnim)
			{
				var handle = WorldObject.GetHandle();
				SpriteAnimation item = new SpriteAnimation(handle, anim, _game);
				var renderer = _game.Services.GetService<EntityRenderer>();
				var entity = renderer.CreateInteresting(item);
			}
		}

		internal float DoRotate()
		{
			// Each call adds another PI/8 to the offset, so calls 0, 1 and 4 give offset,
			// offset+PI/8 and offset+PI/2. The result is captured in a constant delegate, so
			// Rotation keeps returning it.
			var rotation = RotationOffset + (MathHelper.PiOver2 * (_rotationIndex / 4.0f));
			_rotationIndex++;
			_rotationDelegate = new RotationDelegate(() => rotation);
			return rotation;
		}

		public class SplatColors
		{
			public static List<Color> ColorList = new List<Color>
			{
				new Color(122, 000, 000),
				new Color(052, 201, 056),
				new Color(187, 255, 243),
				Color.Blue,
				Color.Green
			};
			public SplatColors() { }
		}
		#region IActions
		public MonoGame.Extended.TextureAtlases.TextureRegion2D GetImage()
		{
			// Nothing is drawn while the start delay runs. HoldFrame uses the bare Name with no
			// number. With IsReverse and 5 frames, index 1 shows Name5 and index 5 shows Name1.
			if (StartDelay > 0 || _anim == null)
				return null;
			else if (_anim.HoldFrame)
				return GameConfig.Atlas.GetRegion(Name);
			else if (_anim.IsReverse)
				return GameConfig.Atlas.GetRegion(Name + (_frames - _animationIndex + 1).ToString());
			else
				return GameConfig.Atlas.GetRegion(Name + _animationIndex.ToString());
		}

		public Vector2 GetPosition()
		{
			// Adding (10, 10) gives the center of the 20 by 20 box that GetBounds places at
			// Position.
			return this.Position + new Vector2(10, 10);
		}

		public MonoGame.Extended.TextureAtlases.TextureRegion2D GetRegion(int index)
		{
			return GameConfig.Atlas.GetRegion(index);
		}

		public Rectangle GetBounds(bool finite)
		{
			return new Rectangle((int)Position.X, (int)Position.Y, 20, 20);
		}

		public void HandleClick()
		{

		}
		#endregion
	}
}
