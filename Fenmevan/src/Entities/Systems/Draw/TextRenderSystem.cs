/*
 * Draws the overhead text for characters near the local player: a name coloured by entity type, an
 * optional chat line with its speaker, and any rising texts, all placed relative to the entity's
 * animation frame. Each pass first advances the entity's rising texts. It then skips entities
 * outside the camera's map rectangle or more than 200 units from the player. Until the account has
 * a player it does nothing. Names and chat are drawn at scale 0.5 with origins at twice the target
 * point, so the arithmetic below works in unscaled units.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Entities.Systems;
using Fenmevan.Entities.Components;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Systems.Draw
{
    public class TextRenderSystem : EntityDrawSystem
    {
        private readonly SpriteBatch _spriteBatch;
        private readonly Camera _camera;
        private readonly BitmapFont _bitmapFont;

        private ComponentMapper<NameComponent> _nameMapper;
        private ComponentMapper<ChatTextComponent> _chatTextMapper;
        private ComponentMapper<RisingTextComponent> _risingTextMapper;
        private ComponentMapper<MonoGame.Extended.Transform2> _transforMapper;
        private ComponentMapper<AnimationComponent> _animationMapper;

        public bool Enabled { get; internal set; }

        /// <summary>
        /// NameComponent is not part of the aspect, so entities without one are filtered by the
        /// null check in Draw.
        /// </summary>
        public TextRenderSystem(SpriteBatch spriteBatch, Camera camera) : base(Aspect.All(typeof(MonoGame.Extended.Transform2), typeof(RisingTextComponent), typeof(ChatTextComponent), typeof(AnimationComponent)))
        {
            _spriteBatch = spriteBatch;
            _camera = camera;
            // The font is read at construction, so GameConfig.Fonts must already hold "smallFont"
            // when this system is built.
            _bitmapFont = GameConfig.Fonts["smallFont"];
        }

        public override void Initialize(IComponentMapperService mapperService)
        {
            _nameMapper = mapperService.GetMapper<NameComponent>();
            _chatTextMapper = mapperService.GetMapper<ChatTextComponent>();
            _risingTextMapper = mapperService.GetMapper<RisingTextComponent>();
            _transforMapper = mapperService.GetMapper<MonoGame.Extended.Transform2>();
            _animationMapper = mapperService.GetMapper<AnimationComponent>();
        }

        public override void Draw(GameTime gameTime)
        {
            // Returning here also stops rising texts from advancing while there is no player.
            if (Account.Instance.Player == null)
                return;

            foreach (var entityId in ActiveEntities)
            {
                var name = _nameMapper.Get(entityId);
                var text = _chatTextMapper.Get(entityId);
                var rising = _risingTextMapper.Get(entityId);
                var transform = _transforMapper.Get(entityId);
                var animation = _animationMapper.Get(entityId);

                if (name == null || text == null || rising == null || transform == null || animation == null)
                    continue;

                // Processing happens before culling, so rising texts age even for entities that
                // are off-screen or far away.
                rising.Process(gameTime);

                if (!_camera.MapRectangle.Contains(transform.Position))
                    continue;

                if (!transform.Position.WithinDistance(Account.Instance.Player.AbsolutePosition, 200))
                    continue;

                Color color;
                // Any type other than monster, boss or NPC, including players, falls through to
                // DodgerBlue.
                if (name.PcType == Utils.Const.EntityType.Monster)
                    color = Color.Gray;
                else if (name.PcType == Utils.Const.EntityType.Boss)
                    color = Color.DimGray;
                else if (name.PcType == Utils.Const.EntityType.NPC)
                    color = Color.Green;
                else
                    color = Color.DodgerBlue;

                // Names draw at depth 0. Chat and rising texts use u, which is taken from the
                // character's handle, so their depth differs per character.
                float depth = 0;
                float u = (0 + (float)System.Convert.ToInt32(name.Character.Handle).ToHundredth());
                var tr = animation.Sprite.TextureRegion;
                // Half the frame width minus 10. For a 64-pixel frame this is 22, and the name's X
                // becomes position + 32 − name.Width/4, centring half-scale text on the frame's
                // midpoint.
                var width = (tr.Bounds.Width) / 2 - 10;
                var itransform = animation.Character.AbsolutePosition;
                // The local player uses its Transform2 position instead of its character's
                // absolute position.
                if (animation.Character.Handle == Account.Instance.Player.Handle)
                    itransform = transform.Position;
                // The name's top-left lands at trr − pp: with rotation 0, position (trr·2 − pp)
                // minus origin (trr·2) times scale 0.5 gives trr − pp. For a 64-pixel-high frame
                // pp is (0, 44), lifting the name 44 units above trr.
                Vector2 trr = new Vector2(width + itransform.X + 10 - (int)(name.Width / 4f), itransform.Y - 9);
                Vector2 pp = new Vector2(0f, tr.Bounds.Height - 20);
                // Hidden or dead characters lose their name, but their chat and rising texts are
                // still drawn below.
                if (name.Character.IsAlive && !name.Character.IsHidden)
                    _spriteBatch.DrawString(_bitmapFont, name.Name, (trr * 2) - pp, color, 0f, (trr * 2), 0.5f, SpriteEffects.None, depth);

                if (text != null && !string.IsNullOrEmpty(text.Text) && !text.IsHidden)
                {
                    // The speaker's name keeps the name's X and sits at Y − 22. The message goes 6
                    // units lower at Y − 16, centred on X + 10 by subtracting a quarter of its
                    // unscaled measured width.
                    trr = new Vector2(trr.X, transform.Position.Y - 22);
                    _spriteBatch.DrawString(_bitmapFont, text.Name, (trr * 2) - pp, Color.Yellow, 0, (trr * 2), 0.5f, SpriteEffects.None, u);
                    trr = new Vector2(transform.Position.X + 10 - _bitmapFont.MeasureString(text.Text, Vector2.One).Width / 4, transform.Position.Y - 16);
                    _spriteBatch.DrawString(_bitmapFont, text.Text, (trr * 2) - pp, Color.White, 0, (trr * 2), 0.5f, SpriteEffects.None, u);
                }

                var texts = rising.GetTexts();
                foreach (var rt in texts)
                {
                    if (rt != null)
                    {
                        // A rising text of size 24 draws at native font scale. Size 12 halves it.
                        float scale = rt.Size / 24f;
                        // X is centred on the frame plus the text's own X offset. Y goes up 5
                        // units per 1000 of DisplayDuration, plus 1; for example, 2000 gives Y −
                        // 11.
                        trr = new Vector2(transform.Position.X + width + rt.X - _bitmapFont.MeasureString(rt.Text, Vector2.One).Width * scale * 0.5f, transform.Position.Y - (rt.DisplayDuration / 1000f) * 5 - 1);
                        // With a zero origin the top-left lands at trr − pp directly.
                        _spriteBatch.DrawString(_bitmapFont, rt.Text, trr - pp, rt.Color, 0, Vector2.Zero, scale, SpriteEffects.None, u);
                    }
                }
            }
        }
    }
}
