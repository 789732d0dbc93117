/*
 * Animates one attack effect that travels from an attacker toward a target entity. The component
 * is itself a Transform2, so its Position, Rotation and Scale are what gets drawn, and it steps
 * through an array of attack animations one index at a time. Play is called each frame and
 * classifies the current entry. Range and Magic entries move toward the target's center and
 * advance once they arrive. Melee and Direct entries sit on the target's center and advance when
 * their sprite animation completes, while a None entry clears IsAttacking.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Animations;
using MonoGame.Extended.Entities;


using Fenmevan.Entities.Components;
using Fenmevan.Utils;
using System;

using Fenmevan.Utils.Const;

namespace Fenmevan.Entities.Components
{
    public class AttackComponent : MonoGame.Extended.Transform2
    {
        /// <summary>
        /// Index into Animations, advanced by UpdatePostion for projectile entries and by
        /// AnimationComplete for melee and direct entries.
        /// </summary>
        private byte _animationIndex;
        private AttackType _attackType;
        public AnimatedSprite Sprite { get; }



        public Vector2 StartPosition { get; }

        public bool IsAttacking { get; internal set; }
        public Entity Target { get; }
        public Color Color { get; internal set; }
        public AttackAnimation[] Animations { get; }
        public Vector2 Offset { get; set; }
        public float LightRadius { get; internal set; }

        /// <summary>
        /// Rotation is fixed from the first animation: 0 for Melee, otherwise atan2 of start minus
        /// target plus π, which points from the start toward the target. Example: a target 160 px
        /// to the right gives dx = -160 and dy = 0, so atan2 is π, and π plus π is 2π, the same as
        /// 0 (facing right).
        /// </summary>
        public AttackComponent(Entity target, Vector2 startPos, AnimatedSprite sprite, AttackAnimation[] animations)
        {

            this.Target = target;
            this.StartPosition = startPos;
            this.Animations = animations;
            this.Position = startPos;
            this.Sprite = sprite;



            Vector2 targetPosition = target.Get<AnimationComponent>().GetCenter();
            this.Offset = new Vector2(0, 0);
            AttackType attackType = GetAttackType(animations[0]);
            if (attackType == Const.AttackType.Melee)
                Rotation = 0;
            else
            {
                float dx = StartPosition.X - targetPosition.X;
                float dy = StartPosition.Y - targetPosition.Y;
                Rotation = (float)Math.Atan2(dy, dx) + MathHelper.Pi;
            }

            IsAttacking = true;
            _animationIndex = 0;


        }

       


        /// <summary>
        /// Per-frame step. Color, scale and light are refreshed from the current entry before the
        /// None check. The entry's enum name is used as the animation name in the attack sheet. If
        /// the target no longer has an AnimationComponent, the attack ends.
        /// </summary>
        public void Play(GameTime gameTime)
        {
            _attackType = GetAttackType(Animations[_animationIndex]);
            SetColor(Animations[_animationIndex]);
            SetSize(Animations[_animationIndex]);
            SetLight(Animations[_animationIndex]);
            if (_attackType == AttackType.None)
            {
                IsAttacking = false;
                return;
            }



            var animation = Sprite.Play(Animations[_animationIndex].ToString(), AnimationComplete);
            Sprite.Update(gameTime);

            AnimationComponent animComp = Target.Get<AnimationComponent>();
            if(animComp == null)
            {
                IsAttacking = false;
                return;


            }
            Vector2 targetPosition = animComp.GetCenter();

            if (_attackType == AttackType.Magic || _attackType == AttackType.Range)
            {
                UpdatePostion(gameTime, targetPosition);
            }
            else if (_attackType == AttackType.Melee)
            {
                // Melee and Direct are handled the same way, with rotation zeroed so the effect
                // draws unrotated on the target.
                this.Rotation = 0f;
                UpdateMeleeAttack(gameTime, targetPosition);

            }
            else if (_attackType == AttackType.Direct)
            {
                this.Rotation = 0f;
                UpdateMeleeAttack(gameTime, targetPosition);
            }
            else //somehow didn't get a valid attack type

                IsAttacking = false;



        }

        
        /// <summary>
        /// Rock draws in gray; every other entry resets the color to white.
        /// </summary>
        private void SetColor(AttackAnimation attackAnimation)
        {
            if (attackAnimation == Const.AttackAnimation.Rock)
                Color = Microsoft.Xna.Framework.Color.Gray;
            else
                Color = Microsoft.Xna.Framework.Color.White;
        }

        /// <summary>
        /// Only BoltExplosion changes the scale, doubling it; other entries leave Scale as an
        /// earlier entry set it.
        /// </summary>
        public void SetSize(AttackAnimation attackAnimation)
        {
            if (attackAnimation == Const.AttackAnimation.BoltExplosion)
            {
                Scale = new Vector2(2, 2);
            }
        }
        /// <summary>
        /// The listed glowing animations set an 80-unit light radius, and Fireball falls through to
        /// the same assignment. Other entries keep the current value, which starts at 0.
        /// </summary>
        public void SetLight(AttackAnimation attackAnimation)
        {
            switch(attackAnimation)
            {
                case Const.AttackAnimation.Magic:
                case Const.AttackAnimation.LightningBolt:
                case Const.AttackAnimation.Fireball:
                  
                case Const.AttackAnimation.WispProjectile:
                case Const.AttackAnimation.WispHit:
                case Const.AttackAnimation.LightningSpike:
                case Const.AttackAnimation.ElecBolt:
                    LightRadius = 80f;
                    break;


            }
        }
        /// <summary>
        /// Tracks a moving target by placing the effect on its center every frame.
        /// </summary>
        private void UpdateMeleeAttack(GameTime gameTime, Vector2 targetPosition)
        {

            this.Position = new Vector2(targetPosition.X , targetPosition.Y);
       
        }

        /// <summary>
        /// Moves the effect by the start-to-target offset divided by this frame's milliseconds.
        /// Example: start x 0, target x 160 and a 16 ms frame move it 10 px right. The travel and
        /// the threshold are both squared distances, so the index advances once the effect has
        /// covered at least the full start-to-target gap.
        /// </summary>
        private void UpdatePostion(GameTime gameTime, Vector2 targetPosition)
        {

            int dt = gameTime.ElapsedGameTime.Milliseconds;
            float dx = StartPosition.X - targetPosition.X;
            float dy = StartPosition.Y - targetPosition.Y;
              


            this.Position = new Vector2(Position.X - (dx / dt), Position.Y - (dy / dt));


            // Calculate the distance travelled
            float distance = Distance(StartPosition, Position);

            // Check if the missile has reached the target

            if (distance >= (dx * dx) + (dy * dy))
            _animationIndex++;

        }
        /// <summary>
        /// Sprite completion callback. Projectile entries ignore it because they advance by
        /// distance instead.
        /// </summary>
        private void AnimationComplete()
        {
            if (_attackType == AttackType.Melee || _attackType == AttackType.Direct)
                _animationIndex++;
        }
        /// <summary>
        /// Returns the squared distance; no square root is taken.
        /// </summary>
        private float Distance(Vector2 p1, Vector2 p2)
        {
            float dx = p1.X - p2.X;
            float dy = p1.Y - p2.Y;
            return dx * dx + dy * dy;
        }
    
        /// <summary>
        /// Classifies an animation by how it moves. LightningSpike is listed under Range, so it
        /// travels as a projectile. Anything not listed returns None, which ends the attack in
        /// Play.
        /// </summary>
        private AttackType GetAttackType(AttackAnimation attackAnimation)
        {
            switch (attackAnimation)
            {
                case Const.AttackAnimation.Arrow:
                case Const.AttackAnimation.ThrowingKnife:
                case Const.AttackAnimation.Rock:
                case Const.AttackAnimation.Pearl:
                case Const.AttackAnimation.Boulder:
                case Const.AttackAnimation.ShieldBash:
                case Const.AttackAnimation.DoubleShot:
                case Const.AttackAnimation.RicochetShot:
                case Const.AttackAnimation.StickyArrow:
                case Const.AttackAnimation.ExplosiveBolt:
                case Const.AttackAnimation.KnockbackBolt:
                case Const.AttackAnimation.AxeThrow:
                case Const.AttackAnimation.PumpkinThrow:
                case Const.AttackAnimation.BubbleAttack:
                case Const.AttackAnimation.BoneThrow:
                case Const.AttackAnimation.Stinger:
                case Const.AttackAnimation.DoubleStinger:
                case Const.AttackAnimation.LightningSpike:
                    return AttackType.Range;


                case Const.AttackAnimation.Magic:
                case Const.AttackAnimation.HandMagic:
                case Const.AttackAnimation.Volt:
                case Const.AttackAnimation.WispProjectile:
                case Const.AttackAnimation.ElecBolt:
                case Const.AttackAnimation.MagicFireball:
                case Const.AttackAnimation.MagicLizard:
                case Const.AttackAnimation.WitchMagic:
                case Const.AttackAnimation.SandAttack:
                    return AttackType.Magic;

                case Const.AttackAnimation.HeadShot:
                case Const.AttackAnimation.BoltExplosion:
                case Const.AttackAnimation.KnockbackEffect:
                case Const.AttackAnimation.StickyGoo:
                case Const.AttackAnimation.WispHit:
                case Const.AttackAnimation.BoulderBreak:
                case Const.AttackAnimation.Melee:


                    return AttackType.Melee;
                case Const.AttackAnimation.Music:
                    return AttackType.Direct;

                case Const.AttackAnimation.LightningBolt:
                case Const.AttackAnimation.WolfBite:
                case Const.AttackAnimation.Fireball:
                case Const.AttackAnimation.Tornado:
                case Const.AttackAnimation.IceSpike:
                case Const.AttackAnimation.Avalanche:
                case Const.AttackAnimation.RockSpike:
                case Const.AttackAnimation.Backstab:

                case Const.AttackAnimation.PowerPunch:
                case Const.AttackAnimation.QuickPunch:

                case Const.AttackAnimation.FinishingBlow:
                case Const.AttackAnimation.ComboPunch:
                case Const.AttackAnimation.AssassinStrike:
                    return AttackType.Melee;


                default:
                    return AttackType.None;


            }

        }
    }
}
