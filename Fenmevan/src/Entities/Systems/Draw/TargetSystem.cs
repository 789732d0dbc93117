/*
 * Draws a red outline around the character that each target component points at, using one 40×40
 * texture stretched over that character's bounds. The texture is created in the constructor and
 * only filled by CreateBorder when a target component is dirty and has a target. Every entity
 * shares that one texture, so all targets get the same outline. Initialize must run before Draw so
 * the mapper is set.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Entities.Systems;
using Fenmevan.Entities.Components;
using Microsoft.Xna.Framework.Graphics;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Systems.Draw
{
    public class TargetSystem : EntityDrawSystem
    {
        private readonly SpriteBatch _spriteBatch;
        private readonly Texture2D _texture;

        private ComponentMapper<TargetComponent> _targetMapper;

        public TargetSystem(SpriteBatch spriteBatch, GraphicsDevice graphicsDevice)
            : base(Aspect.All(typeof(TargetComponent)))
        {
            _spriteBatch = spriteBatch;
            _texture = new Texture2D(graphicsDevice, 40, 40);
        }

        public override void Initialize(IComponentMapperService mapperService)
        {
            _targetMapper = mapperService.GetMapper<TargetComponent>();
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (var entityId in ActiveEntities)
            {
                var target = _targetMapper.Get(entityId);

                // The flag is only cleared when a target exists, so a component marked dirty with
                // no target keeps its flag and triggers the rebuild once a target is set.
                if (target.IsDirty && target.Target != null)
                {
                    CreateBorder(_texture, 1, Color.Red);
                    target.IsDirty = false;
                }

                var character = target.Target;
                if (character != null)
                {
                    // Drawing into the bounds rectangle scales the 40×40 texture, so the border
                    // thickens on larger characters. The fixed depth of 0.65 only matters if the
                    // batch was begun with a depth-sorting mode.
                    _spriteBatch.Draw(_texture, character.GetBounds(false), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.65f);
                }
            }
        }

        /// <summary>
        /// Builds a row-major pixel array (index x + y * Width) covering the whole texture and
        /// replaces its contents with a border of the given colour on a transparent interior.
        /// </summary>
        public static void CreateBorder(Texture2D texture, int borderWidth, Color borderColor)
        {
            Color[] colorData = new Color[texture.Width * texture.Height];

            for (int x = 0; x < texture.Width; x++)
            {
                for (int y = 0; y < texture.Height; y++)
                {
                    bool colorInBorder = false;

                    // The loop runs to borderWidth inclusive, so the band is borderWidth + 1
                    // pixels thick. With width 1 on a 40×40 texture, columns 0, 1, 38, 39 and rows
                    // 0, 1, 38, 39 are coloured.
                    for (int i = 0; i <= borderWidth; i++)
                    {
                        if (x == i || y == i || x == (texture.Width - 1) - i || y == (texture.Height - 1) - i)
                        {
                            colorData[x + (y * texture.Width)] = borderColor;
                            colorInBorder = true;
                            break;
                        }
                    }

                    // Every pixel outside the band is written too, so no data from a previous fill
                    // survives.
                    if (!colorInBorder)
                        colorData[x + (y * texture.Width)] = Color.Transparent;
                }
            }

            // The array holds exactly Width × Height entries, matching the texture size.
            texture.SetData(colorData);
        }
    }
}
