/*
 * Drives a character's body sprite. The constructor and ResetSprite choose a sprite sheet factory
 * from the entity type and appearance, while the current state and facing are read from the
 * character itself rather than stored here. Each frame the caller passes an animation name,
 * normally from GetAnimationState, to Play, which starts that animation and advances the sprite.
 * Appearing and Shake keep their own millisecond counters and fall back to Idle when done. Shake
 * must be called to enter the shaking state, because it records the position that Play jitters
 * around and then restores.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Animations;
using MonoGame.Extended.Animations.SpriteSheets;
 

using Fenmevan.Database;


using Fenmevan.Entities.Helpers;
using Fenmevan.Network;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;

namespace Fenmevan.Entities.Components
{
    public class AnimationComponent
    {
        public enum AnimationState
        {
            None,
            Appearing,
            Idle,
            Walking,
            Attacking,
            Dead,
            Lunge,
            Flash,
            PumpUp,
            Punch,
            Slide,
            FlashVisible,
            Jump,
            Shake
        }

        /// <summary>
        /// Milliseconds spent in Appearing; set back to 0 when that state ends so the next
        /// appearance starts fresh.
        /// </summary>
        private int _timer;
        private Game _game;
        /// <summary>
        /// Milliseconds spent shaking; zeroed only by Shake, not when Play ends the shake.
        /// </summary>
        private int _shakeTime;
        /// <summary>
        /// Position captured by Shake after pending movements are applied; Play offsets around it
        /// and restores it at the end.
        /// </summary>
        private Vector2 _originPosition;


        public AnimatedSprite Sprite { get; internal set; }
        public Rectangle TransitionBounds { get; set; }
        public ICharacter Character { get; set; }

        public Vector2 Direction
        {
            get { return Character.Direction; }
        }
        /// <summary>
        /// The state lives on the character, so any SetAnimation call elsewhere changes what this
        /// returns and what Play does next.
        /// </summary>
        public AnimationState State
        {
            get { return Character.Animation; }
        }

        public int Tile { get; internal set; }

        /// <summary>
        /// Players, and NPCs with a HeroAppearance, use the player sheet. Boss, FriendlyMonster and
        /// RealmBoss use the boss sheet, and every other type uses the enemy sheet, which casts the
        /// appearance to CharacterAppearance. Each loader gets the reciprocal of Speed, so a speed
        /// of 4 passes 0.25.
        /// </summary>
        public AnimationComponent(Game game, ICharacter character)
        {
            Character = character;
            _game = game;
            SpriteSheetAnimationFactory spriteSheetAnimationFactory = null;
            if (character.EntityType == Const.EntityType.Player || (character.EntityType == Const.EntityType.NPC && Character.Appearance is HeroAppearance))
                spriteSheetAnimationFactory = AnimationHelper.LoadPlayerAnimation(game, (HeroAppearance)character.Appearance, 1f / character.Speed);
            else if (character.EntityType == Const.EntityType.Boss || character.EntityType == Const.EntityType.FriendlyMonster || character.EntityType == Const.EntityType.RealmBoss)
                spriteSheetAnimationFactory = AnimationHelper.LoadBossAnimation(game, (CharacterAppearance)character.Appearance, 1f / character.Speed);
            else
                spriteSheetAnimationFactory = AnimationHelper.LoadEnemyAnimation(game, (CharacterAppearance)character.Appearance, 1f / character.Speed);

            Sprite = new AnimatedSprite(spriteSheetAnimationFactory);



            Sprite.Origin = Vector2.Zero; // the top-left corner of the sprite
            // The starting state follows IsAlive, so a character that is already dead starts on
            // the dead animation.
            if (Character.IsAlive)
                Character.SetAnimation(AnimationState.Idle);
            else
                character.SetAnimation(AnimationState.Dead);
        }

        /// <summary>
        /// Rebuilds the sprite from the character's current appearance and speed, using the same
        /// choice as the constructor. It then re-applies the current state so the new sprite starts
        /// in it, with None turned into Idle. Does nothing when Character is null.
        /// </summary>
        public void ResetSprite()
        {
            SpriteSheetAnimationFactory spriteSheetAnimationFactory = null;
            if (Character != null)
            {
                   if (Character.EntityType == Const.EntityType.Player || (Character.EntityType == Const.EntityType.NPC && Character.Appearance is HeroAppearance))
                    spriteSheetAnimationFactory = AnimationHelper.LoadPlayerAnimation(_game, (HeroAppearance)Character.Appearance, 1f / Character.Speed);
                else if (Character.EntityType == Const.EntityType.Boss || Character.EntityType == Const.EntityType.FriendlyMonster || Character.EntityType == Const.EntityType.RealmBoss)
                    spriteSheetAnimationFactory = AnimationHelper.LoadBossAnimation(_game, (CharacterAppearance)Character.Appearance, 1f / Character.Speed);
                else
                    spriteSheetAnimationFactory = AnimationHelper.LoadEnemyAnimation(_game, (CharacterAppearance)Character.Appearance, 1f / Character.Speed);
                Sprite = new AnimatedSprite(spriteSheetAnimationFactory);

                Sprite.Origin = Vector2.Zero; // the top-left corner of the sprite
                if(State != AnimationState.None)
                { Character.SetAnimation(State); } else
                {
                    Character.SetAnimation(AnimationState.Idle);


                }


            }



        }

        /// <summary>
        /// Dead is left alone, so stopping movement does not put a dead character back on its idle
        /// animation.
        /// </summary>
        public void StopWalking()
        {
            if (!(Character.Animation == AnimationState.Dead))
                Character.SetAnimation(AnimationState.Idle);

        }

        public void StartWalking()
        {
            Character.SetAnimation(AnimationState.Walking);

        }

        /// <summary>
        /// Maps the state and facing to an animation name. X is tested before Y, so a direction of
        /// (-1, 1) gives the west name. A facing with no component exactly ±1, such as (0, 0),
        /// falls through to idleSouth, as do states with no case here (None, Shake, Jump).
        /// </summary>
        public string GetAnimationState()
        {

            switch (State)
            {
                case AnimationState.Attacking:
                    return "idleSouth";
                case AnimationState.Dead:
                    return "dead";
                case AnimationState.Idle:
                    if (Direction.X == -1)
                        return "idleWest";
                    if (Direction.X == 1)
                        return "idleEast";
                    if (Direction.Y == -1)
                        return "idleNorth";
                    if (Direction.Y == 1)
                        return "idleSouth";
                    break;
                case AnimationState.Appearing:
                    return "appearing";
                case AnimationState.Walking:
                    if (Direction.X == -1)
                        return "walkWest";
                    if (Direction.X == 1)
                        return "walkEast";
                    if (Direction.Y == -1)
                        return "walkNorth";
                    if (Direction.Y == 1)
                        return "walkSouth";
                    break;

                // Lunge and Slide have no frames of their own and reuse the idle names for each
                // facing.
                case AnimationState.Lunge:
                    if (Direction.X == -1)
                        return "idleWest"; //Lunge
                    if (Direction.X == 1)
                        return "idleEast";//Lunge
                    if (Direction.Y == -1)
                        return "idleNorth";//Lunge
                    if (Direction.Y == 1)
                        return "idleSouth";//Lunge
                    break;
                case AnimationState.Slide:
                    if (Direction.X == -1)
                        return "idleWest"; //Slide
                    if (Direction.X == 1)
                        return "idleEast";//Slide
                    if (Direction.Y == -1)
                        return "idleNorth";//Slide
                    if (Direction.Y == 1)
                        return "idleSouth";//Slide
                    break;
                case AnimationState.Flash:
                    if (Direction.X == -1)
                        return "flashWest";
                    if (Direction.X == 1)
                        return "flashEast";
                    if (Direction.Y == -1)
                        return "flashNorth";
                    if (Direction.Y == 1)
                        return "flashSouth";
                    break;
                case AnimationState.FlashVisible:

                    if (Direction.X == -1)
                        return "flashVisWest";
                    if (Direction.X == 1)
                        return "flashVisEast";
                    if (Direction.Y == -1)
                        return "flashVisNorth";
                    if (Direction.Y == 1)
                        return "flashVisSouth";
                    break;
                case AnimationState.PumpUp:
                    if (Direction.X == -1)
                        return "pumpWest";
                    if (Direction.X == 1)
                        return "pumpEast";
                    if (Direction.Y == -1)
                        return "pumpNorth";
                    if (Direction.Y == 1)
                        return "pumpSouth";
                    break;
                case AnimationState.Punch:
                    if (Direction.X == -1)
                        return "punchWest";
                    if (Direction.X == 1)
                        return "punchEast";
                    if (Direction.Y == -1)
                        return "punchNorth";
                    if (Direction.Y == 1)
                        return "punchSouth";
                    break;


            }

            return "idleSouth";

        }

        /// <summary>
        /// World-space center of the current frame: half the texture region size added to the
        /// entity's transform position. Example: a 32×40 region gives (16, 20); because Y equals 20
        /// it drops to 0, so the result is the transform position plus (16, 0).
        /// </summary>
        public Vector2 GetCenter()
        {
            Vector2 center = new Vector2(Sprite.TextureRegion.Size.Width / 2f, Sprite.TextureRegion.Size.Height / 2f);
            if (center.Y == 20)

            {
                center.Y -= 20;

            }
            var t = Character.Entity.Get<MonoGame.Extended.Transform2>();
            return t.Position + center;
        }

        internal void SetState(AnimationState state)
        {
            Character.SetAnimation(state);
        }

        /// <summary>
        /// Called each frame. Walking, Idle, Dead, Slide and Lunge just play animationName.
        /// Appearing ignores it and plays GetAnimationState's name instead. Flash, PumpUp, Punch
        /// and FlashVisible play once and return to Idle through OnSpecialComplete. States with no
        /// branch (None, Attacking, Jump) return before Sprite.Update, so the sprite is not
        /// advanced.
        /// </summary>
        public void Play(string animationName, GameTime gameTime, MonoGame.Extended.Transform2 transform)
        {
            
            if (State == AnimationState.Walking)
                Sprite.Play(animationName);
            else if (State == AnimationState.Idle)
                Sprite.Play(animationName);
            else if (State == AnimationState.Appearing)
            {
                // Elapsed frame time accumulates until it passes 500 ms; then the state switches
                // to Idle and the counter is reset.
                if (_timer > 500)
                {
                    _timer = 0;
                    Character.SetAnimation(AnimationState.Idle);

                }
                else
                    _timer += gameTime.ElapsedGameTime.Milliseconds;
                Sprite.Play(GetAnimationState());
            }
            else if (State == AnimationState.Dead)
                Sprite.Play(animationName);
            else if (State == AnimationState.Flash || State == AnimationState.PumpUp || State == AnimationState.Punch || State == AnimationState.FlashVisible)
                Sprite.Play(animationName, () => OnSpecialComplete());

            else if (State == AnimationState.Slide)
                Sprite.Play(animationName);
            else if (State == AnimationState.Lunge)
                Sprite.Play(animationName);
            else if (State == AnimationState.Shake)
            {
                // The shake lasts until just over one second of frame time has accumulated. It
                // then ends in Idle with the transform put back at the recorded origin.
                if (_shakeTime > 1000)
                {
                    Character.SetAnimation(AnimationState.Idle);
                    transform.Position = _originPosition;
                }
                else
                {
                    // Each frame picks a fresh point around the origin with GetRandom(2), then
                    // snaps it to the half-pixel grid: round(x*2)/2 turns 10.3 into 10.5 and 10.2
                    // into 10.0.
                    transform.Position = _originPosition.GetRandom(2);
                    transform.Position = new Vector2((float)Math.Round((transform.Position.X * 2f), MidpointRounding.AwayFromZero) / 2f,(float) Math.Round((transform.Position.Y * 2f), MidpointRounding.AwayFromZero) / 2f);
                    _shakeTime += gameTime.ElapsedGameTime.Milliseconds;
                }          

            }
            else
                return;

   
            // Reached by every handled state, including Shake. Shake plays nothing new, so this
            // only advances whatever animation the sprite already had.
            Sprite.Update(gameTime);


          

        }

        private void OnSpecialComplete()
        {
            Character.SetAnimation(AnimationState.Idle);
        }

        /// <summary>
        /// Enters the shake. It zeroes the counter and drops walking, then applies each queued
        /// movement's end position at once so the shake starts where the character would have ended
        /// up. The last dequeued movement wins and is also written to AbsolutePosition, and that
        /// position becomes the origin Play jitters around.
        /// </summary>
        internal void Shake()
        {
            _shakeTime = 0;
            StopWalking();
            Character.SetAnimation(AnimationState.Shake);
            MonoGame.Extended.Transform2 t = Character.Entity.Get<MonoGame.Extended.Transform2>();

            foreach (Movement movement in Character.Movements)
            {
                Movement m;
                Character.Movements.TryDequeue(out m);
                t.Position = m.EndPosition;
                Character.AbsolutePosition = t.Position;
            
            }
            if (t != null) _originPosition = t.Position;



        }
    }
}
