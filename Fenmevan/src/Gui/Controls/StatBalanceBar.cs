/*
 * Draws a fixed 133 by 14 bar for one player stat. The bar is a 128-column gradient that runs from
 * red to green at the centre and back to red, with a white marker on top. For Mp, Agility and
 * Accuracy the marker stays at the centre. For the other stats it moves by how far the stat sits
 * from the player's level, clamped to the bar ends.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Entities.Systems;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Controls
{
    public class StatBalanceBar : Control
    {
        private Player _player;

        private StatIndex _stat;

        /// <summary>
        /// The bar has no child controls, and its content size is its own fixed Size.
        /// </summary>
        public override IEnumerable<Control> Children => Enumerable.Empty<Control>();
        public StatBalanceBar(StatIndex stat)
        {
            _player = Account.Instance.Player;
            Size = new Size(133, 14);
            BackgroundColor = Color.Transparent;
            _stat = stat;
        }

        public override Size GetContentSize(IGuiContext context)
        {
            return Size;
        }

        public override void Draw(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle? clippingRectange)
        {
            var rect = new Vector2(Origin.X + Position.X, Origin.Y + Position.Y - 4);
            var r = new Rectangle((int)rect.X + 1, (int)rect.Y + 4, Width, 12);
            // Nothing is drawn when the 12-pixel-high frame lies outside the clipping rectangle.
            if (!clippingRectange.Value.Intersects(r)) return;
            renderer.DrawRectangle(r, Color.Black, 2, clippingRectange);
            var colors = GetGradients(Color.Red, Color.LawnGreen, 64).ToList();

            //Draw to middle
            for (int i = 0; i < 64; i++) renderer.FillRectangle(new Rectangle((int)rect.X + i + 3, (int)rect.Y + 6, 1, 8), colors[i], clippingRectange);

            //Draw back
            for (int i = 64; i < 128; i++) renderer.FillRectangle(new Rectangle((int)rect.X + i + 3, (int)rect.Y + 6, 1, 8), colors[(63 - (i - 64))], clippingRectange);

            DrawCenterBar(renderer, rect, clippingRectange);
            base.Draw(context, renderer, deltaSeconds, clippingRectange);
        }

        private void DrawCenterBar(IGuiRenderer renderer, Vector2 position, Rectangle? clippingRectange)
        {
            float pos = 64;
            if (_stat == StatIndex.Mp || _stat == StatIndex.Agility || _stat == StatIndex.Accuracy)
                renderer.FillRectangle(new Rectangle((int)position.X + (int)pos + 3, (int)position.Y + 4, 2, 12), Color.White);
            else
            {
                short level = Account.Instance.Player.Level;
                int stat = _player.Stats.GetStat(_stat);
                // HP is turned into a level-like value first: level 10 with 150 HP gives (150 - 50
                // - 50) / 5 + 10 = 20.
                if (_stat == StatIndex.Hp)
                    stat = (stat - 50 - (level * 5)) / 5 + level;

                int val = stat - level;
                // Half the level spans half the bar. Below level 2, inc is held at 1.
                int inc = level < 2 ? 1 : level / 2;
                float pixelInc = 64f / inc;

                // Level 10 with stat 12 gives val 2, inc 5 and pixelInc 12.8, so pos is 89.6 and
                // the marker is drawn at column 89. The HP example above gives val 10 and pos 192,
                // which is clamped to 128. A stat equal to the level stays at 64.
                pos = val * pixelInc + 64;
                if (pos < 0) pos = 0;
                else if (pos > 128) pos = 128;

                renderer.FillRectangle(new Rectangle((int)position.X + (int)pos + 3, (int)position.Y + 4, 2, 12), Color.White, clippingRectange);

            }
        }



        /// <summary>
        /// Each channel step is the integer difference divided by steps - 1, truncated. Red to
        /// LawnGreen over 64 steps gives stepR = -131 / 63 = -2 and stepG = 252 / 63 = 4, so the
        /// last color is (129, 252, 0). Alpha is not stepped, and each color uses the three-channel
        /// constructor, which makes it opaque.
        /// </summary>
        public IEnumerable<Color> GetGradients(Color start, Color end, int steps)
        {
            int stepA = (((end.A - start.A) / (steps - 1)));
            int stepR = (((end.R - start.R) / (steps - 1)));
            int stepG = (((end.G - start.G) / (steps - 1)));
            int stepB = (((end.B - start.B) / (steps - 1)));

            for (int i = 0; i < steps; i++)
            {
                yield return new Color(start.R + (stepR * i), start.G + (stepG * i), start.B + (stepB * i));
            }

        }

        private void DrawText(IGuiContext context, IGuiRenderer renderer, float deltaSeconds)
        {
                      

        }

        private void CalculateRatio()
        {
            
        }
    }
}
