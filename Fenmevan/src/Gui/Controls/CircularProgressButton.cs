/*
 * Draws a progress ring around a button for one player stat, experience or health, as a polyline
 * of up to 180 points on an ellipse inset 2 from the button edge. Setting Player, or a stat change
 * spotted by Update each frame, runs UpdateProgress, which reads the stat, sets the percent text
 * or ring colour, and rebuilds the vertices. For health it also collects the player's negative
 * conditions, and Draw shows their count with an icon badge.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Controls
{
    public class CircularProgressButton : Button
    {
        private Player _player;
        private int _points;
        private int _maxPoints;
        private Vector2[] _vertices;
        /// <summary>
        /// Negative conditions of the player; filled only when StatType is Health.
        /// </summary>
        private List<Condition> _conditions; 

        public Player Player
        {
            set
            {
                // A null player clears the ring and the badge state, and UpdateProgress then
                // returns early.
                if (value == null)
                {
                    _vertices = new Vector2[0];
                    _conditions.Clear();
                }

                _player = value;
                UpdateProgress();
            }
        }

        public Color RingColor { get; set; }

        public GuiStatType StatType { get; set; }

        public int LineWidth { get; set; }

        private void UpdateProgress()
        {
            // A hidden control keeps its old ring; because _points is not refreshed, Update keeps
            // calling this until the control is visible.
            if (!IsVisible || _player == null)
                return;

            if (StatType == GuiStatType.Experience)
            {
                _points = _player.Stats.Exp;
                _maxPoints = _player.Stats.MaxExp;
            }
            else if (StatType == GuiStatType.Health)
            {
                _points = _player.Stats.Hp;
                _maxPoints = _player.Stats.MaxHp;

                float healthPercent = (float)_points / (float)_maxPoints;

                // Color clamps each channel to the range 0 to 1, so the ring is green at full
                // health, yellow at half and red at zero. For example, at 0.75 the colour is (0.5,
                // 1, 0).
                RingColor= new Color(2 * (1 - healthPercent), 2 * healthPercent, 0);
            }
            // The maximum is raised to at least 1 to avoid a zero divisor, and perc is capped at
            // 1, so experience beyond the maximum draws a full ring.
            float max = Math.Max(_maxPoints, 1);
            float perc = (float)Math.Min(_points / max, 1);

            BackgroundColor = Color.White;
            if (StatType == GuiStatType.Experience)
                Text = Math.Floor(perc * 100) + "%";

            InvalidateMeasure();

            int buttonWidth = Width;
            int buttonHeight = Height;
            // Each point covers two degrees, so 180 points make a full circle. For example, perc
            // 0.5 gives 90 points from 0 to 178 degrees: a half ring that starts right of centre
            // and runs clockwise on screen, because Y grows downwards.
            int totalPoints = (int)Math.Ceiling(perc * 180);

            if (totalPoints > 0)
            {
                _vertices = new Vector2[totalPoints];
            }
            else
                _vertices = new Vector2[0];

            // The centre comes from the current Position and Draw renders with zero offset, so the
            // ring is in absolute coordinates and follows a moved button only after the next
            // recompute.
            var center = new Point(Position.X + buttonWidth / 2, Position.Y + buttonHeight / 2);

            buttonWidth -= 4;
            buttonHeight -= 4;

            for (int ix = 0; ix < totalPoints; ix++)
            {

                float xPos = center.X + (float)Math.Cos(ix * 2 * Math.PI / 180) * (buttonWidth / 2f);

                float yPos = center.Y + (float)Math.Sin(ix * 2 * Math.PI / 180) * (buttonHeight / 2f);

                _vertices[ix] = new Vector2(xPos, yPos);
            }

            if (StatType == GuiStatType.Health)
                UpdateConditions();
        }

        private void UpdateConditions()
        {
            _conditions.Clear();

            foreach(var condition in _player.Conditions.GetList())
            {
                if(condition.Data.isNegative)
                    _conditions.Add(condition);
            }
        }
        public CircularProgressButton()
        {
            Font = GameConfig.Fonts["smallFont"];
            RingColor = Color.Cyan;
            StatType = GuiStatType.Experience;
            LineWidth = 6;
            _conditions = new List<Condition>();
        }

        public void Update(GameTime gameTime)
        {
            if (_player == null)
                return;

            // Experience recomputes when Exp or MaxExp changes; otherwise a dirty stats flag
            // triggers it, or, for health, a change in Hp or MaxHp. IsDirty is not cleared here.
            if (StatType == GuiStatType.Experience && (_points != _player.Stats.Exp || _maxPoints != _player.Stats.MaxExp))
                UpdateProgress();
            else if (_player.Stats.IsDirty || (StatType == GuiStatType.Health && (_points != _player.Stats.Hp || _maxPoints != _player.Stats.MaxHp)))
                UpdateProgress();
        }

        public override void Draw(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle? clippingRectange)
        {
            // Without a background region, the button body is transparent, so only the ring and
            // text show.
            if (BackgroundRegion == null)
                BackgroundColor = Color.Transparent;
            else
                BackgroundColor = Color.White;

            // With three or fewer vertices, which means perc at most 1/60, no ring is drawn.
            if (_vertices != null)
                if (_vertices.Length > 3)
                    renderer.DrawLine(Vector2.Zero, _vertices, RingColor, LineWidth, 1f);

            // When the condition list empties, the badge's icon and count are cleared.
            if(_conditions.Count > 0)
            {
                HotIcon = GameConfig.Atlas.GetRegion("pvp");
                HotIconOffset = new Point(20, 20);
                Text = _conditions.Count.ToString();
            }
            else if (HotIcon != null)
            {
                HotIcon = null;
                Text = string.Empty;
            }

            base.Draw(context, renderer, deltaSeconds, clippingRectange);
        }
    }
}
