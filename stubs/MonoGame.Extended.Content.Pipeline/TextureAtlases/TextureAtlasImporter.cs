// Content-build side of the MonoGame.Extended replacement written for this project: imports a
// texture atlas source and writes what MonoGame.Extended.Content.TextureAtlasReader reads.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace MonoGame.Extended.Content.Pipeline.TextureAtlases
{
    public class TextureAtlasContent
    {
        public TextureContent Texture { get; set; }
        public Dictionary<string, Rectangle> Regions { get; } = new Dictionary<string, Rectangle>();
    }

    /// <summary>
    /// The source is plain text: the first line names the image, relative to the file, and each
    /// further line names a region: the rectangle after its name (x y width height), else the
    /// image's first square (as wide as the image is high).
    /// </summary>
    [ContentImporter(".atlas", DisplayName = "Texture Atlas Importer", DefaultProcessor = "PassThroughProcessor")]
    public class TextureAtlasImporter : ContentImporter<TextureAtlasContent>
    {
        public override TextureAtlasContent Import(string filename, ContentImporterContext context)
        {
            var lines = File.ReadAllLines(filename).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            var imagePath = Path.Combine(Path.GetDirectoryName(filename), lines[0]);
            context.AddDependency(imagePath);
            var atlas = new TextureAtlasContent { Texture = new TextureImporter().Import(imagePath, context) };
            var image = atlas.Texture.Faces[0][0];
            foreach (var words in lines.Skip(1).Select(l => l.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)))
                atlas.Regions[words[0]] = words.Length == 5
                    ? new Rectangle(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), int.Parse(words[4]))
                    : new Rectangle(0, 0, image.Height, image.Height);
            return atlas;
        }
    }

    /// <summary>
    /// Writes the image, then the region count and each region's name and rectangle.
    /// </summary>
    [ContentTypeWriter]
    public class TextureAtlasWriter : ContentTypeWriter<TextureAtlasContent>
    {
        protected override void Write(ContentWriter output, TextureAtlasContent value)
        {
            output.WriteObject(value.Texture);
            output.Write(value.Regions.Count);
            foreach (var region in value.Regions)
            {
                output.Write(region.Key);
                output.Write(region.Value.X);
                output.Write(region.Value.Y);
                output.Write(region.Value.Width);
                output.Write(region.Value.Height);
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "MonoGame.Extended.Content.TextureAtlasReader, MonoGame.Extended";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "MonoGame.Extended.TextureAtlases.TextureAtlas, MonoGame.Extended";
        }
    }
}
