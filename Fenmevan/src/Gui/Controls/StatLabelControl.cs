/*
 * One row of a stat-point allocation view: a coloured "Stat: value" label beside a track bar whose
 * range is the number of unspent points. Moving the bar turns its position into a new stat value
 * on top of the current player's base stat, spends the points used, and raises StatChanged with
 * the points left. Hp and Mp move five stat units per point and the other stats one. The owner can
 * then pass a new point count back through RefreshStats.
 */
namespace Fenmevan.Gui.Controls
{
    internal class StatLabelControl : MonoGame.Extended.Gui.Controls.StackPanel
    {
        private TrackBar _trackBar;
        private MonoGame.Extended.Gui.Controls.Label _statLabel;
        private MonoGame.Extended.TextureAtlases.TextureRegion2D _plusImage;
        private WorldContent.StatIndex _stat;
        /// <summary>
        /// Raised after each accepted change, carrying the number of points still unspent.
        /// </summary>
        public event System.EventHandler<int> StatChanged;
        public WorldContent.StatIndex Stat
        {
            get
            {
                return _stat;
            }
            set
            {
                _stat = value;
            }
        }
        private int _pointsToDistribute;
        /// <summary>
        /// Stat value as displayed, including any points allocated through the bar.
        /// </summary>
        public int Value { get; set; }
        public StatLabelControl(MonoGame.Extended.TextureAtlases.TextureAtlas atlas, WorldContent.StatIndex stat, int value, int pointToDist)
        {
            _pointsToDistribute = pointToDist;
            // The atlas must contain a region named "plus".
            _plusImage = atlas.GetRegion("plus");
            _stat = stat;
            Value = value;
            Load();
        }
        public void Load()
        {
            // Clearing first lets Load be called again without duplicating the label and bar.
            Items.Clear();
            Orientation = MonoGame.Extended.Gui.Orientation.Horizontal;
            HorizontalAlignment = MonoGame.Extended.Gui.HorizontalAlignment.Left;

            var statColor = new System.Collections.Generic.Dictionary<WorldContent.StatIndex, Microsoft.Xna.Framework.Color>
            {
                { WorldContent.StatIndex.Hp, Microsoft.Xna.Framework.Color.LimeGreen },
                { WorldContent.StatIndex.Mp, Microsoft.Xna.Framework.Color.DodgerBlue },
                { WorldContent.StatIndex.Agility, Microsoft.Xna.Framework.Color.White },
                { WorldContent.StatIndex.Defense, Microsoft.Xna.Framework.Color.Tan },
                { WorldContent.StatIndex.Strength, Microsoft.Xna.Framework.Color.Tomato },
                { WorldContent.StatIndex.Magic, Microsoft.Xna.Framework.Color.Cyan },
                { WorldContent.StatIndex.Dexterity, Microsoft.Xna.Framework.Color.Yellow },
                { WorldContent.StatIndex.Accuracy, Microsoft.Xna.Framework.Color.Magenta }
            };
            // Only the eight stats listed have colours; any other stat throws before any control
            // is built.
            if (!statColor.ContainsKey(Stat))
                throw new System.Exception("Stat not found.");

            _statLabel = MonoGame.Extended.Gui.Skin.Default.Create<MonoGame.Extended.Gui.Controls.Label>("white-label",
                c =>
                {
                    // The label and the bar are named after the stat, and the change handlers
                    // parse that name back into a StatIndex.
                    c.Name = Stat.ToString();
                    c.TextColor = statColor[Stat];
                    c.Text = Stat.ToString() + ": " + Value.ToString();
                    c.Size = new MonoGame.Extended.Size(120, 40);
                });
            _trackBar = new TrackBar
            {
                Size = new MonoGame.Extended.Size(150, 30),
                Orientation = MonoGame.Extended.Gui.Orientation.Horizontal,
                Min = 0,
                Max = _pointsToDistribute,
                Name = Stat.ToString()
            };
            _trackBar.ValueChanged += ValueChanged;
            Items.Add(_statLabel, _trackBar);
        }
        /// <summary>
        /// Worked example: Hp base 100, Value 100, 3 points, bar moved to 2. That gives value 100 +
        /// 2 * 5 = 110 and diff (110 - 100) / 5 = 2. Points drop to 1, Value becomes 110, and
        /// StatChanged reports 1.
        /// </summary>
        private void ValueChanged(object sender, System.EventArgs e)
        {
            var player = WorldContent.Account.Instance.Player;
            var trackbar = (TrackBar)sender;
            // If the name does not parse, stat keeps the enum's default value and the multiplier
            // stays 1.
            System.Enum.TryParse(trackbar.Name, out WorldContent.StatIndex stat);
            int multiplier = 1;
            if (stat == WorldContent.StatIndex.Hp || stat == WorldContent.StatIndex.Mp)
                multiplier = 5;
            int value = WorldContent.Account.Instance.Player.Stats.GetStat(stat) + (trackbar.Value * multiplier);
            var diff = (value - Value) / multiplier;
            // A zero step, or one needing more points than remain, is refused by moving the bar
            // back by diff; nothing else changes.
            if (diff == 0 || _pointsToDistribute - diff < 0)
            {
                trackbar.Value -= diff;
                return;
            }
            _pointsToDistribute -= diff;

            Value = value;
            _statLabel.Text = Stat.ToString() + ": " + Value.ToString();
            StatChanged.Invoke(this, _pointsToDistribute);
        }
        /// <summary>
        /// Adds one point's worth to Value, taking the stat from the sender button's name (5 for Hp
        /// or Mp, otherwise 1), and spends one point.
        /// </summary>
        private void Increase(object sender, System.EventArgs e)
        {
            var player = WorldContent.Account.Instance.Player;
            var button = (MonoGame.Extended.Gui.Controls.Button)sender;
            System.Enum.TryParse(button.Name, out WorldContent.StatIndex stat);
            int multiplier = 1;
            if (stat == WorldContent.StatIndex.Hp || stat == WorldContent.StatIndex.Mp)
                multiplier = 5;
            Value += multiplier;
            _statLabel.Text = Stat.ToString() + ": " + Value.ToString();
            _pointsToDistribute -= 1;
            StatChanged.Invoke(this, _pointsToDistribute);
        }
        /// <summary>
        /// Sets the available points and the bar's MaxSlide, then flags the panel for a new layout.
        /// </summary>
        public void RefreshStats(int points, int _statToDistribute)
        {
            _pointsToDistribute = points;
            _trackBar.MaxSlide = _pointsToDistribute;
            IsLayoutRequired = true;
        }
    }
}
