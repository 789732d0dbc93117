// Replacement of MonoGame.Extended written for this project: a texture region with how to draw it.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.TextureAtlases;

namespace MonoGame.Extended.Sprites
{
    public class Sprite
    {
        public Sprite(TextureRegion2D textureRegion)
        {
            TextureRegion = textureRegion;
        }

        public TextureRegion2D TextureRegion { get; protected set; }
        public Vector2 Origin { get; set; }
        public SpriteEffects Effect { get; set; } = SpriteEffects.None;
        public float Alpha { get; set; } = 1f;
    }
}
