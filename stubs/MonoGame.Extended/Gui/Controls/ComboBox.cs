// Replacement of MonoGame.Extended written for this project: shows the selected item; a click
// opens the list of items under it, and a click on an item selects it.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended.BitmapFonts;

namespace MonoGame.Extended.Gui.Controls
{
    public class ComboBox : Control
    {
        private int _selectedIndex = -1;

        public ComboBox()
        {
            HorizontalTextAlignment = HorizontalAlignment.Left;
        }

        public List<object> Items { get; } = new List<object>();

        /// <summary>
        /// -1 selects nothing. A change raises SelectedIndexChanged.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (_selectedIndex == value) return;
                _selectedIndex = value;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The item at SelectedIndex; setting an item the list lacks selects nothing.
        /// </summary>
        public object SelectedItem
        {
            get => _selectedIndex >= 0 && _selectedIndex < Items.Count ? Items[_selectedIndex] : null;
            set => SelectedIndex = Items.IndexOf(value);
        }

        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// The text colour of the selected item in the open list.
        /// </summary>
        public Color SelectedItemColor { get; set; }

        /// <summary>
        /// The width of the open list; 0 makes it as wide as the box.
        /// </summary>
        public int DropDownWidth { get; set; }

        // The control at the top of this one's tree (a screen's content).
        internal Control Root
        {
            get
            {
                Control control = this;
                while (control.Parent != null)
                    control = control.Parent;
                return control;
            }
        }

        internal Rectangle DropDownRectangle
        {
            get
            {
                var bounds = BoundingRectangle;
                return new Rectangle(bounds.X, bounds.Bottom, DropDownWidth > 0 ? DropDownWidth : bounds.Width, ItemHeight * Items.Count);
            }
        }

        private int ItemHeight => (Font?.LineHeight ?? Skin.Default?.DefaultFont?.LineHeight ?? 0) + Padding.Height;

        public override Size GetContentSize(IGuiContext context)
        {
            var font = Font ?? context?.DefaultFont;
            var widest = Items.Select(i => MeasureText(font, i?.ToString()).Width).DefaultIfEmpty().Max();
            return new Size(widest, font?.LineHeight ?? 0);
        }

        internal override void OnClick(IGuiContext context)
        {
            var gui = context as GuiSystem;
            if (gui != null && Items.Count > 0)
                gui.OpenComboBox = this;
        }

        internal void SelectAt(Point point)
        {
            var index = (point.Y - DropDownRectangle.Y) / Math.Max(1, ItemHeight);
            if (index >= 0 && index < Items.Count)
                SelectedIndex = index;
        }

        internal override void DrawContent(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle clip)
        {
            DrawTextBlock(renderer, Font ?? context.DefaultFont, SelectedItem?.ToString(), ContentRectangle,
                IsEnabled ? TextColor : TextColor * 0.5f, clip);
        }

        internal void DrawDropDown(IGuiContext context, IGuiRenderer renderer)
        {
            var font = Font ?? context.DefaultFont;
            var list = DropDownRectangle;
            renderer.FillRectangle(list, BackgroundColor.A > 0 ? new Color(BackgroundColor, 255) : Color.Black);
            renderer.DrawRectangle(list, TextColor);
            var items = Items.ToList();
            for (var i = 0; i < items.Count; i++)
            {
                var row = new Rectangle(list.X + Padding.Left, list.Y + i * ItemHeight, list.Width - Padding.Width, ItemHeight);
                if (i == _selectedIndex)
                    renderer.FillRectangle(new Rectangle(list.X, row.Y, list.Width, row.Height), Color.Black * 0.35f);
                DrawTextBlock(renderer, font, items[i]?.ToString(), row, i == _selectedIndex ? SelectedItemColor : TextColor, list);
            }
        }
    }
}
