/*
 * Draws an icon above the target of each entity that has a button, a transform and an animation,
 * but only when that target is a player. Draw filters the entities, advances the button, then
 * picks the revive or the PvP method by ButtonType. Both methods work out the same spot from the
 * frame width and the target's position, and both return early when that spot is off the camera's
 * map rectangle or no local player exists. Icons and countdown text share layer depth 0.6. The two
 * atlas regions and the font are fetched once in the constructor, so GameConfig.Atlas and
 * GameConfig.Fonts must be loaded before the system is built.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Entities.Systems;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Entities.Components;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Systems.Draw
{
    /// <summary>
    /// Draws the revive button with a seconds countdown, or the PvP button, above the targeted
    /// player.
    /// </summary>
    public class ButtonSystem : EntityDrawSystem
    {
        private readonly SpriteBatch _spriteBatch;
        private readonly Camera _camera;

        private ComponentMapper<ButtonComponent> _buttonMapper;
        private ComponentMapper<Transform2> _transformMapper;
        private ComponentMapper<AnimationComponent> _animationMapper;
        private readonly TextureRegion2D _reviveImage;
        private readonly TextureRegion2D _pvpImage;

        private readonly BitmapFont _bitmapFont;
        
        public ButtonSystem(SpriteBatch spriteBatch, Camera camera, Game game) : base(Aspect.All(
            typeof(ButtonComponent), typeof(Transform2), typeof(AnimationComponent)))
        {
            _spriteBatch = spriteBatch;
            _camera = camera;
            // Both regions come from the shared atlas at construction time, so the draw methods
            // never look them up again per frame.
            _reviveImage = GameConfig.Atlas.GetRegion("revive");
            _pvpImage = GameConfig.Atlas.GetRegion("pvp");
            _bitmapFont = GameConfig.Fonts["smallFont"];
        }

        public override void Initialize(IComponentMapperService mapperService)
        {
            _buttonMapper = mapperService.GetMapper<ButtonComponent>();
            _transformMapper = mapperService.GetMapper<Transform2>();
            _animationMapper = mapperService.GetMapper<AnimationComponent>();
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (var entityId in ActiveEntities)
            {
                var button = _buttonMapper.Get(entityId);
                var animation = _animationMapper.Get(entityId);
                // These checks continue, so an entity that fails them is skipped and drawing
                // goes on for every entity after it in this frame.
                if(button?.Target == null || animation == null) continue;
                if (button.Target == null || animation.Character == null)  continue;
                // Entities whose target is not a player are dropped here, before Update, so their
                // button state does not advance in that frame.
                if(button.Target.EntityType != Const.EntityType.Player) continue;
                
                // Update runs before the type check, so a button of any other ButtonType still
                // advances even though nothing is drawn for it.
                button.Update(gameTime);
                if(button.ButtonType == ButtonType.Revive)  DrawReviveButton(gameTime, button, animation);
                else if (button.ButtonType == ButtonType.PvP) DrawPvPButton(gameTime, button, animation);
            }
        }

        private void DrawPvPButton(GameTime gameTime, ButtonComponent button, AnimationComponent animation)
        {
            var region = animation.Sprite.TextureRegion;
            // Centers the 20-wide icon over the sprite: for a 32-wide frame, 32 / 2 - 10 = 6.
            var offset = region.Bounds.Width / 2 - 10;
            var position = new Vector2(offset + button.Target.Position.X, button.Target.Position.Y - 20);
            // Only the icon's top-left point is tested, so an icon whose corner lies just outside
            // the camera rectangle is skipped even if part of it would show.
            if (!_camera.MapRectangle.Contains(position) || Account.Instance.Player == null) return;
            _spriteBatch.Draw(_pvpImage, position, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.6f);
        }

        private void DrawReviveButton(GameTime gameTime, ButtonComponent button, AnimationComponent animation)
        {
            var region = animation.Sprite.TextureRegion;
            var offset = region.Bounds.Width / 2 - 10;
            var position = new Vector2(offset + button.Target.Position.X, button.Target.Position.Y - 20);
            if (!_camera.MapRectangle.Contains(position) || Account.Instance.Player == null) return;
            // The icon is drawn before the countdown is checked, so a revive button with 1000 or
            // less remaining still shows its icon without a number.
            _spriteBatch.Draw(_reviveImage, position, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.6f);

            // Below 1000 the countdown would show 0, so it is hidden; ReviveTime appears to be in
            // milliseconds.
            if (button?.ReviveTime > 1000)
            {
                var reviveSecond = (button.ReviveTime / 1000).ToString();
                // Two-digit numbers shift by 2 and single digits by 5, so the text stays roughly
                // centered over the icon.
                var offsetSecond = reviveSecond.Length == 2 ? 2 : 5;
                // The countdown sits at Y - 40, 20 units above the icon's top at Y - 20.
                var countdownPosition = new Vector2(offset + button.Target.Position.X + offsetSecond, button.Target.Position.Y - 40);
                _spriteBatch.DrawString(_bitmapFont, reviveSecond, countdownPosition, Color.White, 0, Vector2.Zero, 1f,
                    SpriteEffects.None, 0.6f);
            }
        }

    }
}
