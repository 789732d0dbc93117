/*
 * Draws one horizontal stat bar: a character's health, mana or experience, or a spell or progress
 * indicator. It is built from a black background canvas, a fill canvas sized to the stat's
 * fraction, a frame, and a text label on top. Setting Player and each Update call compare the
 * character's stats with cached point values and rebuild the fill, colour and label only when they
 * differ. Health and mana bars can pulse red through a thread-pool timer, spell bars hide
 * themselves after a delay, and progress bars grow with elapsed game time until full. Layout,
 * Draw, Update, the Player setter, StartPulse and the pulse callback share one lock around the
 * child controls and pulse state.
 */
namespace Fenmevan.Gui.Controls
{
    public class StatBar : MonoGame.Extended.Gui.Controls.Canvas
    {
        private MonoGame.Extended.Gui.Controls.Canvas _statBar;
        private MonoGame.Extended.Gui.Controls.Canvas _frame;
        private MonoGame.Extended.Gui.Controls.Canvas _background;
        /// <summary>
        /// Requests or marks an animation: Update arms the timer while this is true and no pulse
        /// step has run, and a progress bar advances only while it is true.
        /// </summary>
        private bool _flash = false;
        private WorldContent.ICharacter _player;
        /// <summary>
        /// Last values drawn; Update redraws only when the character's stats differ from these, and
        /// for a progress bar they hold elapsed and total milliseconds.
        /// </summary>
        private int _points = 0;
        private int _maxPoints = 0;
        /// <summary>
        /// Created stopped, and only for health, mana and spell bars; it stays null for experience
        /// and progress bars.
        /// </summary>
        private System.Threading.Timer _timer;
        /// <summary>
        /// Index of the next pulse step, 0 to 3; zero also means idle, which is the condition
        /// Update uses to re-arm the timer.
        /// </summary>
        private int _pulseCount = 0;
        /// <summary>
        /// Timer callbacks run on a thread-pool thread while Layout, Draw and Update run on the
        /// game thread, so they serialise on this object.
        /// </summary>
        private readonly object _sync = new object();
        private GuiStatType _statType;
        private MonoGame.Extended.Gui.Controls.Label _statLabel;
        public WorldContent.ICharacter Player
        {
            set
            {
                lock (_sync)
                {
                    // Each Set method returns at once unless it matches _statType, so of the three
                    // calls only the matching one changes anything.
                    _player = value;
                    SetExperience();
                    SetHealth();
                    SetMana();
                }
            }
        }

