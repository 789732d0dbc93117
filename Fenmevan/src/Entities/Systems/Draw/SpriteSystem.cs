/*
 * Draws each entity that has a sprite component, advancing the sprite once per draw pass and then
 * drawing its texture region through the shared SpriteBatch when its position lies inside the
 * camera's map rectangle. Initialize must run before Draw because it fills the component mappers
 * Draw reads. Draw never calls Begin or End on the batch, so the caller has to bracket it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Entities.Systems;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Entities.Components;
using System;

namespace Fenmevan.Entities.Systems.Draw
{
    public class SpriteSystem : EntityDrawSystem
    {
        private readonly SpriteBatch _spriteBatch;
        private readonly Camera _camera;

        private ComponentMapper<SpriteComponent> _spriteMapper;
        private ComponentMapper<MonoGame.Extended.Transform2> _transforMapper;

        /// <summary>
        /// The aspect requires only SpriteComponent, so entities without a Transform2 still reach
        /// Draw and are dropped there by the null check.
        /// </summary>
        public SpriteSystem(SpriteBatch spriteBatch, Camera camera) : base(Aspect.All(typeof(SpriteComponent)))
        {
            _spriteBatch = spriteBatch;
            _camera = camera;
        }

        public override void Initialize(IComponentMapperService mapperService)
        {
            _spriteMapper = mapperService.GetMapper<SpriteComponent>();
            _transforMapper = mapperService.GetMapper<MonoGame.Extended.Transform2>();
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (var entityId in ActiveEntities)
            {
                var sprite = _spriteMapper.Get(entityId);
                var transform = _transforMapper.Get(entityId);

                if (sprite == null || transform == null)
                    continue;

                // Update runs before the visibility test, so sprites keep animating while
                // off-screen.
                sprite.Update(gameTime);

                // Culling tests the single point of the sprite's own Interesting position, not the
                // Transform2. A sprite whose anchor is just outside the rectangle is skipped even
                // if part of it would show.
                if (!_camera.MapRectangle.Contains(sprite.Interesting.Position))
                    continue;

                // A sprite with no texture region still gets updated but is never drawn.
                if (sprite.TextureRegion != null)
                    _spriteBatch.Draw
                    (
                        textureRegion: sprite.TextureRegion,
                        position: sprite.Interesting.Position,
                        color: sprite.Color,
                        rotation: sprite.Interesting.Rotation,
                        origin: sprite.Origin,
                        scale: sprite.Interesting.Scale,
                        effects: sprite.Effects,
                        layerDepth: sprite.Depth
                    );
            }
        }
    }
}
