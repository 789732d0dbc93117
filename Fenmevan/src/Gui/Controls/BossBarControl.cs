/*
 * Draws a fixed-size bar made of up to ten coloured segments laid end to end inside a black frame.
 * The constructor gives segment i a fixed colour by index. In Draw, each byte value is read as a
 * percentage of a 150-pixel track. Values past index 9 keep default(Color) and so draw with that
 * colour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.WorldContent;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Gui.Controls
{
	public class BossBarControl : Control
	{
		private byte[] _values;
		private Color[] _colors;
		/// <summary>
		/// The bar draws everything itself and has no child controls.
		/// </summary>
		public override IEnumerable<Control> Children { get => Enumerable.Empty<Control>(); }
		public BossBarControl(byte[] values)
		{
			this._values = values;
			
			// 154 wide leaves room for the 150-pixel track plus the 3-pixel left inset and the
			// frame.
			this.Size = new Size(154, 10);

			this.BackgroundColor = Color.Transparent;

			_colors = new Color[_values.Length];
			if(_values.Length > 0)
				_colors[0] = GetColor(0x2E66AEFF);
			if (_values.Length > 1)
				_colors[1] = GetColor(0xF76A2EFF);
			if (_values.Length > 2)
				_colors[2] = GetColor(0xF2DD64FF);
			if (_values.Length > 3)
				_colors[3] = GetColor(0xBC3A52FF);

			if (_values.Length > 4)
				_colors[4] = GetColor(0x219F6CFF);
			if (_values.Length > 5)
				_colors[5] = GetColor(0x7032C6FF);
			if (_values.Length > 6)
				_colors[6] = GetColor(0xAE6F2BFF);

			if (_values.Length > 7)
				_colors[7] = GetColor(0x86D274FF);
			if (_values.Length > 8)
				_colors[8] = GetColor(0x1CAEBFFF);
			if (_values.Length > 9)
				_colors[9] = GetColor(0x9A8897FF);
		}

		/// <summary>
		/// Splits a packed uint from high byte to low into red, green, blue and alpha, e.g.
		/// 0x11223344 gives r 0x11, g 0x22, b 0x33, a 0x44.
		/// </summary>
		private Color GetColor(uint argb)
		{
			return new Color(
						(byte)((argb & 0xFF000000) >> 24),
						(byte)((argb & 0x00FF0000) >> 16),
						(byte)((argb & 0x0000FF00) >> 8),
						(byte)((argb & 0x000000FF)));
		}

		/// <summary>
		/// The size is fixed at construction, so layout gets the same size whatever the content.
		/// </summary>
		public override Size GetContentSize(IGuiContext context)
		{
			return this.Size;
		}
		public override void Draw(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle? clippingRectange)
		{
			// Shifting up 4 and adding 4 back below puts the frame at Position.Y and the segments
			// 2 pixels lower.
			var basePosition = new Vector2((float)Position.X, (float)(Position.Y - 4));

			renderer.DrawRectangle(new Rectangle((int)basePosition.X + 1, (int)basePosition.Y + 4, this.Width, 12), Color.Black, 2, null);

			var startSpace = 0;
			for (int i = 0; i < _values.Length; i++)
			{
				// Width is value/100*150, truncated, e.g. values {50, 30} give a 75-pixel segment
				// at X+3 and a 45-pixel one at X+78; a value of 33 gives 49.
				Rectangle sRectangle = new Rectangle((int)basePosition.X + startSpace + 3, (int)basePosition.Y + 6, (int)((_values[i] / 100f) * 150), 8);
				renderer.FillRectangle(sRectangle, _colors[i], null); 
				// Adds the same truncated width, so each segment starts exactly where the last one
				// ended.
				startSpace += (int)((_values[i] / 100f) * 150);
			}

			base.Draw(context, renderer, deltaSeconds, clippingRectange);
		}

		private void DrawText(IGuiContext context, IGuiRenderer renderer, float deltaSeconds)
		{
		}

		private void CalculateRatio()
		{
		}
	}
}