        /// <summary>
        /// The timer is created with infinite due time and period, so it never fires until Update
        /// or StartPulse calls Change on it.
        /// </summary>
        public StatBar(GuiStatType statType)
        {
            _statType = statType;
            VerticalAlignment = MonoGame.Extended.Gui.VerticalAlignment.Top;
            HorizontalAlignment = MonoGame.Extended.Gui.HorizontalAlignment.Left;
            LayoutControl();
            if (_statType == GuiStatType.Health || _statType == GuiStatType.Mana)
                _timer = new System.Threading.Timer(Pulse, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            else if (_statType == GuiStatType.Spell)
                _timer = new System.Threading.Timer(Flash, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }
        private void LayoutControl()
        {
            // Clearing first means a repeated layout call rebuilds the children instead of
            // stacking a second set.
            Items.Clear();
            _frame = MonoGame.Extended.Gui.Skin.Default.Create<MonoGame.Extended.Gui.Controls.Canvas>("healthbar-frame", c => { });
            _statBar = MonoGame.Extended.Gui.Skin.Default.Create<MonoGame.Extended.Gui.Controls.Canvas>("healthbar", c => { });
            // Same skin style as the fill but painted black, so the unfilled part of the bar shows
            // black behind the fill.
            _background = MonoGame.Extended.Gui.Skin.Default.Create<MonoGame.Extended.Gui.Controls.Canvas>("healthbar",
                c => { c.BackgroundColor = Microsoft.Xna.Framework.Color.Black; });


            // Added back to front: background, then fill, then frame; the label is added last so
            // its text sits over the frame.
            Items.Add(_background, _statBar, _frame);

            _statLabel = new MonoGame.Extended.Gui.Controls.Label
            {
                TextColor = Microsoft.Xna.Framework.Color.White,
                Size = new MonoGame.Extended.Size(40, 20),

                Font = GameConfig.Fonts["smallFont"]
            };
            Items.Add(_statLabel);
        }
        protected override void Layout(MonoGame.Extended.Gui.IGuiContext context, Microsoft.Xna.Framework.Rectangle rectangle)
        {
            // The pulse timer can recolour the children mid-layout, so layout runs under the
            // shared lock.
            lock (_sync)
                LayoutCore(context, rectangle);
        }
        private void LayoutCore(MonoGame.Extended.Gui.IGuiContext context, Microsoft.Xna.Framework.Rectangle rectangle)
        {
            if (_statType == GuiStatType.Health || _statType == GuiStatType.Mana)
            {
                // Health and mana width is capped at GuiWidth - 200; with Width 900 and GuiWidth
                // 800 the bar is 600 wide.
                _frame.Size = new MonoGame.Extended.Size(System.Math.Min(Width, GameConfig.GuiWidth - 200), Height);
                _background.Size = new MonoGame.Extended.Size(System.Math.Min(Width, GameConfig.GuiWidth - 200), Height);
                if (_player != null)
                {
                    if (_statType == GuiStatType.Health)
                    {
                        float percent = ((float)_player.Stats.Hp / (float)_player.Stats.MaxHp);
                        // The float Color constructor clamps each channel to 0..1: percent 1 gives
                        // (0,1,0) green, 0.5 gives (1,1,0) yellow, and 0.25 gives (1,0.5,0)
                        // orange.
                        Microsoft.Xna.Framework.Color barColor = new Microsoft.Xna.Framework.Color(2 * (1 - percent), 2 * percent, 0f);
                        _statBar.BackgroundColor = barColor;
                        // Fill width is the capped width times the fraction, truncated; 600 * 0.75
                        // gives 450.
                        _statBar.Size = new MonoGame.Extended.Size((int)(System.Math.Min(Width, GameConfig.GuiWidth - 200) * percent), Height);
                    }
                    else if (_statType == GuiStatType.Mana)
                    {
                        float percent = ((float)_player.Stats.Mp / (float)_player.Stats.MaxMp);
                        _statBar.BackgroundColor = new Microsoft.Xna.Framework.Color(61, 120, 255);
                        _statBar.Size = new MonoGame.Extended.Size((int)(System.Math.Min(Width, GameConfig.GuiWidth - 200) * percent), Height);
                    }
                }
            }
            else
            {
                // Experience, spell and progress bars use the full control width with no cap.
                _frame.Size = new MonoGame.Extended.Size(Width, Height);
                _background.Size = new MonoGame.Extended.Size(Width, Height);
                if (_player != null)
                    SetExperience();
            }
            // Base layout runs after the sizes are set, so children are positioned with their new
            // sizes.
            base.Layout(context, rectangle);
        }
        /// <summary>
        /// Stops any running timer and raises the flag; the next Update sees the flag with a zero
        /// count and re-arms the timer.
        /// </summary>
        public void StartPulse()
        {
            lock (_sync)
            {
                _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                _flash = true;
                _pulseCount = 0;
            }
        }
        /// <summary>
        /// Runs on a timer thread every 125 ms once Update has armed it.
        /// </summary>
        private void Pulse(object state)
        {
            lock (_sync)
                PulseStep();
        }
        private void PulseStep()
        {
            // SetHealth can clear the flag mid-pulse; the next tick then stops the timer and
            // resets the count.
            if (!_flash)
            {
                _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                _pulseCount = 0;
                return;
            }
            if (_pulseCount > 3)
                _pulseCount = 0;
            // Steps 0 and 2 show a red background with a black fill, and step 1 swaps them. With
            // Change(0, 125) the four steps land at about 0, 125, 250 and 375 ms.
            if (_pulseCount == 0)
            {
                _background.BackgroundColor = Microsoft.Xna.Framework.Color.Red;
                _statBar.BackgroundColor = Microsoft.Xna.Framework.Color.Black;
            }
            else if (_pulseCount == 1)
            {
                _background.BackgroundColor = Microsoft.Xna.Framework.Color.Black;
                _statBar.BackgroundColor = Microsoft.Xna.Framework.Color.Red;
            }
            else if (_pulseCount == 2)
            {
                _background.BackgroundColor = Microsoft.Xna.Framework.Color.Red;
                _statBar.BackgroundColor = Microsoft.Xna.Framework.Color.Black;
            }
            else if (_pulseCount == 3)
            {
                // The last step stops the timer and redraws the real stat colours.
                _background.BackgroundColor = Microsoft.Xna.Framework.Color.Black;
                _flash = false;
                _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                _pulseCount = 0;

                // SetHealth(false) takes its non-pulsing branch, so a bar still below half does
                // not re-arm until the next HP change reaches SetHealth through Update.
                if (_statType == GuiStatType.Health)
                    SetHealth(false);
                else if (_statType == GuiStatType.Mana)
                    SetMana();
                return;
            }
            // Advances only after steps 0 to 2, since step 3 returns early.
            _pulseCount++;
        }
        /// <summary>
        /// Spell timer callback, armed by Update with a 1000 ms due time. Its first tick stops the
        /// timer, hides the bar and clears the flag, then resets the count so a later StartPulse
        /// can arm it again.
        /// </summary>
        private void Flash(object state)
        {
            _pulseCount++;
            if (_pulseCount >= 1)
            {
                _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                IsVisible = false;
                _flash = false;
            }
            if (_pulseCount > 0)
                _pulseCount = 0;
        }

        /// <summary>
        /// Worked example: Hp 40 of 100 gives a fraction of 0.4 and the label "40/100". Its colour
        /// is (1, 0.8, 0), and because 0.4 is below 0.5 the flag is raised when pulsing is allowed.
        /// </summary>
        private void SetHealth(bool canPulse = true)
        {
            if (_statType == GuiStatType.Health)
            {
                float percent = ((float)_player.Stats.Hp / (float)_player.Stats.MaxHp);
                _statLabel.Text = _player.Stats.Hp.ToString() + "/" + _player.Stats.MaxHp.ToString();
                // The label spans the bar less 10 pixels and is right-aligned, so the text ends 10
                // pixels short of the right edge.
                _statLabel.Size = new MonoGame.Extended.Size(Width - 10, Height);
                _statLabel.HorizontalTextAlignment = MonoGame.Extended.Gui.HorizontalAlignment.Right;
                Microsoft.Xna.Framework.Color barColor = new Microsoft.Xna.Framework.Color(2 * (1 - percent), 2 * percent, 0f);
                _statBar.BackgroundColor = barColor;
                _statBar.Size = new MonoGame.Extended.Size((int)(System.Math.Min(Width, GameConfig.GuiWidth - 200) * percent), Height);
                if (percent < 0.5f & canPulse)
                    _flash = true;
                else
                {
                    _flash = false;
                    // Restores the black background and resets the count, so a pulse that was
                    // running ends in normal colours.
                    _background.BackgroundColor = Microsoft.Xna.Framework.Color.Black;
                    _pulseCount = 0;
                }
                // Cached so Update skips this work until HP or MaxHp changes.
                _points = _player.Stats.Hp;
                _maxPoints = _player.Stats.MaxHp;
                // Marks the fill for re-measuring so its new size is picked up on the next layout.
                _statBar.InvalidateMeasure();
            }
        }
        /// <summary>
        /// Unlike health, mana never raises the pulse flag itself; it pulses only through
        /// StartPulse, and resetting the background to black here clears any pulse colours.
        /// </summary>
        private void SetMana()
        {
            if (_statType == GuiStatType.Mana)
            {
                float percent = ((float)_player.Stats.Mp / (float)_player.Stats.MaxMp);
                _statLabel.Text = _player.Stats.Mp.ToString() + "/" + _player.Stats.MaxMp.ToString();
                _statLabel.Size = new MonoGame.Extended.Size(Width - 10, Height);
                _statLabel.HorizontalTextAlignment = MonoGame.Extended.Gui.HorizontalAlignment.Right;
                _background.BackgroundColor = Microsoft.Xna.Framework.Color.Black;
                _statBar.BackgroundColor = new Microsoft.Xna.Framework.Color(85, 120, 255);
                _statBar.Size = new MonoGame.Extended.Size((int)(System.Math.Min(Width, GameConfig.GuiWidth - 200) * percent), Height);

                _points = _player.Stats.Mp;
                _maxPoints = _player.Stats.MaxMp;
                _statBar.InvalidateMeasure();
            }
        }
        private void SetExperience()
        {
            if (_statType == GuiStatType.Experience)
            {
                float percent = ((float)_player.Stats.Exp / (float)_player.Stats.MaxExp);
                // Floors to a whole percentage: 1234 of 5000 is 0.2468, shown as "24%".
                _statLabel.Text = System.Math.Floor(percent * 100).ToString() + "%";
                _statLabel.TextOffset = new Microsoft.Xna.Framework.Vector2(0, -6);
                // Sized from GuiWidth rather than the control width, and fixed at 14 pixels high.
                _statBar.Size = new MonoGame.Extended.Size((int)(GameConfig.GuiWidth * percent), 14);
                _points = _player.Stats.Exp;
                _maxPoints = _player.Stats.MaxExp;

                _statBar.BackgroundColor = Microsoft.Xna.Framework.Color.White;
                _statBar.InvalidateMeasure();
            }
        }
        /// <summary>
        /// Starts a timed bar lasting maxTime milliseconds. It shows the control with an empty
        /// green fill and no label, and raises the flag so Update grows the fill each frame.
        /// </summary>
        public void SetProgress(short maxTime)
        {
            if (_statType == GuiStatType.Progress)
            {
                float percent = ((float)0 / (float)maxTime);
                _statBar.Size = new MonoGame.Extended.Size((int)(Width * percent), Height);
                _statLabel.IsVisible = false;

                // From here _points counts elapsed milliseconds and _maxPoints holds the total
                // duration.
                _points = 0;
                _maxPoints = (int)maxTime;

                _statBar.BackgroundColor = Microsoft.Xna.Framework.Color.Green;
                IsVisible = true;
                _flash = true;
                _statBar.InvalidateMeasure();
            }
        }
        public override void Draw(MonoGame.Extended.Gui.IGuiContext context, MonoGame.Extended.Gui.IGuiRenderer renderer, float deltaSeconds, Microsoft.Xna.Framework.Rectangle? clippingRectange)
        {
            // Drawing takes the lock so a timer tick cannot recolour the children while they are
            // drawn.
            lock (_sync)
                base.Draw(context, renderer, deltaSeconds, clippingRectange);
        }
        /// <summary>
        /// Expected to be called every frame; it drives change detection, timer arming and progress
        /// growth.
        /// </summary>
        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            lock (_sync)
                UpdateCore(gameTime);
        }
        private void UpdateCore(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Health, mana and experience read the player's stats, so they wait for a player;
            // spell and progress bars do not need one.
            if (_player == null && _statType != GuiStatType.Spell && _statType != GuiStatType.Progress)
                return;

            if (_statType == GuiStatType.Health)
            {
                if (_points != _player.Stats.Hp || _maxPoints != _player.Stats.MaxHp)
                    SetHealth();
                if (_flash && _pulseCount == 0)
                    _timer.Change(0, 125);
            }
            else if (_statType == GuiStatType.Mana)
            {
                if (_points != _player.Stats.Mp || _maxPoints != _player.Stats.MaxMp)
                    SetMana();
                if (_flash && _pulseCount == 0)
                    _timer.Change(0, 125);
            }
            else if (_statType == GuiStatType.Experience)
            {
                if (_points != _player.Stats.Exp || _maxPoints != _player.Stats.MaxExp)
                    SetExperience();
            }
            else if (_statType == GuiStatType.Spell)
            {
                if (_flash && _pulseCount == 0)
                {
                    // Arms a 1000 ms delay before Flash hides the bar. Clearing the flag here
                    // keeps later frames from pushing the delay back.
                    _timer.Change(1000, 1000);
                    _flash = false;
                }
                
            }
            else if (_statType == GuiStatType.Progress)
            {
                if (_flash)
                {
                    // Milliseconds is the milliseconds component of the frame's elapsed TimeSpan.
                    // For a 2000 ms bar 600 wide, 1000 ms in gives 0.5 and a 300-pixel fill.
                    _points += gameTime.ElapsedGameTime.Milliseconds;
                        float percent = ((float)_points / (float)_maxPoints);
                    int sizeofBar = ((int)((float)Width * percent));
                    // Resizes only when the pixel width changes, so the fill is not re-measured on
                    // every frame.
                    if (sizeofBar != _statBar.Width)
                    {
                        _statBar.Size = new MonoGame.Extended.Size(sizeofBar, Height);
                        _statBar.InvalidateMeasure();
                    }
                    // The strict comparison keeps the bar drawn until elapsed time passes the
                    // total, then hides it and stops advancing.
                    if (percent > 1)
                    {
                        IsVisible = false;
                        _flash = false;
                    }
                }
            }
        }
    }
}
