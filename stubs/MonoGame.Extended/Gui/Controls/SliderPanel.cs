// Replacement of MonoGame.Extended written for this project: a clipped panel whose items, stacked
// in its orientation, scroll when dragged (SliderPosition is the scroll offset, 0 or below).
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Gui.Controls
{
    public class SliderPanel : LayoutControl
    {
        // How far the pointer moves before a press counts as a drag rather than a tap.
        private const int SlideThreshold = 5;
        // Speed of AnimateSlide, in pixels a second.
        private const float AnimationSpeed = 1500f;

        private Orientation _orientation = Orientation.Vertical;
        private Point _sliderPosition;
        private Point _dragStart;
        private Point _dragStartPosition;
        private bool _isDragging;
        private Point? _animationTarget;

        public SliderPanel()
        {
        }

        public Orientation Orientation
        {
            get => _orientation;
            set
            {
                if (_orientation == value) return;
                _orientation = value;
                IsLayoutRequired = true;
            }
        }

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

        /// <summary>
        /// True once a drag has moved the panel, until the pointer has come up: a click that ends
        /// a drag can tell.
        /// </summary>
        public bool IsSliding { get; private set; }

        /// <summary>
        /// After a drag, the panel comes to rest with an item at its start, then raises OnSnap.
        /// </summary>
        public bool DoesSnap { get; set; }

        /// <summary>
        /// Dragging does nothing; only code moves the panel.
        /// </summary>
        public bool PreventSlide { get; set; }

        public event EventHandler OnSnap;

        /// <summary>
        /// Scrolls smoothly to the position.
        /// </summary>
        public void AnimateSlide(Point position)
        {
            _animationTarget = position;
        }

        /// <summary>
        /// Puts the child at its place for the current scroll offset (on the next layout, which
        /// this asks for).
        /// </summary>
        public void SetSlide(Control control)
        {
            IsLayoutRequired = true;
        }

        public override Size GetContentSize(IGuiContext context)
        {
            var sizes = Items.Where(c => c.IsVisible).Select(c => c.GetDesiredSize(context)).ToList();
            if (Orientation == Orientation.Vertical)
                return new Size(sizes.Select(s => s.Width).DefaultIfEmpty().Max(), sizes.Sum(s => s.Height));
            return new Size(sizes.Sum(s => s.Width), sizes.Select(s => s.Height).DefaultIfEmpty().Max());
        }

        protected override void Layout(IGuiContext context, Rectangle rectangle)
        {
            var x = rectangle.X + SliderPosition.X;
            var y = rectangle.Y + SliderPosition.Y;
            foreach (var item in Items.Where(c => c.IsVisible))
            {
                var size = item.GetDesiredSize(context);
                if (Orientation == Orientation.Vertical)
                {
                    LayoutHelper.PlaceControl(context, item, new Rectangle(x, y, rectangle.Width, size.Height));
                    y += size.Height;
                }
                else
                {
                    LayoutHelper.PlaceControl(context, item, new Rectangle(x, y, size.Width, rectangle.Height));
                    x += size.Width;
                }
            }
        }

        public override void Update(IGuiContext context, float deltaSeconds)
        {
            if (_animationTarget.HasValue)
            {
                var target = _animationTarget.Value;
                var distance = (target - SliderPosition).ToVector2();
                var step = AnimationSpeed * deltaSeconds;
                if (distance.Length() <= step)
                {
                    SliderPosition = target;
                    _animationTarget = null;
                }
                else
                {
                    var moved = SliderPosition.ToVector2() + Vector2.Normalize(distance) * step;
                    SliderPosition = new Point((int)moved.X, (int)moved.Y);
                }
            }
            base.Update(context, deltaSeconds);
        }

        internal void BeginDrag(Point position)
        {
            IsSliding = false;
            _isDragging = !PreventSlide;
            _dragStart = position;
            _dragStartPosition = SliderPosition;
        }

        /// <summary>
        /// Follows the pointer along the panel's axis, kept between the first and the last item.
        /// </summary>
        internal void Drag(IGuiContext context, Point position)
        {
            if (!_isDragging) return;
            var moved = Orientation == Orientation.Vertical ? position.Y - _dragStart.Y : position.X - _dragStart.X;
            if (!IsSliding && Math.Abs(moved) < SlideThreshold) return;
            IsSliding = true;
            _animationTarget = null;

            var content = GetContentSize(context);
            var view = ContentRectangle;
            if (Orientation == Orientation.Vertical)
                SliderPosition = new Point(SliderPosition.X, Clamp(_dragStartPosition.Y + moved, view.Height - content.Height));
            else
                SliderPosition = new Point(Clamp(_dragStartPosition.X + moved, view.Width - content.Width), SliderPosition.Y);
        }

        internal void EndDrag(IGuiContext context)
        {
            if (!_isDragging) return;
            _isDragging = false;
            var wasSliding = IsSliding;
            IsSliding = false;
            if (!wasSliding || !DoesSnap) return;

            // The item edge nearest the panel's start becomes the start.
            var offset = 0;
            var best = 0;
            var current = Orientation == Orientation.Vertical ? -SliderPosition.Y : -SliderPosition.X;
            foreach (var item in Items.Where(c => c.IsVisible))
            {
                if (Math.Abs(offset - current) < Math.Abs(best - current))
                    best = offset;
                var size = item.GetDesiredSize(context);
                offset += Orientation == Orientation.Vertical ? size.Height : size.Width;
            }
            SliderPosition = Orientation == Orientation.Vertical ? new Point(SliderPosition.X, -best) : new Point(-best, SliderPosition.Y);
            OnSnap?.Invoke(this, EventArgs.Empty);
        }

        private static int Clamp(int position, int lowest)
        {
            return Math.Max(Math.Min(lowest, 0), Math.Min(0, position));
        }
    }
}
