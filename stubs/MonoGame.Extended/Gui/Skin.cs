// Replacement of MonoGame.Extended written for this project: the skin, named styles that set
// control properties, read from a JSON file.
//
// The file (Content/gui/gui-skin.json, read by Skin.FromFile as a title file) is one JSON object:
// {
//   "Atlas": "gui/graphics-atlas",
//   "Fonts": [ "gui/Roboto_Regular", "gui/Roboto_Bold" ],
//   "Styles": {
//     "white-label": { "TextColor": "White" },
//     "square-button": { "BackgroundColor": "#303030", "BorderColor": "White", "BorderThickness": 1, "Padding": 4 },
//     "dialog": { "HorizontalAlignment": "Centre", "VerticalAlignment": "Centre", "BackgroundRegion": "dialog" }
//   }
// }
// Atlas is the content name of the TextureAtlas whose regions styles name (optional). Fonts are
// content names of BitmapFonts; Fonts[0] is the default font. Each style maps property names of
// the controls to values, converted by the property's type:
//   Color                          a colour name ("White", "Transparent") or "#RRGGBB" / "#RRGGBBAA"
//   Thickness                      a number (every side), or [all], [leftRight, topBottom], [left, top, right, bottom]
//   Size, Size2, Point, Vector2    [width, height] or [x, y]
//   BitmapFont                     a content name ("gui/Roboto_Bold")
//   TextureRegion2D                a region name of the atlas
//   enums                          the member name ("Centre", "Horizontal")
//   numbers, true/false, strings   as they are
// A property the control lacks is skipped, so one style can serve several control types. The
// file may hold comments and trailing commas.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.TextureAtlases;

namespace MonoGame.Extended.Gui
{
    public class Skin
    {
        private readonly ContentManager _content;
        private readonly TextureAtlas _atlas;
        private readonly Dictionary<string, ControlStyle> _styles = new Dictionary<string, ControlStyle>();

        private Skin(ContentManager content, JsonElement root)
        {
            _content = content;
            if (root.TryGetProperty("Atlas", out var atlas))
                _atlas = content.Load<TextureAtlas>(atlas.GetString());
            Fonts = root.TryGetProperty("Fonts", out var fonts)
                ? fonts.EnumerateArray().Select(f => content.Load<BitmapFont>(f.GetString())).ToList()
                : new List<BitmapFont>();
            if (root.TryGetProperty("Styles", out var styles))
                foreach (var style in styles.EnumerateObject())
                    _styles[style.Name] = new ControlStyle(this, style.Value.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.Clone()));
        }

        /// <summary>
        /// The skin the game's controls are built with.
        /// </summary>
        public static Skin Default { get; set; }

        public IList<BitmapFont> Fonts { get; }
        public BitmapFont DefaultFont => Fonts.Count > 0 ? Fonts[0] : null;

        public static Skin FromFile(ContentManager contentManager, string path)
        {
            using (var stream = TitleContainer.OpenStream(path))
            using (var document = JsonDocument.Parse(stream, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                return new Skin(contentManager, document.RootElement.Clone());
        }

        /// <summary>
        /// The style of that name; a name the skin lacks throws KeyNotFoundException.
        /// </summary>
        public ControlStyle GetStyle(string name)
        {
            if (!_styles.TryGetValue(name, out var style))
                throw new KeyNotFoundException($"The skin has no style '{name}'.");
            return style;
        }

        /// <summary>
        /// A new control with the style applied, then handed to onCreate.
        /// </summary>
        public T Create<T>(string template, Action<T> onCreate) where T : Control, new()
        {
            var control = new T();
            GetStyle(template).Apply(control);
            onCreate(control);
            return control;
        }

        internal object Convert(JsonElement value, Type type)
        {
            if (type == typeof(Color))
                return ToColor(value.GetString());
            if (type == typeof(Thickness))
            {
                if (value.ValueKind == JsonValueKind.Number)
                    return new Thickness(value.GetInt32());
                var sides = value.EnumerateArray().Select(v => v.GetInt32()).ToArray();
                return sides.Length == 1 ? new Thickness(sides[0])
                    : sides.Length == 2 ? new Thickness(sides[0], sides[1])
                    : new Thickness(sides[0], sides[1], sides[2], sides[3]);
            }
            if (type == typeof(Size) || type == typeof(Size2) || type == typeof(Point) || type == typeof(Vector2))
            {
                var pair = value.EnumerateArray().Select(v => v.GetSingle()).ToArray();
                if (type == typeof(Size)) return new Size((int)pair[0], (int)pair[1]);
                if (type == typeof(Size2)) return new Size2(pair[0], pair[1]);
                if (type == typeof(Point)) return new Point((int)pair[0], (int)pair[1]);
                return new Vector2(pair[0], pair[1]);
            }
            if (type == typeof(BitmapFont))
                return _content.Load<BitmapFont>(value.GetString());
            if (typeof(TextureRegion2D).IsAssignableFrom(type))
                return _atlas.GetRegion(value.GetString());
            if (type.IsEnum)
                return Enum.Parse(type, value.GetString());
            return value.Deserialize(type);
        }

        private static Color ToColor(string text)
        {
            if (!text.StartsWith("#"))
                return (Color)typeof(Color).GetProperty(text, BindingFlags.Public | BindingFlags.Static).GetValue(null);
            var hex = System.Convert.ToUInt32(text.Substring(1), 16);
            if (text.Length == 7)
                return new Color((int)(hex >> 16) & 0xFF, (int)(hex >> 8) & 0xFF, (int)hex & 0xFF);
            return new Color((int)(hex >> 24) & 0xFF, (int)(hex >> 16) & 0xFF, (int)(hex >> 8) & 0xFF, (int)hex & 0xFF);
        }
    }

    /// <summary>
    /// One named style of the skin: property values set on a control, and taken back.
    /// </summary>
    public class ControlStyle
    {
        private readonly Skin _skin;
        private readonly Dictionary<string, JsonElement> _setters;
        private readonly ConcurrentDictionary<(string, Type), object> _values = new ConcurrentDictionary<(string, Type), object>();
        private readonly ConditionalWeakTable<Control, Dictionary<PropertyInfo, object>> _previousValues =
            new ConditionalWeakTable<Control, Dictionary<PropertyInfo, object>>();

        internal ControlStyle(Skin skin, Dictionary<string, JsonElement> setters)
        {
            _skin = skin;
            _setters = setters;
        }

        /// <summary>
        /// Sets the style's values on the control, remembering what they replace.
        /// </summary>
        public void Apply(Control control)
        {
            var previous = new Dictionary<PropertyInfo, object>();
            foreach (var setter in _setters)
            {
                var property = FindProperty(control.GetType(), setter.Key);
                if (property == null) continue;
                previous[property] = property.GetValue(control);
                var value = _values.GetOrAdd((setter.Key, property.PropertyType), key => _skin.Convert(setter.Value, key.Item2));
                property.SetValue(control, value);
            }
            _previousValues.AddOrUpdate(control, previous);
        }

        /// <summary>
        /// Puts back the values the last Apply of this style replaced on the control.
        /// </summary>
        public void Revert(Control control)
        {
            if (!_previousValues.TryGetValue(control, out var previous)) return;
            _previousValues.Remove(control);
            foreach (var value in previous)
                value.Key.SetValue(control, value.Value);
        }

        // The most derived writable property of that name (a subclass may hide one with new).
        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.CanWrite)
                    return property;
            }
            return null;
        }
    }
}
