/*
 * Builds a drawable for a world object from its depth, colour and current image. Only the image is
 * refreshed later, in Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Components
{
    public class SpriteComponent
    {
        public Color Color { get; set; }
        public float Depth { get; set; }
        public SpriteEffects Effects { get; set; }
        public TextureRegion2D TextureRegion { get; set; }
        public Rectangle DestinationRect { get; set; }
        public Rectangle SourceRectangle { get; internal set; }
        public Vector2 Origin { get; set; }

        public IInteresting Interesting { get; set; }

        public SpriteComponent(IInteresting obj)
        {
            Interesting = obj;
            Depth = obj.Depth;
            Color = obj.Color;
            TextureRegion = obj.GetImage();
            // The rectangle starts at the object's position, 20 wide with a height of −20.
            DestinationRect = new Rectangle((int)obj.Position.X, (int)obj.Position.Y, 20, -20);
       }

        /// <summary>
        /// Fetches a new texture region only when Interesting.Update returns true. Depth, Color and
        /// DestinationRect are left as they were set in the constructor.
        /// </summary>
        internal void Update(GameTime gameTime)
        {
            if (Interesting.Update(gameTime))
                TextureRegion = Interesting.GetImage();
        }
    }
}
