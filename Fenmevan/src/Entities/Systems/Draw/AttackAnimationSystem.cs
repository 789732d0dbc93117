/*
 * Draws the attack sprites held in each entity's AttackComponentCollection. Each attack's
 * animation is advanced with the frame time, then drawn at its position plus offset with its own
 * color, rotation and scale. Reset is called on the collection once all of its attacks have been
 * drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Entities.Systems;
using Fenmevan.Entities.Components;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Systems.Draw
{
    public class AttackAnimationSystem : EntityDrawSystem
    {
        private readonly SpriteBatch _spriteBatch;
        private readonly Camera _camera;

        private ComponentMapper<AttackComponentCollection> _attackMapper;
        /// <summary>
        /// Entities are selected by AnimationComponent, so the attack mapper returns null for
        /// entities without an attack collection, and Draw skips them.
        /// </summary>
        public AttackAnimationSystem(SpriteBatch spriteBatch, Camera camera)
            : base(Aspect.All(typeof(AnimationComponent)))
        {
            _spriteBatch = spriteBatch;
            _camera = camera;
        }

        public override void Initialize(IComponentMapperService mapperService)
        {
            _attackMapper = mapperService.GetMapper<AttackComponentCollection>();
        }
        
        public override void Draw(GameTime gameTime)
        {
            foreach (var entityId in ActiveEntities)
            {
                var attackComponent = _attackMapper.Get(entityId);
                if (attackComponent != null)
                {
                    var attacks = attackComponent.GetAttacks();
                    foreach (var attack in attacks)
                    {
                        attack.Play(gameTime);
                        var region = attack.Sprite.TextureRegion;
                        // Every attack is drawn at layer depth 0.
                        _spriteBatch.Draw(region.Texture, attack.Position + attack.Offset, region.Bounds, attack.Color, attack.Rotation,
                            attack.Sprite.Origin, attack.Scale, attack.Sprite.Effect, 0);
                    }
                    attackComponent.Reset();
                }
            }
        }

    }
}
