// Replacement of MonoGame.Extended written for this project: reads the BitmapFont .xnb written
// by MonoGame.Extended.Content.Pipeline's BitmapFontWriter.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.TextureAtlases;

namespace MonoGame.Extended.Content
{
    public class BitmapFontReader : ContentTypeReader<BitmapFont>
    {
        protected override BitmapFont Read(ContentReader input, BitmapFont existingInstance)
        {
            // One texture embedded in the .xnb is read here, while MonoGame.Extended reads texture
            // asset names and loads each through the content manager.
            var texture = input.ReadObject<Texture2D>();
            var lineHeight = input.ReadInt32();
            var count = input.ReadInt32();
            var regions = new List<BitmapFontRegion>(count);
            for (var i = 0; i < count; i++)
            {
                var character = input.ReadInt32();
                var region = new TextureRegion2D(texture, input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
                regions.Add(new BitmapFontRegion(region, character, input.ReadInt32(), input.ReadInt32(), input.ReadInt32()));
            }
            return new BitmapFont(input.AssetName, regions, lineHeight);
        }
    }
}
