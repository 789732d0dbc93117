// Replacement of MonoGame.Extended written for this project: reads the TextureAtlas .xnb
// written by MonoGame.Extended.Content.Pipeline's TextureAtlasWriter.
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.TextureAtlases;

namespace MonoGame.Extended.Content
{
    /// <summary>
    /// The library's reader loads this texture by asset name, not inline.
    /// </summary>
    public class TextureAtlasReader : ContentTypeReader<TextureAtlas>
    {
        protected override TextureAtlas Read(ContentReader input, TextureAtlas existingInstance)
        {
            var atlas = new TextureAtlas(input.AssetName, input.ReadObject<Texture2D>());
            var count = input.ReadInt32();
            for (var i = 0; i < count; i++)
                atlas.CreateRegion(input.ReadString(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
            return atlas;
        }
    }
}
