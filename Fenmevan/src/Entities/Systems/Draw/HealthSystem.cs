/*
 * Draws a small health bar above each nearby visible entity other than the local player. A 1 by 1
 * white texture is scaled into a 20 by 2 black backing and a fill whose width follows the health
 * ratio and whose color shifts between green and red. Culling uses the camera rectangle without
 * widening, the hidden flag, and the same 200 unit distance from the local player as the sprite
 * drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Entities.Systems;
using Fenmevan.Entities.Components;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Systems.Draw
{
    public class HealthSystem : EntityDrawSystem
    {
        private readonly SpriteBatch _spriteBatch;
        private readonly Camera _camera;

        private ComponentMapper<HealthComponent> _healthMapper;
        private ComponentMapper<Transform2> _transformMapper;
        private ComponentMapper<AnimationComponent> _animationMapper;

        private Texture2D _healthRectangle;

        public HealthSystem(SpriteBatch spriteBatch, Camera camera, Game game) : base(Aspect.All(
            typeof(HealthComponent), typeof(Transform2), typeof(AnimationComponent)))
        {
            _spriteBatch = spriteBatch;
            _camera = camera;

            // One white pixel lets every bar be drawn by tinting and scaling the same texture.
            _healthRectangle = new Texture2D(game.GraphicsDevice, 1, 1);
            _healthRectangle.SetData(new[] {Color.White});
        }

        public override void Initialize(IComponentMapperService mapperService)
        {
            _healthMapper = mapperService.GetMapper<HealthComponent>();
            _transformMapper = mapperService.GetMapper<Transform2>();
            _animationMapper = mapperService.GetMapper<AnimationComponent>();
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (var entityId in ActiveEntities)
            {
                var health = _healthMapper.Get(entityId);
                var transform = _transformMapper.Get(entityId);
                var animation = _animationMapper.Get(entityId);
                if (health == null || transform == null || animation == null) continue;
                if (!_camera.MapRectangle.Contains(transform.Position) || Account.Instance.Player == null) continue;
                if (health.IsHidden) continue;
                if (!transform.Position.WithinDistance(Account.Instance.Player.AbsolutePosition, 200f)) continue; //perf
                // Color clamps each float channel to 0..1, so ratio 1 gives pure green, 0.5 gives
                // yellow (1, 1, 0), and 0.25 gives (1, 0.5, 0).
                var green = new Color(2 * (1 - health.Ratio), 2 * health.Ratio, 0);
                var depth = 0.1f + health.Character.Handle.ToHundredth();
                
                var region = animation.Sprite.TextureRegion;
                // For a 40 pixel wide frame the offset is 10, which centers the 20 pixel bar. The
                // vertical lift matches the sprite's frame-height-minus-20 shift.
                var offset = region.Bounds.Width / 2 - 10;
                var position = new Vector2(0, region.Bounds.Height - 20);
                // No bar is drawn for the local player or for dead entities.
                if (health.Character.Handle != Account.Instance.Player.Handle && health.IsAlive)
                {
                    var pc = animation.Character;
                    // The fill sits 1 pixel right of and 0.5 below the backing and is at most 18
                    // wide, leaving a black border around it. The backing's depth is 0.000001
                    // higher than the fill's.
                    _spriteBatch.Draw(_healthRectangle, new Vector2(offset + pc.AbsolutePosition.X + 1, pc.AbsolutePosition.Y - 1.5f) - position,
                        sourceRectangle: null, color: green, rotation: 0, origin: Vector2.Zero,
                        scale: new Vector2(18 * health.Ratio, 1), effects: SpriteEffects.None, layerDepth: depth);
                    _spriteBatch.Draw(_healthRectangle, new Vector2(offset + pc.AbsolutePosition.X, pc.AbsolutePosition.Y - 2) - position,
                        sourceRectangle: null, color: Color.Black, rotation: 0, origin: Vector2.Zero,
                        scale: new Vector2(20, 2), effects: SpriteEffects.None, layerDepth: depth + 0.000001f);
                }

            }
        }
    }
}
