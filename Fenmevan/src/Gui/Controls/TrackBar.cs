using System;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Microsoft.Xna.Framework;
using Fenmevan.Utils;

namespace Fenmevan.Gui.Controls
{
	/// <summary>
	/// Minus, plus and knob buttons are rebuilt on each layout, and the value maps linearly onto
	/// the pixel track between them.
	/// </summary>
	class TrackBar : LayoutControl
	{
		private Button _slideButton;
		public int MaxSlide { get; internal set; }
		private bool _pointerDown;
		/// <summary>The pointer position at the last pointer event.
		/// Used for calculating deltas for SlidePointerUp and SlidePointerMoved event handlers.</summary>
		private Point _pointerPosition;

		public event System.EventHandler ValueChanged;

		private int _value;
		/// <summary>The current value of the Slider. Must be between the minimum and maximum values.</summary>
		public int Value
		{
			get => _value;
			set
			{
				// Assigning the current value notifies nobody. Values are not clamped here.
				if (_value == value)
					return;

				_value = value;
				OnValueChanged(false);
			}
		}

		private int _min;
		/// <summary>The minimum value of the Slider.</summary>
		public int Min
		{
			get => _min;
			set
			{
				_min = value;
				_range = _max - _min;
			}
		}

		private int _max;
		/// <summary>The maximum value of the Slider.</summary>
		public int Max
		{
			get => _max;
			set
			{
				_max = value;
				_range = _max - _min;
				// MaxSlide follows Max, and the plus button does nothing while it is zero.
				MaxSlide = _max;
			}
		}

		private int _range;
		/// <summary>The orientation of the slider (Horizontal or Vertical).</summary>
		public Orientation Orientation { get; set; } = Orientation.Vertical;

		public TrackBar() : base()
		{
			IsLayoutRequired = true;
			_min = 0;
			Max = 100;
			_range = 100;
		}

		public bool IsSliding { get; private set; }

		private Point _sliderPosition;
		public Point SliderPosition
		{
			get => _sliderPosition;
			set
			{
				if (_sliderPosition == value) return;
				_sliderPosition = value;
				IsLayoutRequired = true;
			}
		}

		private float _sliderRange;


		protected override void Layout(IGuiContext context, Rectangle rectangle)
		{
			// Layout creates new buttons every time, so the old ones are removed first.
			Items.Clear();
			if (Orientation == Orientation.Horizontal)
			{
				// The track length is the width minus three square buttons (minus, plus, knob) and
				// a 2 px gap on each side, e.g. Width 300, Height 20 gives 300 - 60 - 4 = 236 px.
				_sliderRange = Width - (Height * 3) - 4;

				var minusButton = Skin.Default.Create<Button>("square-button", c => {
					c.Text = "-";
					c.Size = new MonoGame.Extended.Size(Height, Height);
					c.Position = Position;
				});
				var plusButton = Skin.Default.Create<Button>("square-button", c => {
					c.Text = "+";
					c.Size = new MonoGame.Extended.Size(Height, Height);
					c.Position = this.Position + new Point(Width - Height, 0);
				});
				_slideButton = Skin.Default.Create<Button>("square-button", c => {
					c.Name = "trackButton";
					c.Size = new MonoGame.Extended.Size(Height, Height);
					// The knob offset is Height + 2 + _sliderRange / _range * (Value - Min), e.g.
					// 20 + 2 + 236 / 100 * 50 = 140 px from the left edge.
					c.Position = Position + new Point((int)(Height + 2 + (_sliderRange / _range * (Value - Min))), 0);
				});
				if (System.Single.IsInfinity(_slideButton.Position.X)) _slideButton.Position = new Point(Height + 2, 0);

				minusButton.PointerUp += MinusPointerUp;
				plusButton.PointerUp += PlusPointerUp;
				_slideButton.PointerMoved += SlidePointerMoved;
				_slideButton.PointerUp += SlidePointerUp;
				Items.Add(new Control[] { plusButton, minusButton, _slideButton });
			}
			else
			{
				_sliderRange = Height - (Width * 3) - 4;
				var plusButton = Skin.Default.Create<Button>("square-button", c => {
					c.Content = "+";
					c.Size = new MonoGame.Extended.Size(Width, Width);
					c.Position = Position + new Point(0, Height - Width);
				});
				var minusButton = Skin.Default.Create<Button>("square-button", c => {
					c.Content = "-";
					c.Size = new MonoGame.Extended.Size(Width, Width);
					c.Position = Position;
				});
				_slideButton = Skin.Default.Create<Button>("square-button", c => {
					c.Content = " ";
					c.Size = new MonoGame.Extended.Size(Width, Width);
					c.Position = Position + new Point(0, (int)(Width + 2 + (_sliderRange / _range * (Value - Min))));
				});

				minusButton.PointerUp += MinusPointerUp;
				plusButton.PointerUp += PlusPointerUp;
				_slideButton.PointerDown += SlidePointerDown;
				_slideButton.PointerMoved += SlidePointerMoved;
				_slideButton.PointerUp += SlidePointerUp;

				Items.Add(new Control[] { plusButton, minusButton, _slideButton });
			}

			var screen = context as GuiSystem;
			_slideButton.PointerDown += SlidePointerDown;
			// Listening on the active screen keeps a drag tracking and ending even after the
			// pointer leaves the knob. The context must be a GuiSystem.
			screen.ActiveScreen.PointerUp -= SlidePointerUp;
			screen.ActiveScreen.PointerUp += SlidePointerUp;
			screen.ActiveScreen.PointerMoved -= SlidePointerMoved;
			screen.ActiveScreen.PointerMoved += SlidePointerMoved;
			IsLayoutRequired = false;
		}

