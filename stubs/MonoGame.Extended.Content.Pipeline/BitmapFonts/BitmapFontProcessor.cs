// Content-build side of the MonoGame.Extended replacement written for this project: renders a
// font description (.spritefont naming a TTF) into the glyph image and glyph list that
// MonoGame.Extended.Content.BitmapFontReader reads.
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace MonoGame.Extended.Content.Pipeline.BitmapFonts
{
    public class BitmapFontContent
    {
        public BitmapFontContent(SpriteFontContent font)
        {
            Font = font;
        }

        public SpriteFontContent Font { get; }
    }

    /// <summary>
    /// Renders the glyphs with MonoGame's own font processing, with premultiplied alpha: clear
    /// around the glyphs both under SpriteBatch's default blending (the splash's loading text)
    /// and under the GUI's non-premultiplied blending.
    /// </summary>
    [ContentProcessor(DisplayName = "Bitmap Font Processor")]
    public class BitmapFontProcessor : ContentProcessor<FontDescription, BitmapFontContent>
    {
        public override BitmapFontContent Process(FontDescription input, ContentProcessorContext context)
        {
            var processor = new FontDescriptionProcessor
            {
                PremultiplyAlpha = true,
                TextureFormat = TextureProcessorOutputFormat.Color
            };
            return new BitmapFontContent(processor.Process(input, context));
        }
    }

    /// <summary>
    /// Writes the glyph image, the line height, then per glyph its character, its rectangle in
    /// the image, its offset from the pen and how far the pen then moves.
    /// </summary>
    [ContentTypeWriter]
    public class BitmapFontWriter : ContentTypeWriter<BitmapFontContent>
    {
        protected override void Write(ContentWriter output, BitmapFontContent value)
        {
            var font = value.Font;
            output.WriteObject(font.Texture);
            output.Write(font.VerticalLineSpacing);
            output.Write(font.CharacterMap.Count);
            for (var i = 0; i < font.CharacterMap.Count; i++)
            {
                var glyph = font.Glyphs[i];
                var cropping = font.Cropping[i];
                var kerning = font.Kerning[i];
                output.Write((int)font.CharacterMap[i]);
                output.Write(glyph.X);
                output.Write(glyph.Y);
                output.Write(glyph.Width);
                output.Write(glyph.Height);
                output.Write((int)kerning.X + cropping.X);
                output.Write(cropping.Y);
                output.Write((int)(kerning.X + kerning.Y + kerning.Z + font.HorizontalSpacing));
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "MonoGame.Extended.Content.BitmapFontReader, MonoGame.Extended";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "MonoGame.Extended.BitmapFonts.BitmapFont, MonoGame.Extended";
        }
    }
}
