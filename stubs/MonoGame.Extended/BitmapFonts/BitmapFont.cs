// Replacement of MonoGame.Extended written for this project: a font drawn from glyph images.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.BitmapFonts
{
    public class BitmapFont
    {
        private readonly Dictionary<int, BitmapFontRegion> _characterMap;

        public BitmapFont(string name, IEnumerable<BitmapFontRegion> regions, int lineHeight)
        {
            Name = name;
            LineHeight = lineHeight;
            _characterMap = regions.ToDictionary(r => r.Character);
        }

        /// <summary>
        /// A font of its own name on the glyphs of another, with the given line height.
        /// </summary>
        public BitmapFont(BitmapFont font, string name, int lineHeight)
        {
            Name = name;
            LineHeight = lineHeight;
            _characterMap = font._characterMap;
        }

        public string Name { get; }
        public int LineHeight { get; }

        /// <summary>
        /// The glyph of the character, or null when the font lacks it (it is then not drawn).
        /// </summary>
        internal BitmapFontRegion GetCharacterRegion(int character)
        {
            return _characterMap.TryGetValue(character, out var region) ? region : null;
        }

        public Size2 MeasureString(string text)
        {
            return MeasureString(text, Vector2.One);
        }

        /// <summary>
        /// The size of the text as drawn: the widest line by the number of lines times the
        /// line height, scaled.
        /// </summary>
        public Size2 MeasureString(string text, Vector2 scale)
        {
            if (string.IsNullOrEmpty(text))
                return Size2.Empty;
            var lines = text.Split('\n');
            var width = lines.Max(MeasureLine);
            return new Size2(width * scale.X, lines.Length * LineHeight * scale.Y);
        }

        /// <summary>
        /// The size of the text wrapped at wrapWidth pixels.
        /// </summary>
        public Size2 MeasureString(string text, Vector2 scale, int wrapWidth)
        {
            return MeasureString(WrapText(text, wrapWidth / scale.X), scale);
        }

        /// <summary>
        /// Breaks the text into lines no wider than wrapWidth, between words; a word wider than
        /// that stands on a line of its own. Line breaks already in the text stay.
        /// </summary>
        public string WrapText(string text, float wrapWidth)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var result = new StringBuilder();
            foreach (var paragraph in text.Split('\n'))
            {
                if (result.Length > 0)
                    result.Append('\n');
                var line = string.Empty;
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && MeasureLine(candidate) > wrapWidth)
                    {
                        result.Append(line).Append('\n');
                        candidate = word;
                    }
                    line = candidate;
                }
                result.Append(line);
            }
            return result.ToString();
        }

        /// <summary>
        /// Calls the action with each glyph of the text and its top left corner relative to the
        /// start of the text.
        /// </summary>
        internal void ForEachGlyph(string text, Action<BitmapFontRegion, Vector2> action)
        {
            var x = 0;
            var y = 0;
            foreach (var c in text)
            {
                if (c == '\n')
                {
                    x = 0;
                    y += LineHeight;
                    continue;
                }
                var region = GetCharacterRegion(c);
                if (region == null)
                    continue;
                action(region, new Vector2(x + region.XOffset, y + region.YOffset));
                x += region.XAdvance;
            }
        }

        private float MeasureLine(string line)
        {
            var x = 0;
            var width = 0;
            foreach (var c in line)
            {
                var region = GetCharacterRegion(c);
                if (region == null)
                    continue;
                width = Math.Max(width, x + Math.Max(region.XOffset + region.Width, region.XAdvance));
                x += region.XAdvance;
            }
            return width;
        }
    }
}