		private void PlusPointerUp(object sender, PointerEventArgs e)
		{
			if (MaxSlide == 0) return;
			int currentBatchX = 1;
			if (Orientation == Orientation.Horizontal)
			{
				int rv = (int)Math.Round(_slideButton.Position.X + (_sliderRange / _range), 0);
				float sBX = Math2.Clamp((float)(Position.X + Height + 2), Position.X + Height + 2 + _sliderRange, rv);
				_slideButton.Position = new Point((int)sBX, _slideButton.Position.Y);
			}
			else
			{
				int rv = (int)Math.Round(_slideButton.Position.Y + (_sliderRange / _range), 0);
				float sBY = Math2.Clamp((float)(Position.Y + Width + 2), Position.Y + Width + 2 + _sliderRange, rv);
				_slideButton.Position = new Point(_slideButton.Position.X, (int)sBY);
			}

			// _value is written directly because the knob was already moved above. Going through
			// Value would resync it a second time, so the event is raised by hand.
			int rValue = Math.Min(Value + currentBatchX, Max);
			if (MaxSlide > 0)
			{ if (rValue <= Max) _value = rValue; }
			else return; //no need to change Value and/or fire ValueChanged.
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}

		private void MinusPointerUp(object sender, PointerEventArgs e)
		{
			int currentBatchX = 1;
			if (Orientation == Orientation.Horizontal)
			{
				int rv = (int)Math.Round(_slideButton.Position.X - (_sliderRange / _range), 0);
				float sBX = Math2.Clamp((float)(Position.X + Height + 2), Position.X + Height + 2 + _sliderRange, rv);
				_slideButton.Position = new Point((int)sBX, _slideButton.Position.Y);
			}
			else
			{
				int rv = (int)Math.Round(_slideButton.Position.Y - (_sliderRange / _range), 0);
				float sBY = Math2.Clamp((float)(Position.Y + Width + 2), Position.Y + Width + 2 + _sliderRange, rv);
				_slideButton.Position = new Point(_slideButton.Position.X, (int)sBY);
			}

			int rValue = Math.Min(Value - currentBatchX, Max);
			// At Min the value stays and no event fires.
			if (rValue >= Min) _value = rValue;
			else return; //no need to change Value and/or fire ValueChanged.
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}

		private void SlidePointerMoved(object sender, PointerEventArgs e)
		{
			// Moves count only after a left-button press on the knob.
			if (!_pointerDown) return;
			if (Orientation == Orientation.Horizontal)
			{
				// The result is the new knob X, kept on the track, not a difference.
				float delta = Math2.Clamp((float)(Position.X + Height + 2), Position.X + Height + 2 + _sliderRange,
					_slideButton.Position.X + (e.Position.X - _pointerPosition.X));
				// With MaxSlide at zero or below, the knob cannot move right.
				if ((delta > _slideButton.Position.X) && (MaxSlide <= 0)) return;
				_slideButton.Position = new Point((int)delta, _slideButton.Position.Y);
			}
			else
			{
				float delta = Math2.Clamp((float)(Position.Y + Width + 2), Position.Y + Width + 2 + _sliderRange,
					_slideButton.Position.Y + (e.Position.Y - _pointerPosition.Y));
				if ((delta > _slideButton.Position.Y) && (MaxSlide <= 0)) return;
				_slideButton.Position = new Point(_slideButton.Position.X, (int)delta);
			}
			// Updated only once a move is applied, so a blocked move carries into the next one.
			_pointerPosition = e.Position;
			OnValueChanged(true);
		}

