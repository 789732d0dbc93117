/*
 * Shows the local player's defeat dialog. It counts down to revival, and the player can shorten
 * the countdown by struggling, use a revive potion, go back to town or open chat. The constructor
 * waits for the chat screen, subscribes to its close event and builds the controls through
 * LoadDialog. Show runs LoadDialog again, so every display gets a fresh set of controls. Update
 * adds up elapsed time and calls TimerTick about once per second while the player is dead.
 * TimerTick lowers the countdown, refreshes the label and sends the struggle deductions gathered
 * so far to the server through CP_REVIVE_TIME.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Gui.Renderers;
using MonoGame.Extended.ViewportAdapters;
using Fenmevan.Database;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using Game = Microsoft.Xna.Framework.Game;

namespace Fenmevan.Screens.Dialogs
{
    internal class PlayerDiedDialog : DialogScreen
    {
        /// <summary>
        /// Seconds gathered since the last counted tick. TimerTick resets it only on the path that
        /// lowers _time; the zero-time path returns before the reset.
        /// </summary>
        private float _lastDateTime;
        /// <summary>
        /// Seconds left before the revive action is offered. Struggle can push it below zero, for
        /// example 1 minus 2 gives -1.
        /// </summary>
        private int _time;

        public bool CanRevive { get; set; }
        private Random _random;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first struggle always passes the one-second gap
        /// check.
        /// </summary>
        private DateTime _lastStruggle;
        private Label _struggleTime;
        /// <summary>
        /// Ticks since the last CP_REVIVE_TIME send. The first send happens on the twelfth tick,
        /// and later sends come every eleven ticks.
        /// </summary>
        private int _sendTime;
        private BitmapFont _font;
        private ChatScreen _chatScreen;
        private EventHandler<EventArgs> _chatClosedHandler;
        private string _killer;
        private EntityType _killType;
        /// <summary>
        /// Sum of the seconds taken off by struggles since the last send. It goes back to zero
        /// after each CP_REVIVE_TIME call.
        /// </summary>
        private int _deduct;

        public PlayerDiedDialog(Game game, string killer, EntityType killType, int reviveTime)
        {
            _time = reviveTime;
            _sendTime = 0;
            _random = new Random();
            _font = GameConfig.Fonts["smallFont"];
            _killer = killer;
            _killType = killType;
            _deduct = 0;
            CanRevive = true;
            Account.Instance.Player.SetEmote(EmoteType.None, true, false);
            Name = "PlayerDiedDialog";

            // Polls for the chat screen up to ten times, sleeping 500 ms after each try, even a
            // successful one. This blocks the calling thread for 0.5 to 5 seconds.
            var guiSystem = game.Services.GetService<GuiSystem>();
            var n = 0;
            while (_chatScreen == null && n < 5000)
            {
                _chatScreen = (ChatScreen)guiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
                System.Threading.Thread.Sleep(500);
                n += 500;
            }

            // The lambda is kept in a field so that Hide can unsubscribe the same delegate
            // instance.
            _chatClosedHandler = (sender, args) => OnChatClosed();
            if(_chatScreen != null) _chatScreen.ChatClosed += _chatClosedHandler;

            LoadDialog(killer, killType);
        }

        private void LoadDialog(string killer, EntityType killType)
        {
            var player = Account.Instance.Player;
            if (player == null) return;
            var lblText = DbManager.FindMessage("BeenDefeated");
            // The party message is used only when CanRevive has been set false and the party has
            // members. Otherwise a killer name is added, giving BeenDefeated plus By plus the name
            // plus a period.
            if (!CanRevive && player.Party.GetMembers().Count > 0)
                lblText = DbManager.FindMessage("PartyDefeated");
            else if (string.IsNullOrEmpty(killer))
                lblText += ".";
            else lblText = lblText + DbManager.FindMessage("By") + killer + ".";

            Button btnPotion = null;
            StackPanel stReviveTimer = null;
            Button btnRevive = null;
            // The potion, timer, struggle label and revive button are built only when revival is
            // allowed and the killer was not a tile. Otherwise these locals stay null and are
            // skipped below.
            if (killType != EntityType.Tile && CanRevive)
            {
                _struggleTime = Skin.Default.Create<Label>("white-label", c =>
                {
                    c.Text = "    ";
                    c.Name = "lblStruggle";
                    c.TextColor = Color.OrangeRed;
                    c.Text = "  ";
                    c.Height = 48;
                });

                // Player and Boss kills get no potion button. For other kills the button is
                // enabled only if the inventory holds item 18004, and it shows that item's count.
                if (killType != EntityType.Player && killType != EntityType.Boss)
                    btnPotion = Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Size = new Size(60, 60);
                        c.Margin = new Thickness(5);
                        c.Clicked += (sender, args) => UseRevivePotion();
                        c.IsEnabled = player.Inventory.HasItem(18004);
                        c.Image = GameConfig.Atlas.GetRegion("revive-potion");
                        c.Text = player.Inventory.CountItem(18004).ToString();
                        c.TextOffset = new Vector2(-15f, 15f);
                        c.Font = _font;
                    });

                stReviveTimer = new StackPanel {Orientation = Orientation.Horizontal};
                stReviveTimer.Size = new Size(250, 40);
                stReviveTimer.HorizontalAlignment = HorizontalAlignment.Centre;
                stReviveTimer.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                {
                    c.Text = DbManager.FindMessage("ReviveIn");
                    c.Name = "lblRevive1";
                }));
                stReviveTimer.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                {
                    c.Text = _time.ToString();
                    c.Name = "lblTime";
                }));
                stReviveTimer.Items.Add(Skin.Default.Create<Label>("white-label", c =>
                {
                    c.Text = DbManager.FindMessage("Seconds");
                    c.Name = "lblRevive2";
                }));

                // The label reads Struggle while time remains and Revive once it is zero or less.
                // Both labels use the same Struggle handler, which switches to Revive when the
                // time is up.
                btnRevive = Skin.Default.Create<Button>("square-button", c =>
                {
                    // _time here is the value at build time. TimerTick later changes the text when
                    // the countdown reaches zero.
                    c.Text = _time > 0 ? DbManager.FindMessage("Struggle") : DbManager.FindMessage("Revive");
                    c.Name = "btnRevive";
                    c.Size = new Size(140, 48);
                    c.Clicked += (sender, args) => Struggle();
                });
            }


            var mainPanel = new StackPanel {Orientation = Orientation.Vertical};
            mainPanel.Items.Add(Skin.Default.Create<Label>("white-label", c =>
            {
                c.Text = lblText;
                c.Name = "MainLabel";
                c.AutoFit = true;
                c.Size = c.Size = new Size(250, 80);
                c.VerticalAlignment = VerticalAlignment.Top;
                c.TextColor = Color.Black;
            }));
            var buttonPanel = new StackPanel {Orientation = Orientation.Horizontal, Width = 250, HorizontalAlignment = HorizontalAlignment.Centre};
            if (btnPotion != null) buttonPanel.Items.Add(btnPotion);
            buttonPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Text = DbManager.FindMessage("ToTown");
                c.TextOffset = new Vector2(-3f, 0);
                c.Size = new Size(100, 60);
                c.Margin = new Thickness(5);
                c.Clicked += (sender, args) => ToTown();
            }));
            buttonPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
            {
                c.Size = new Size(60, 60);
                c.Margin = new Thickness(5);
                c.Image = GameConfig.Atlas.GetRegion("chat-icon");
                c.Clicked += (sender, args) => Chat();
                // Chat stays disabled if the constructor's polling never found the chat screen,
                // because Chat dereferences it without a check.
                c.IsEnabled = _chatScreen != null;
            }));
            mainPanel.Items.Add(buttonPanel);
            if (stReviveTimer != null) mainPanel.Items.Add(stReviveTimer);
            if (_struggleTime != null) mainPanel.Items.Add(_struggleTime);
            if (btnRevive != null) mainPanel.Items.Add(btnRevive);

            // Content is replaced on every build, so FindControl in TimerTick finds the newest
            // lblTime and btnRevive.
            var dialogPanel = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Tag = "Died";
            });
            dialogPanel.Items.Add(mainPanel);
            Content = dialogPanel;
        }

        private void Chat()
        {
            _chatScreen.Show();
            // Hides the dialog's content while chat is open. OnChatClosed brings it back through
            // Show, which rebuilds it.
            Content.IsVisible = false;
        }

        private void OnChatClosed()
        {
            if (!Account.Instance.Player.IsAlive)
                Show();
        }

        public override void Update(GameTime gameTime)
        {
            // The countdown pauses while the player's tile is water-covered. It also stops once
            // _time goes negative.
            var tile = Account.Instance.Player.Tile;
            if (!tile.HasFlag(TileTypes.WaterCovered))
                if (_time >= 0 && Account.Instance.Player != null && !Account.Instance.Player.IsAlive)
                {
                    _lastDateTime += gameTime.GetElapsedSeconds();
                    // Only the first frame that crosses one second triggers a tick. The reset to
                    // zero happens inside TimerTick.
                    if (_lastDateTime >= 1)
                    {
                        TimerTick();
                    }
                }

            base.Update(gameTime);
        }

        protected void TimerTick()
        {
            // When _time is already zero, the button text is switched to Revive and the tick ends
            // early.
            if (_time > 0) _time--;
            else
            {
                var btnRevive = FindControl<Button>("btnRevive");
                if (btnRevive != null) btnRevive.Text = DbManager.FindMessage("Revive");
                return;
            }

            var lblTime = FindControl<Label>("lblTime");
            if (lblTime == null)
                return;

            lblTime.Text = _time.ToString();

            // Clears the "-N" feedback once more than a second has passed since the last struggle.
            if (DateTime.Now.Subtract(_lastStruggle).TotalMilliseconds > 1000)
                _struggleTime.Text = "";

            // Sends the gathered deduction and resets both counters, so each struggle second is
            // reported once.
            if(_sendTime > 10)
            {
                CharacterSend.CP_REVIVE_TIME(_deduct);
                _sendTime = 0;
                _deduct = 0;
            }

            _sendTime++;
            _lastDateTime = 0;
        }

        private void Struggle()
        {
            if (_time <= 0)
            {
                Revive();
                return;
            }

            var struggleTime = DateTime.Now;
            var mseconds = (struggleTime - _lastStruggle).TotalMilliseconds;
            // Struggles less than one second apart are ignored, which limits the countdown cut to
            // at most 2 seconds per second of clicking.
            if (mseconds > 1000)
            {
                // Random.Next excludes its upper bound, so result is 1 or 2. For example, _time 10
                // becomes 9 or 8, and _deduct grows by the same amount.
                var result = _random.Next(1, 3);
                _time -= result;
                _deduct += result;
                _lastStruggle = struggleTime;
                _struggleTime.Text = "-" + result;
                // The cast holds because LoadDialog always sets Content to the "dialog"
                // StackPanel.
                var sp = (StackPanel) Content;
                sp.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Lets the countdown be overwritten from outside. The byte type limits it to 0 through
        /// 255.
        /// </summary>
        public void SetTime(byte time)
        {
            _time = time;
        }

        private void ToTown()
        {
            // Asks the server to respawn in town and restarts the local countdown at 240 in case
            // the dialog stays open.
            CharacterSend.CP_RESPAWN();
            _time = 240;
        }

        private void Revive()
        {
            CharacterSend.CP_REVIVE();
        }

        private void UseRevivePotion()
        {
            // Sends the potion request and restarts the countdown at 240, the same way ToTown
            // does.
            CharacterSend.CP_REVIVE_POTION();
            _time = 240;
        }

        public override void Hide()
        {
            // While the parent is suspended, hiding is refused and the dialog stays registered.
            if (Parent != null && Parent.IsSuspended)
                return;
            base.Hide();
            // Unsubscribes from ChatClosed so a later chat close no longer re-shows this removed
            // dialog.
            if (_chatScreen != null) _chatScreen.ChatClosed -= _chatClosedHandler;
            DialogResult = DialogResult.Cancel;
            Parent?.Screens.Remove(this);
        }

        public override void Show()
        {
            // Rebuilding before showing refreshes the potion count, the button state and the
            // CanRevive-dependent controls.
            LoadDialog(_killer, _killType);
            base.Show();
        }
    }
}
