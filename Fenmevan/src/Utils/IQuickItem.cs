/*
 * Item contract: Activate returns a bool, GetImage supplies a TextureRegion2D, and Id and Time are
 * read-only.
 */
using MonoGame.Extended.TextureAtlases;

namespace Fenmevan.Utils
{
    public interface IQuickItem
    {
        public bool Activate();
        public TextureRegion2D GetImage();

        short Id { get; }

        int Time { get; }

    }

}