		private void SlidePointerDown(object sender, PointerEventArgs e)
		{
			// Other buttons neither start a drag nor reset the stored pointer position.
			if (e.Button == MonoGame.Extended.Input.MouseButton.Left)
				_pointerDown = true;
			else return;
			_pointerPosition = e.Position;
		}

		private void SlidePointerUp(object sender, PointerEventArgs e)
		{
			if (!_pointerDown) return;
			_pointerDown = false;
			// On release the knob snaps to the pixel of the whole-number value, e.g. ratio 2.36
			// and value 37 gives 87.32, truncated to 87.
			float ratio = _sliderRange / _range;
			if (Orientation == Orientation.Horizontal)
			{
				int newX = (int)(Position.X + Height + 2 + (_value - Min) * ratio);
				_slideButton.Position = new Point(newX, _slideButton.Position.Y);
			}
			else
			{
				int newY = (int)(Position.Y + Width + 2 + (_value - Min) * ratio);
				_slideButton.Position = new Point(_slideButton.Position.X, newY);
			}
		}

		/// <summary>
		/// The track is drawn before the base draws the buttons, so the buttons lie on top.
		/// </summary>
		public override void Draw(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle? clippingRectange = null)
		{
			var pos = new Vector2(Position.X, Position.Y);
			if (Orientation == Orientation.Horizontal)
			{
				renderer.DrawRectangle(
					new Rectangle((int)pos.X + Height + 1, (int)pos.Y + (Height / 2) - 2, (int)Width - Height * 2 - 2, 6),
					Color.Black);
				renderer.FillRectangle(
					new Rectangle((int)pos.X + Height + 2, (int)pos.Y + (Height / 2) - 1, (int)Width - Height * 2 - 4, 4),
					Color.Gray);
			}
			else
			{
				renderer.DrawRectangle(
					new Rectangle((int)pos.X + (Width / 2) - 2, (int)pos.Y + Width + 1, 6, (int)Height - Width * 2 - 2),
					Color.Black);
				renderer.FillRectangle(
					new Rectangle((int)pos.X + (Width / 2) - 1, (int)pos.Y + Width + 2, 4, (int)Height - Width * 2 - 4),
					Color.Gray);
			}
			base.Draw(context, renderer, deltaSeconds, clippingRectange);
		}

		/// <summary>
		/// false moves the knob to match the value, and true derives the value from the knob. The
		/// event fires in both cases, but never before the first layout creates the knob.
		/// </summary>
		protected void OnValueChanged(bool isSliding)
		{
			if (_slideButton == null)
				return;

			if (!isSliding)
			{
				//sync slide button position with our current value.
				float ratio = _sliderRange / _range;
				if (Orientation == Orientation.Horizontal)
				{
					int newX = (int)(Position.X + Height + 2 + (_value - Min) * ratio);
					if (_slideButton.Position.X != newX)
					{
						_slideButton.Position = new Point(newX, _slideButton.Position.Y);
						isSliding = false;
					}
				}
				else
				{
					int newY = (int)(Position.Y + Width + 2 + (_value - Min) * ratio);
					if (_slideButton.Position.Y != newY)
					{
						_slideButton.Position = new Point(_slideButton.Position.X, newY);
						IsSliding = false;
					}
				}
			}
			else
			{
				//sync our current value with the slide button position.
				int value = 0;
				if (Orientation == Orientation.Horizontal)
					value = Min + (int)Math.Round((_slideButton.Position.X - Height - 2 - Position.X) / _sliderRange * _range, 0);
				else
					value = Min + (int)Math.Round((_slideButton.Position.Y - Width - 2 - Position.Y) / _sliderRange * _range, 0);
				if (value != _value)
				{
					// The value rises to at least Min and to at most MaxSlide above its previous
					// value.
					int clampValue = Math.Max(value, Min);
					_value = Math.Min(clampValue, _value + MaxSlide);
				}
			}
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}

		public override MonoGame.Extended.Size GetContentSize(IGuiContext context)
			=> new MonoGame.Extended.Size(Width, Height);
	}
}
