/*
 * Draws a horizontal weight bar for an inventory, with a "total/max" label to its right. A white
 * fill shows what the inventory already holds plus Additional. A segment for Weight, the amount
 * about to be added, follows it and turns red once the grand total passes the inventory's maximum.
 * Setting Weight or Additional recomputes the ratios and the label through CalculateRatio. Draw
 * only reads these cached values.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Gui.Controls
{
    public class WeightControl : Control
    {
        private Player _player;
        /// <summary>
        /// Grand total, including Weight, divided by MaxWeight; above 1 means the load would exceed
        /// the maximum.
        /// </summary>
        public float Ratio { get; private set; }
        private string _totalWeight;
        private float _weight;

        public float Weight
        {
            get
            {
                return _weight;
            }
            set
            {
                _weight = value;
                CalculateRatio();
            }
        }
        /// <summary>
        /// Held weight plus Additional over MaxWeight, capped at 1.02 so an overfull fill extends
        /// only slightly past the bar.
        /// </summary>
        private float _currentRatio;
        private Inventory _inventory;
        /// <summary>
        /// A leaf control with no children.
        /// </summary>
        public override IEnumerable<Control> Children => Enumerable.Empty<Control>();
        

        public float Additional
        {
            get
            {
                return _additional;
            }
            set
            {
                _additional = value;
                CalculateRatio();
            }
        }

        private float _additional;

        /// <summary>
        /// Uses the account player's inventory. _inventory is assigned before Weight because the
        /// Weight setter calls CalculateRatio, which reads it.
        /// </summary>
        public WeightControl(float addedWeight)
        {
            _player = Account.Instance.Player;
            _inventory = _player.Inventory;
            Weight = addedWeight;
            // Half the GUI width minus 40, but never more than 300 pixels wide.
            Size = new MonoGame.Extended.Size(Math.Min(GameConfig.GuiWidth / 2 - 40, 300), 20);
            BackgroundColor = Color.Transparent;
            Margin = new MonoGame.Extended.Thickness(5, 0);
            Offset = new Vector2(0, 4);
        }
        public WeightControl(Inventory inventory, float addedWeight)
        {
            _inventory = inventory;
            _player = Account.Instance.Player;
            Weight = addedWeight;
            Size = new MonoGame.Extended.Size(Math.Min(GameConfig.GuiWidth / 2 - 40, 300), 20);
            BackgroundColor = Color.Transparent;
            Margin = new MonoGame.Extended.Thickness(5, 0);
            Offset = new Vector2(0, 4);
        }
        public override MonoGame.Extended.Size GetContentSize(IGuiContext context)
        {
            return Size;
        }
        public override void Draw(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle? clippingRectange)
        {
            Color color = Color.Green;
            if(Ratio > 1)
            {
                color = Color.Red;
            }
            Vector2 point = new Vector2(Position.X + Margin.Width / 2, Position.Y - 4 + Margin.Height / 2);
            // The rightmost 80 pixels are kept free for the label drawn by DrawText.
            int weidth = Width - 80;
            renderer.DrawRectangle(new Rectangle((int)point.X, (int)point.Y + 4, weidth, 12), Color.Black, 2);
            // The fill sits 3 px inside the 2-px border. For example, with Width 300 the bar is
            // 220 wide, and a ratio of 0.4 gives a fill of (int)(216*0.4) = 86 px.
            Rectangle inventRect = new Rectangle(
                (int)point.X + 3, 
                (int)point.Y + 6, 
                (int)((weidth - 4) * _currentRatio), 
                8 - Margin.Height);
            renderer.FillRectangle(inventRect, _currentRatio > 1 ? Color.Red: Color.White);


            var addedPoint = point + new Vector2(Math.Max((weidth - 1 - (int)((weidth - 4) * Weight / _inventory.MaxWeight)), (weidth - 3) - (weidth -4) * (weidth/_inventory.MaxWeight) + 4), 6);
            // The added-weight segment starts exactly where the held-weight fill ends.
            addedPoint = new Vector2(inventRect.Right, inventRect.Top);
            // The width is rounded up, so any positive Weight shows at least one pixel. For
            // example, 216 * 20/100 = 43.2 becomes 44.
            Rectangle rectangle = new Rectangle((int)addedPoint.X, (int)addedPoint.Y, (int)Math.Ceiling((weidth  - 4) * (Weight / _inventory.MaxWeight)), 8 - Margin.Height);
            renderer.FillRectangle(rectangle, color);
            DrawText(context, renderer, deltaSeconds);
            base.Draw(context, renderer, deltaSeconds, clippingRectange);
        }

        private void DrawText(IGuiContext context, IGuiRenderer renderer, float deltaSeconds)
        {
            var text = _totalWeight;
            // Only the font of this text info is used by the draw call below.
            var textInfo = GetTextInfo(Font ?? context.DefaultFont, text, ContentRectangle, HorizontalTextAlignment, VerticalTextAlignment);
            Vector2 point = new Vector2(Position.X + (Width - 80 + 6) + Margin.Width / 2, Position.Y - 6 + Margin.Height / 2);
            textInfo.Size = new MonoGame.Extended.Size(10, 10);
            renderer.DrawText(textInfo.Font, _totalWeight, point, Color.White, Vector2.One);
        }

        /// <summary>
        /// Example: held weight 30, Additional 10, Weight 20, MaxWeight 100 gives a fill ratio of
        /// 0.4, the label "60/100" and a Ratio of 0.6.
        /// </summary>
        public void CalculateRatio()
        {
            float wasWeight = (_inventory.GetNowWeight() + _additional);
            _currentRatio = Math.Min(wasWeight / _inventory.MaxWeight, 1.02f);
            _totalWeight = (Weight + wasWeight).ToString() + "/" + _inventory.MaxWeight.ToString();
            Ratio = ((wasWeight) + Weight) / _inventory.MaxWeight;
        }
    }
}
