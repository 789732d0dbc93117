/*
 * Runs each frame for player entities, turning input into tile-sized step requests and advancing
 * queued movement by walking, sliding or jumping. Process reads input with ProcessKeys, handles a
 * pending collision by snapping to the 20-unit grid and clearing queued movements, advances the
 * current movement through MovePlayer or JumpPlayer, and lets the account's own character request
 * the next step. UpdateVelocity picks the walk, slide or jump stepping from the animation state.
 * Jump progress lives in _jumpTime, one field shared by every entity this system processes, and
 * the layout's movement keys live in _keys, set in Initialize and replaceable by SetKeys.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Entities.Systems;
using MonoGame.Extended.Sprites;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Entities;
using Fenmevan.Entities.Components;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;
using System.Collections.Concurrent;
using System.Linq;
using static Fenmevan.Entities.Components.AnimationComponent;
using static Fenmevan.Utils.Const.Animations;

namespace Fenmevan.Entities.Systems.Update
{
    public class PlayerMovementSystem : EntityProcessingSystem
    {
        private ComponentMapper<PlayerComponent> _playerMapper;
        private ComponentMapper<AnimationComponent> _animationMapper;
        private ComponentMapper<CollisionComponent> _collisionMapper;
        private ComponentMapper<Transform2> _transformMapper;

        private Keys[] _keys;

        private Game _game;

        /// <summary>
        /// Seconds elapsed in the current jump; UpdateJump ends the jump once it reaches 0.8 and
        /// resets it to zero.
        /// </summary>
        private float _jumpTime;

        private object _lock = new object();

        /// <summary>
        /// Entities are selected by having all three listed components; Transform2 is read through
        /// its own mapper but is not part of the aspect.
        /// </summary>
        public PlayerMovementSystem(Game game)
            : base(Aspect.All(typeof(PlayerComponent), typeof(CollisionComponent), typeof(AnimationComponent)))
        {
            _game = game;
        }

        public override void Initialize(IComponentMapperService mapperService)
        {
            _playerMapper = mapperService.GetMapper<PlayerComponent>();
            _animationMapper = mapperService.GetMapper<AnimationComponent>();
            _collisionMapper = mapperService.GetMapper<CollisionComponent>();
            _transformMapper = mapperService.GetMapper<Transform2>();

            // _keys order is up, down, left, right, in every layout. ProcessKeys and CheckJump read
            // index 0 as up.
            if (GameConfig.KeyboardLayout == Keyboards.ZQSD)
                _keys = new[] { Keys.Z, Keys.S, Keys.Q, Keys.D };
            else
                _keys = new[] { Keys.W, Keys.S, Keys.A, Keys.D};
        }

        /// <summary>
        /// Order matters: a collision returns before any movement, a mounted jump or walk returns
        /// before new input is turned into a step, and only the account's own character issues
        /// steps. An exception is printed and swallowed, so the frame goes on to the next entity.
        /// </summary>
        public override void Process(GameTime gameTime, int entityId)
        {
            try
            {
                PlayerComponent player = _playerMapper.Get(entityId);
                AnimationComponent animation = _animationMapper.Get(entityId);
                CollisionComponent collision = _collisionMapper.Get(entityId);
                Transform2 transform = _transformMapper.Get(entityId);

                if (animation.State != AnimationState.None)
                    animation.Play(animation.GetAnimationState(), gameTime, transform);

                // KeyPress is stored before the collision check, so it is kept even on frames that
                // return early; UpdateWalk may later reset it to Idle in this same call.
                player.KeyPress = ProcessKeys(gameTime, transform, player, animation);

                if (player.Collision)
                {
                    animation.StopWalking();
                    player.Velocity = Vector2.Zero;
                    player.Collision = false;
                    player.IsMoving = false;
                    player.WalkTime = 0;
                    // Snaps to the nearest 20-unit grid point with Math.Round's default
                    // midpoint-to-even rule: X 47 gives 2.35, then 2, then 40; X 50 gives 2.5,
                    // then 2, then 40; X 30 gives 1.5, then 2, then 40.
                    player.Position = new Vector2((int)Math.Round(transform.Position.X / 20f) * 20, (int)Math.Round(transform.Position.Y / 20f) * 20);
                    player.Character.Velocity = Vector2.Zero;
                    // Dequeues the pending movements so the character does not resume walking
                    // after the collision.
                    foreach (Movement m in player.Movements)
                    {
                        player.Movements.TryDequeue(out Movement result);
                    }

                    return;
                }

                if (player.IsMoving)
                {
                    MovePlayer(gameTime, entityId);
                }

                // While mounted, a running jump takes over this frame, and CheckJump returns true
                // whenever the character is moving, so no new step is requested mid-walk.
                if (player.Character.Mount != MountIds.None)
                {
                    if (player.IsJumping)
                    {
                        JumpPlayer(gameTime, entityId);
                        return;
                    }
                    else
                    {
                        if (CheckJump(player, animation))
                            return;
                    }
                }

                // Other characters only play out their queued movements; only the account's own
                // handle turns input into new steps.
                if (WorldContent.Account.Instance.Player.Handle != player.Character.Handle)
                    return;

                // A held key adds a step only while fewer than two movements are queued;
                // UpdateWalk also clears KeyPress until the current step is nearly finished.
                if (player.KeyPress != Direction.Idle && player.Character.IsAlive && player.Movements.Count < 2)
                {
                    if (player.Character is Player playerC && playerC.Conditions.Has(8015))
                    {
                        // The seed advances to the next value drawn from a Random seeded with the
                        // old one, so the sequence can be reproduced from the starting seed.
                        playerC.RandomSeed = new Random(playerC.RandomSeed).Next();
                        player.Velocity = player.Direction * player.Speed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }

                    Vector2 deltaVector = player.KeyPress.ToVector();
                    // The target is one 20-unit tile from Character.Position along the key's
                    // direction vector; for a vector of (1,0) that is 20 units to the right.
                    player.Character.Move(player.Character.Position + deltaVector * 20f, deltaVector, true);

                    animation.Play(animation.GetAnimationState(), gameTime, transform);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message + "  " + e.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Returns Idle when there is no account player, when this character is not the account's
        /// player by name, or when CanMove is false. Keys are checked in the order
        /// CurrentPressedKeys gives them, and the last matching key wins; arrow keys work alongside
        /// the layout keys.
        /// </summary>
        private Direction ProcessKeys(GameTime gameTime, Transform2 transform, PlayerComponent player, AnimationComponent animation)
        {
            if (WorldContent.Account.Instance.Player == null)
                return Direction.Idle;

            Direction keyPress = Direction.Idle;

            if (player.Character.Name == WorldContent.Account.Instance.Player.Name && WorldContent.Account.Instance.Player.CanMove)
            {
                float elaspedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

                foreach (Keys k in InputManager.Instance.CurrentPressedKeys)
                {
                    if (k == _keys[0] || k == Keys.Up)
                        keyPress = Direction.North;
                    else if (k == _keys[1] || k == Keys.Down)
                        keyPress = Direction.South;
                    else if (k == _keys[2] || k == Keys.Left)
                        keyPress = Direction.West;
                    else if (k == _keys[3] || k == Keys.Right)
                        keyPress = Direction.East;
                }

                if (InputManager.Instance.GamePad != null)
                {
                    // A non-zero left d-pad overrides the keyboard and returns at once, always
                    // flagging a direction change.
                    var moveVector = InputManager.Instance.GamePad.LeftDPad;

                    if (moveVector != Vector2.Zero)
                    {
                        player.Character.DirectionUpdated = true;
                        return moveVector.ToDirection();
                    }
                }

                // Compares with the current facing taken from player.Direction, so a mismatch,
                // including one from releasing every key, flags DirectionUpdated.
                if (keyPress != player.Direction.ToDirection())
                    player.Character.DirectionUpdated = true;
            }

            return keyPress;
        }

        /// <summary>
        /// Returns false when not mounted; when mounted it returns IsMoving whether or not a jump
        /// started, which Process uses to skip new input during a walk.
        /// </summary>
        private bool CheckJump(PlayerComponent player, AnimationComponent animation)
        {
            if (player.Character.Mount != MountIds.None)
            {
                // A jump of the account's own character starts only if up (the first layout key or
                // the Up arrow) is held while a walk is already in progress.
                if (WorldContent.Account.Instance.Player.Handle == player.Character.Handle && InputManager.Instance.CurrentPressedKeys.Any(f => f == _keys[0] || f == Keys.Up))
                {
                    // A jump can't restart while one is running, and one can't start from standing
                    // still.
                    if (player.IsMoving && !player.IsJumping)
                    {
                        Animations animationsList = new Animations();
                        player.IsJumping = true;
                        // With the 80 per second squared pull in UpdateJump, an upward speed of 32
                        // peaks at 0.4 s, about 6.4 units high (32·0.4 − 40·0.16), and falls back
                        // to about zero at 0.8 s, when UpdateJump ends the jump.
                        player.JumpVelocity = new Vector2(0f, 32f);
                        animation.SetState(AnimationState.Jump);

                        // Each returned AnimationData becomes its own sprite entity, made through
                        // the EntityRenderer service with a fresh world handle.
                        AnimationData[] animations = animationsList.GetAnimations(47, player.Character, AnimationPatternId.SingleFollow);

                        EntityRenderer defaultRenderer = _game.Services.GetService<EntityRenderer>();

                        foreach (AnimationData a in animations)
                        {
                            int handle = WorldObject.GetHandle();

                            SpriteAnimation animat = new SpriteAnimation(handle, a, _game);
                            Entity entity = defaultRenderer.CreateInteresting(animat);
                        }
                    }
                }

                return player.IsMoving;
            }

            return false;
        }

        /// <summary>
        /// Next(1, 5) yields 1 to 4 inclusive, so only Direction values 1 through 4 come out, and
        /// the same seed always gives the same direction.
        /// </summary>
        public static Vector2 GetRandomDirection(int seed)
        {
            Random random = new Random(seed);
            Direction direction = (Direction)random.Next(1, 5);
            return direction.ToVector();
        }

        private void MovePlayer(GameTime gameTime, int entityId)
        {
            PlayerComponent player = _playerMapper.Get(entityId);
            AnimationComponent animation = _animationMapper.Get(entityId);
            CollisionComponent collision = _collisionMapper.Get(entityId);
            Transform2 transform = _transformMapper.Get(entityId);

            // An empty queue ends the walk and returns the state to Idle, unless the character is
            // dead.
            if (player.Movements.Count == 0 && animation.State != AnimationState.Dead)
            {
                player.Velocity = Vector2.Zero;
                animation.SetState(AnimationState.Idle);
                player.IsMoving = false;
                player.IsJumping = false;
                return;
            }

            // Walking, Lunge, Slide and Dead are kept; any other state, Idle or Jump among them,
            // becomes Walking so UpdateVelocity takes the walk path.
            if (animation.State != AnimationState.Dead && animation.State != AnimationState.Walking && animation.State != AnimationState.Lunge && animation.State != AnimationState.Slide)
                animation.SetState(AnimationState.Walking);

            UpdateVelocity(player, animation, collision, transform, gameTime);
            UpdatePlayerTransition(player, animation, transform, gameTime);
        }

        /// <summary>
        /// When the player is also moving, Process calls this after MovePlayer in the same frame,
        /// so the jump's vertical offset adds to the walk step; setting Jump here makes
        /// UpdateVelocity choose UpdateJump.
        /// </summary>
        private void JumpPlayer(GameTime gameTime, int entityId)
        {
            PlayerComponent player = _playerMapper.Get(entityId);
            AnimationComponent animation = _animationMapper.Get(entityId);
            CollisionComponent collision = _collisionMapper.Get(entityId);
            Transform2 transform = _transformMapper.Get(entityId);

            animation.SetState(AnimationState.Jump);

            UpdateVelocity(player, animation, collision, transform, gameTime);
            UpdatePlayerTransition(player, animation, transform, gameTime);
        }

        /// <summary>
        /// Uses the same up, down, left, right order as Initialize; later ProcessKeys and CheckJump
        /// calls read the new array.
        /// </summary>
        internal void SetKeys(Keyboards keyboard)
        {
            if (keyboard == Keyboards.ZQSD)
                _keys = new[] { Keys.Z, Keys.S, Keys.Q, Keys.D };
            else
                _keys = new[] { Keys.W, Keys.S, Keys.A, Keys.D };
        }

        private void UpdatePlayerTransition(PlayerComponent player, AnimationComponent animation, Transform2 transform, GameTime gameTime)
        {
            if (player.IsTransitioning)
            {
                TexturePackerRegion2D re = (TexturePackerRegion2D)animation.Sprite.TextureRegion;

                if(player.PreviousTile != 16 && player.Tile == 4)
                {
                    for (int i = 0; i < re.Regions2D.Length; i++)
                    {
                        // y is the offset into the current 20-unit tile along the moving axis: at
                        // X 40, Y 53, X is grid-aligned, so y is 13.
                        int y = transform.Position.X % 20f == 0 ? (int)transform.Position.Y % 20 : (int)transform.Position.X % 20;
                        // For y 13 the region's height is cut by 13 and the alpha below is 13/20 =
                        // 0.65, so the sprite fades as it moves across the tile.
                        animation.TransitionBounds = new Rectangle(re.Regions2D[i].Bounds.Location, new Point(re.Regions2D[i].Bounds.Size.X, re.Regions2D[i].Bounds.Size.Y - y));
                        animation.Sprite.Alpha = (y / 20f);
                    }
                }
            }
        }

        /// <summary>
        /// Dead, Idle and any other state leave position unchanged.
        /// </summary>
        private void UpdateVelocity(PlayerComponent player, AnimationComponent animation, CollisionComponent collision, Transform2 transform, GameTime gameTime)
        {
            if (animation.State == AnimationState.Walking || animation.State == AnimationState.Lunge)
                UpdateWalk(player, animation, collision, transform, gameTime);
            else if (animation.State == AnimationState.Slide)
                UpdateSlide(player, animation, collision, transform, gameTime);
            else if (animation.State == AnimationState.Jump)
                UpdateJump(player, animation, collision, transform, gameTime);
        }

        private void UpdateWalk(PlayerComponent player, AnimationComponent animation, CollisionComponent collision, Transform2 transform, GameTime gameTime)
        {
            float elaspedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            player.Velocity = Vector2.Zero;

            // With more than three movements queued, time runs Count − 1 times faster to catch up:
            // five queued gives four times speed.
            var ratio = 1;

            player.Movements.TryPeek(out Movement mov);

            float speed = mov.Speed;
            player.Direction = mov.Direction;

            if (player.Movements.Count > 3)
                ratio = player.Movements.Count - 1;

            Vector2 start = mov.StartPosition;
            Vector2 end = mov.EndPosition;

            player.WalkTime += elaspedTime * ratio;

            // Seconds per step; with a speed of 4 a step lasts 0.25 s, and after 0.1 s value is
            // 0.4, so the target sits 40% of the way from start to end.
            float speedInSeconde = 1f / speed;

            float count = player.Movements.Count;
            float value = Math.Min(player.WalkTime / speedInSeconde, count);

            Vector2 target = Vector2.Lerp(start, end, value);

            // OffsetPosition is added back because a jump shifts transform by that offset, so the
            // walk target stays on the ground path.
            player.Velocity += target - (transform.Position + player.Character.OffsetPosition);

            // Rounds each axis to the nearest half unit, midpoints away from zero: 1.3 becomes
            // 1.5, and 1.25 becomes 1.5 as well.
            player.Velocity = new Vector2((float)Math.Round(player.Velocity.X * 2, MidpointRounding.AwayFromZero) / 2, (float)Math.Round(player.Velocity.Y * 2, MidpointRounding.AwayFromZero) / 2);
            transform.Position += player.Velocity;

            player.Character.AbsolutePosition = transform.Position;

            // When a step completes, the finished movement is removed, and a direction change
            // snaps the transform to the next movement's start so turns stay on the grid.
            if (value >= 1 || animation.State == AnimationState.Dead)
            {
                if (animation.State == AnimationState.Dead)
                    player.Velocity = Vector2.Zero;

                player.Movements.TryDequeue(out Movement result);

                player.Direction = result.Direction;

                player.IsMoving = player.Movements.Count > 0;

                // Stop walking
                if (!player.IsMoving)
                {
                    animation.StopWalking();
                    player.Velocity = Vector2.Zero;
                }
                else
                {
                    player.Movements.TryPeek(out Movement cons);

                    if (cons.Direction != player.Direction)
                        transform.Position = cons.StartPosition;

                    if (!player.IsJumping)
                        cons.StartPosition = transform.Position;
                }

                player.WalkTime = 0;
            }

            // Clears KeyPress unless the step ends within about one more frame, so Process queues
            // the next step only near the end of the current one.
            if (player.WalkTime + elaspedTime < speedInSeconde && player.KeyPress != Direction.Idle)
                player.KeyPress = Direction.Idle;
        }

        private void UpdateSlide(PlayerComponent player, AnimationComponent animation, CollisionComponent collision, Transform2 transform, GameTime gameTime)
        {
            // Steps per frame scale with 1/fps, so the slide speed does not depend on frame rate:
            // 20/(0.25·fps) per frame is 80 units a second before the multiplier.
            double fps = 1 / gameTime.ElapsedGameTime.TotalSeconds;

            player.Velocity = Vector2.Zero;

            Vector2 multiplier = Vector2.One * 2;

            Vector2 deltaPlayer = (player.Character.Position - transform.Position);

            float deltaX = Math.Abs(transform.Position.X - player.Position.X);
            float deltaY = Math.Abs(transform.Position.Y - player.Position.Y);

            // On a diagonal the longer axis keeps the factor 2 and the shorter one is scaled by
            // the ratio: deltaX 40 and deltaY 20 give a multiplier of (2, 1).
            if (deltaX >= deltaY && deltaX != 0 && deltaY != 0)
            {
                multiplier.X = 2;
                multiplier.Y = (2 * deltaY / deltaX);
            }
            else if (deltaX != 0 && deltaY != 0)
            {
                multiplier.Y = 2;
                multiplier.X = (2 * deltaX / deltaY);
            }

            // The sign of each axis comes from Character.Position, while the axis ratios above
            // come from player.Position.
            if (deltaPlayer.X < 0)
                player.Velocity += new Vector2(20 / (float)(-0.25 * fps), 0);
            else if (deltaPlayer.X > 0)
                player.Velocity += new Vector2(20 / (float)(0.25 * fps), 0);

            if (deltaPlayer.Y < 0)
                player.Velocity += new Vector2(0, 20 / (float)(-0.25 * fps));
            else if (deltaPlayer.Y > 0)
                player.Velocity += new Vector2(0, 20 / (float)(0.25 * fps));

            transform.Position += player.Velocity * multiplier;

            player.Character.AbsolutePosition = transform.Position;

            float distance = (float)Extensions.DistanceTo(transform.Position, player.Position);
            bool done = false;

            // The slide ends on the first frame that the distance to player.Position grows, which
            // means the target was passed.
            if (distance > player.Distance)
                done = true;

            player.Distance = distance;

            if (done || animation.State == AnimationState.Dead)
            {
                if (animation.State == AnimationState.Dead)
                    player.Velocity = Vector2.Zero;

                player.Movements.TryDequeue(out Movement movement);

                if (player.Movements.IsEmpty)
                {
                    player.IsMoving = false;
                    animation.StopWalking();
                    collision.Character.Velocity = Vector2.Zero;
                    player.Velocity = Vector2.Zero;
                    player.Character.Velocity = Vector2.Zero;
                }
                else
                {
                    player.Movements.TryPeek(out Movement movement1);

                    player.Direction = movement1.Direction;
                    // The next slide aims at the end of the following queued movement, and its
                    // distance is measured afresh.
                    player.Position = movement1.EndPosition;
                    player.Distance = float.MaxValue;
                }
            }
        }

        private void UpdateJump(PlayerComponent player, AnimationComponent animation, CollisionComponent collision, Transform2 transform, GameTime gameTime)
        {
            float elaspedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            bool done = false;

            // The fixed pull lowers JumpVelocity.Y by 80 each second.
            float g = 80;

            Vector2 velocity = player.JumpVelocity * elaspedTime;
            player.JumpPosition += velocity;

            // The jump height is rounded to half units like the walk step; the change is added to
            // OffsetPosition and taken off the transform, lifting the sprite on screen.
            float newY = (float)Math.Round(player.JumpPosition.Y * 2, MidpointRounding.AwayFromZero) / 2;

            Vector2 diff = new Vector2(0, newY - player.Character.OffsetPosition.Y);

            player.Character.OffsetPosition += diff;
            transform.Position -= diff;

            player.JumpVelocity = new Vector2(player.JumpVelocity.X, player.JumpVelocity.Y - g * elaspedTime);

            // The check runs before the time is added, so the jump ends on the first frame after
            // _jumpTime passes 0.8.
            if (_jumpTime >= 0.8f)
                done = true;

            _jumpTime += elaspedTime;

            if (done || animation.State == AnimationState.Dead)
            {
                player.Character.OffsetPosition = Vector2.Zero;
                _jumpTime = 0f;
                player.JumpVelocity = Vector2.Zero;
                player.IsJumping = false;
            }
        }
    }
}
