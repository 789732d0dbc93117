/*
 * Builds and drives the in-game HUD canvas: round buttons for chat, hero, target and menu, health,
 * mana, spell and progress bars, a conditions strip, a party button, a timed HUD text banner and
 * eight quick slots shown four at a time. LoadContent must run first, since it creates every
 * control that the other methods use, and Attach then binds a player and fills the quick slots
 * from that player's saved settings. Each frame, Update advances the bars, the HUD text timer, the
 * escape countdown and the quick-slot cooldown display. UpdateChatWait finishes any chat opening
 * that is waiting for the chat screen. The quick buttons keep their bound item, ability or screen
 * in Tag, and Update, the click handler and the Refresh, Remove, Update and Toggle methods all
 * read and rewrite that shared state.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network;
using Fenmevan.Network.Chat;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Path = System.IO.Path;

namespace Fenmevan.Gui
{
    public class GameplayControls : Canvas
    {
        /// <summary>
        /// Optional on-screen pad; when set it is updated in Update and drawn in Draw with its own
        /// alpha.
        /// </summary>
        public IControl GamePad;
        public GuiSystem GuiSystem { get; set; }

        private Button _targetButton;
        private StatBar _healthBar;
        private StatBar _manaBar;
        private StatBar _spellBar;
        private ConditionsControl _conditions;
        private Button _chatButton;
        private Button _heroButton;
        private CircularProgressButton _expButton;
        private PartyButton _partyButton;

        private TextureRegion2D _hotIconImage;
        private TextureRegion2D _broadcastIconImage;

        private Button[] _quickButtons;

        /// <summary>
        /// Seconds that the current HUD text has been showing; Update clears the text once this
        /// passes 3.
        /// </summary>
        private double _hudTextTime;
        /// <summary>
        /// Milliseconds spent waiting for the chat screen; -1 means no wait is running, and
        /// ShowChat starts a wait by setting it to 0.
        /// </summary>
        private double _chatWaitTime = -1;
        private string _hudText;
        private Label _hudLabel;
        private StackPanel _hudPanel;
        private StatBar _progressBar;

        public StatBar ManaBar { get { return _manaBar; } }

        /// <summary>
        /// Setting a non-empty value restarts the 3-second display timer. Assigning the same
        /// countdown text every frame therefore keeps the banner up. The panel is not shown while
        /// the progress bar is visible, and an empty value hides it.
        /// </summary>
        public string HudText
        {
            get { return _hudText; }
            set
            {
                _hudText = value;
                if (!string.IsNullOrEmpty(value))
                {
                    _hudTextTime = 0;
                    _hudLabel.Text = _hudText;
                    if (!_progressBar.IsVisible)
                        _hudPanel.IsVisible = true;
                }
                else
                    _hudPanel.IsVisible = false;
            }
        }

        public Game Game { get; }

        public GameplayControls(Game game) { Game = game; }

        public IQuickItem[] QuickItems
        {
            // Index i of the result matches _quickButtons[i], and an empty slot gives null, so
            // callers can walk both arrays together.
            get { return _quickButtons.Select(f => (IQuickItem)f.Tag).ToArray(); }
        }

        public void LoadContent()
        {
            // Clearing first lets this run again without stacking duplicate controls on the
            // canvas.
            Items.Clear();

            // Shared by the buttons created below, including every quick slot.
            var font = new BitmapFont(GameConfig.Fonts["smallFont"], "whisperFont", 16);

            _hotIconImage = GameConfig.Atlas.GetRegion("exclamation-icon");
            _broadcastIconImage = GameConfig.Atlas.GetRegion("broadcast-icon");

            #region load controls

            _chatButton = Skin.Default.Create<Button>("circle-button-main", c =>
            {
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.Image = GameConfig.Atlas.GetRegion("chat-icon");
                c.VerticalAlignment = VerticalAlignment.Top;
                c.Position = new Point(GameConfig.GuiWidth - 60, 10);
                c.Size = new Size(50, 50);
                c.Font = font;
                c.Clicked += ChatClicked;
                c.HotIconOffset = new Point(17, 15);
                c.ImageSize = new Size2(36, 36);
            });

            _heroButton = Skin.Default.Create<Button>("circle-button-main", c =>
            {
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.Image = Account.Instance.Player?.Appearance.GetImage();
                c.ImageSize = new Size2(44, 44);
                c.VerticalAlignment = VerticalAlignment.Top;
                c.Position = new Point(10, 10);
                c.Size = new Size(50, 50);
                c.Font = font;
                c.Clicked += HeroClicked;
                c.HotIconOffset = new Point(17, 15);
            });

            // Its 63×63 box at (3,3) has the same centre as the 50×50 hero button at (10,10), so
            // it sits as a ring around that button. It is disabled, so it only displays.
            _expButton = Skin.Default.Create<CircularProgressButton>("circle-button-transparent",
                                                c =>
                                                {
                                                    c.HorizontalAlignment = HorizontalAlignment.Left;
                                                    c.VerticalAlignment = VerticalAlignment.Top;
                                                    c.Position = new Point(3, 3);
                                                    c.Size = new Size(63, 63);
                                                    c.Font = font;
                                                    c.IsEnabled = false;
                                                    c.TextOffset = new Vector2(20, 30);
                                                    c.TextClipping = false;
                                                });

            // Eight slots make two pages of four, and CreateQuickSlot gives slots i and i+4 the
            // same position.
            _quickButtons = new Button[8];
            for (int i = 0; i < _quickButtons.Length; ++i)
                _quickButtons[i] = CreateQuickSlot(font, i);

            // Page toggle: its Tag holds the page that the next click will show, and
            // QSSelectionChanged flips it on each click.
            var expBtn = Skin.Default.Create<Button>("circle-button-main", c =>
            {
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.VerticalAlignment = VerticalAlignment.Top;
                c.Position = new Point(GameConfig.GuiWidth - 50, GameConfig.GuiHeight - 50);
                c.Font = font;
                c.Tag = 0;
                c.Size = new Size(40, 40);
                c.Image = GameConfig.Atlas.GetRegion("arrow-right");
                c.ImageSize = new Size2(24, 24);
                c.Clicked += (sender, args) => QSSelectionChanged(c, (int)c.Tag);
            });

            _targetButton = Skin.Default.Create<Button>("circle-button-main", c =>
            {
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.VerticalAlignment = VerticalAlignment.Top;
                c.Position = new Point(GameConfig.GuiWidth - 120, 10);
                c.Size = new Size(50, 50);
                c.Clicked += TargetClicked;
                c.ImageSize = new Size2(36, 36);
            });

            var menu = Skin.Default.Create<Button>("circle-button-main", c =>
            {
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.Image = GameConfig.Atlas.GetRegion("menu");
                c.VerticalAlignment = VerticalAlignment.Top;
                c.Position = new Point(GameConfig.GuiWidth - 180, 10);
                c.Size = new Size(50, 50);
                c.Clicked += MenuClicked;
                c.ImageSize = new Size2(36, 36);
            });

            // Width is capped at 164 but shrinks on narrow layouts: a GuiWidth of 800 gives 164,
            // and 400 gives 140.
            _healthBar = new StatBar(Gui.Controls.GuiStatType.Health)
            {
                Tag = "hpBar",
                Size = new Size(Math.Min(GameConfig.GuiWidth - 260, 164), 24),
                Position = new Point(68, 6)
            };
            _manaBar = new StatBar(Gui.Controls.GuiStatType.Mana)
            {
                Size = new Size(Math.Min(GameConfig.GuiWidth - 260, 164), 24),
                Position = new Point(68, 32)
            };

            _progressBar = new StatBar(Gui.Controls.GuiStatType.Progress) { Size = new Size(100, 20), Position = new Point(GameConfig.GuiWidth / 2 - 50, GameConfig.GuiHeight - 120), IsVisible = false };

            _conditions = new ConditionsControl(Game)
            {
                Size = new Size(GameConfig.GuiWidth - 190, 28),
                Position = new Point(4, 68),
                Margin = new Thickness(0)
            };

            _spellBar = new StatBar(Gui.Controls.GuiStatType.Spell)
            {
                Tag = "spellBar",
                Size = new Size(Math.Min(GameConfig.GuiWidth - 260, 86), 24),
                Position = new Point(40, 130),
                IsVisible = false
            };

            _partyButton = new PartyButton(Game)
            {
                Position = new Point(4, 130),
                Size = new Size(180, 40)
            };

            // Example: a GuiWidth of 800 gives a width of 400 and a panel x of 200, which centres
            // the banner.
            int hudWidth = Math.Min(400, GameConfig.GuiWidth - 100);
            _hudLabel = new Label()
            {
                TextColor = Color.White,
                AutoFit = true,
                Width = hudWidth,
                VerticalTextAlignment = VerticalAlignment.Centre,
                Margin = new Thickness(4, 0)
            };

            _hudPanel = Skin.Default.Create<StackPanel>("stack-panel", c =>
            {
                c.IsVisible = false;
                c.BackgroundColor = Color.Red;
                c.Position = new Point(GameConfig.GuiWidth / 2 - hudWidth / 2, 160);
                c.Items.Add(_hudLabel);
            });

            // Items keeps the insertion order below, with the HUD panel, the quick slots and the
            // page toggle added after the main controls.
            Items.Add(_chatButton);
            Items.Add(_targetButton);
            Items.Add(_expButton);
            Items.Add(_heroButton);
            Items.Add(menu);
            Items.Add(_healthBar);
            Items.Add(_manaBar);
            Items.Add(_progressBar);
            Items.Add(_conditions);
            Items.Add(_spellBar);
            Items.Add(_partyButton);

            Items.Add(_hudPanel);

            foreach (var qs in _quickButtons)
                Items.Add(qs);

            Items.Add(expBtn);

            _healthBar.IsLayoutRequired = true;
            _manaBar.IsLayoutRequired = true;

            #endregion

            // Starts on page 0, showing slots 0–3, and sets the toggle's Tag to 1.
            QSSelectionChanged(expBtn, 0);

            // Marks the party as changed so that it is refreshed for the rebuilt controls.
            if (Account.Instance.Player != null)
                Account.Instance.Player.Party.IsDirty = true;
        }

        internal void UpdateAppearance()
        {
            _heroButton.Image = Account.Instance.Player.Appearance.GetImage();
        }

        internal static void Reset()
        {
        }

        /// <summary>
        /// Slots whose ObjId is 0 or whose object can't be found are skipped, which leaves those
        /// buttons as they were. Each saved Index must be within 0–7.
        /// </summary>
        public void LoadSettings(Player player)
        {
            var cs = player.Settings;
            foreach (var qs in cs.Slots)
            {
                // Item
                if (qs.SlotType == QuickSlotType.Item)
                {
                    if (qs.ObjId == 0)
                        continue;
                    var item = player.Inventory.GetItemById(qs.ObjId);
                    if (item == null)
                        continue;
                    _quickButtons[qs.Index].Image = item.GetImage();
                    _quickButtons[qs.Index].Tag = item;
                    // Only stackable items show a count, taken from the inventory item's Amount.
                    if (item.IsStackable)
                        _quickButtons[qs.Index].Content = item.Amount.ToString();
                }
                else if (qs.SlotType == QuickSlotType.Menu)
                {
                    if (qs.ObjId == 0)
                        continue;
                    // For menu slots the ObjId is read as a ScreenIndex, and only these four
                    // screens can be bound. Each load creates a fresh screen instance for the
                    // slot.
                    var screenIndex = (ScreenIndex)qs.ObjId;
                    IQuickItem scrn = null;
                    if (screenIndex == ScreenIndex.AbilitiesScreen)
                        scrn = new SpellsScreen(Game);
                    else if (screenIndex == ScreenIndex.Friends)
                        scrn = new FriendsScreen(Game);
                    else if (screenIndex == ScreenIndex.InventoryScreen)
                        scrn = new InventoryScreen(Game);
                    else if (screenIndex == ScreenIndex.StatsScreen)
                        scrn = new StatsScreen(Game);
                    if (scrn == null)
                        continue;
                    _quickButtons[qs.Index].Image = scrn.GetImage();
                    _quickButtons[qs.Index].Tag = scrn;
                }
                else if (qs.SlotType == QuickSlotType.Ability)
                {
                    if (qs.ObjId == 0)
                        continue;
                    var ability = player.Abilities.Get(qs.ObjId);
                    if (ability == null)
                        continue;
                    _quickButtons[qs.Index].Image = ability.GetImage();
                    _quickButtons[qs.Index].Tag = ability;
                }
            }
        }

        private void MenuClicked(object sender, EventArgs e)
        {
            var am = new AccountMenuScreen(Game);
            GuiSystem.Screens.Add(am);
            am.Show();
        }

        private void ChatClicked(object sender, EventArgs e)
        {
            ShowChat();
        }

        private void HeroClicked(object sender, EventArgs e)
        {
            var hm = new HeroMenuScreen(Game);
            GuiSystem.Screens.Add(hm);
            hm.Show();
        }

        private void TargetClicked(object sender, EventArgs e)
        {
            // A player target asks the server for its appearance by name, and a monster or
            // friendly monster asks for its stats. Other targets and no target do nothing.
            if (Account.Instance.Player.Target != null && Account.Instance.Player.Target.EntityType == EntityType.Player)
                Send.CP_GET_PLAYER_APPEARANCE(Account.Instance.Player.Target.Name);
            else if (Account.Instance.Player.Target != null && (Account.Instance.Player.Target.EntityType == EntityType.Monster || Account.Instance.Player.Target.EntityType == EntityType.FriendlyMonster))
                Send.CP_GET_STATS((Monster)Account.Instance.Player.Target);
        }

        /// <summary>
        /// Binds the player to the bars, the conditions strip and the experience ring, then fills
        /// the quick slots from the player's settings.
        /// </summary>
        internal void Attach(Player player)
        {
            _healthBar.Player = player;
            _manaBar.Player = player;
            _conditions.Player = player;
            _heroButton.Image = player.Appearance.GetImage();
            _expButton.Player = player;

            LoadSettings(player);
            player.Conditions.ConditionsUpdated = true;
        }

        internal void ShowChat()
        {
            // Opening chat clears the unread markers set by Whisper and Message.
            _chatButton.Content = "";
            _chatButton.HotIcon = null;
            var chatScrn = GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            if (chatScrn == null)
            {
                // The chat screen is not in the screen list yet. A wait dialog is shown and
                // UpdateChatWait polls for the screen every frame, for at most 2000 ms, then hides
                // whatever screen is active and shows the chat screen if it was found.
                GuiSystem.ShowInfoDialog(DbManager.FindMessage("PleaseWait"));
                _chatWaitTime = 0;
            }
            // When the screen exists, the current screen is hidden and chat is shown at once, so
            // no wait runs.
            if (chatScrn != null)
            {
                GuiSystem.ActiveScreen.Hide();
                GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString()).Show();
            }
        }

        /// <summary>
        /// Runs every frame from MainScreen, also while the wait dialog is the active screen.
        /// </summary>
        public void UpdateChatWait(GameTime gameTime)
        {
            // Idle when negative. ShowChat sets the counter to 0 to start waiting.
            if (_chatWaitTime < 0) return;
            _chatWaitTime += gameTime.ElapsedGameTime.TotalMilliseconds;
            var waitChat = GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            // Ends once the chat screen appears or 2000 ms have gone by. The active screen, the
            // wait dialog, is hidden, and chat is shown only if it was found, so a timeout just
            // closes the dialog.
            if (waitChat != null || _chatWaitTime >= 2000)
            {
                _chatWaitTime = -1;
                GuiSystem.ActiveScreen.Hide();
                waitChat?.Show();
            }
        }

        public void Update(GameTime gameTime)
        {
            if (Account.Instance == null || Account.Instance.Player == null)
                return;

            // The timer only runs while text is shown; HudText resets it to 0 when new text is
            // set.
            if (!string.IsNullOrEmpty(HudText))
                _hudTextTime += gameTime.ElapsedGameTime.TotalSeconds;

            if (_hudTextTime > 3)
                HudText = "";

            // EscapeTime counts down in seconds. Each frame the message's [x] is replaced with the
            // remaining time to one decimal, for example 2.46 gives "2.5". A value of exactly -1
            // clears the banner; any other value at or below 0 leaves it alone.
            if (Account.Instance.Player?.EscapeTime > 0)
            {
                Account.Instance.Player.EscapeTime -= gameTime.GetElapsedSeconds();

                HudText = DbManager.FindMessage("Escape")
                                    .Replace("[x]", Math.Round(Account.Instance.Player.EscapeTime, 1).ToString("0.0"));
            }
            else if (Account.Instance.Player?.EscapeTime == -1)
                HudText = "";

            if (GamePad != null)
                GamePad.Update(gameTime);

            _healthBar.Update(gameTime);
            _manaBar.Update(gameTime);
            _spellBar.Update(gameTime);
            _progressBar.Update(gameTime);
            _conditions.Update(gameTime);
            _partyButton.Update(gameTime);
            _expButton.Update(gameTime);

            // Only slots whose object reports a Time above 0 take part in the cooldown display.
            var qsItems = QuickItems;
            for (int i = 0; i < qsItems.Length; ++i)
            {
                if (qsItems[i] != null && qsItems[i].Time > 0)
                {
                    // While PotTime (ms) is running, every item slot shows it in whole seconds,
                    // rounded up; for example 2300 shows "3". Because this branch comes first, the
                    // equip cooldown below only shows when PotTime is not above 0.
                    if (Account.Instance.Player?.PotTime > 0 && qsItems[i] is Item)
                    {
                        _quickButtons[i].IsEnabled = false;
                        _quickButtons[i].TextOffset = new Vector2(-3f, 4f);
                        _quickButtons[i].Text = Math.Ceiling(Account.Instance.Player.PotTime / 1000d).ToString();
                        _quickButtons[i].TextScale = new Vector2(3f, 3f);
                        continue;
                    }
                    else if (qsItems[i] is Ability)
                    {
                        var abl = (Ability)qsItems[i];
                        // An ability with no cooldown left drops through to the re-enable step
                        // below.
                        if (abl.Cooldown > 0)
                        {
                            _quickButtons[i].IsEnabled = false;
                            _quickButtons[i].TextOffset = new Vector2(-3f, 4f);
                            _quickButtons[i].Text = Math.Ceiling(abl.Cooldown / 1000d).ToString();
                            _quickButtons[i].TextScale = new Vector2(3f, 3f);
                            continue;
                        }
                    }
                    else if (Account.Instance.Player?.EquipCoolTime > 0 && qsItems[i] is Item && ((Item)qsItems[i]).IsEquippable)
                    {
                        _quickButtons[i].IsEnabled = false;
                        _quickButtons[i].TextOffset = new Vector2(-3f, 4f);
                        _quickButtons[i].Text = Math.Ceiling(Account.Instance.Player.EquipCoolTime / 1000d).ToString();
                        _quickButtons[i].TextScale = new Vector2(3f, 3f);
                        continue;
                    }

                    // Re-enables a slot that an earlier frame disabled. Ability slots stay
                    // disabled, with only their text cleared, while the player has an active
                    // ability, which keeps the lock that ToggleSpell sets.
                    if (!_quickButtons[i].IsEnabled)
                    {
                        if (qsItems[i] is Ability)
                        {
                            if (Account.Instance.Player.HasActiveAbility)
                            {
                                if (!string.IsNullOrEmpty(_quickButtons[i].Text))
                                    _quickButtons[i].Text = "";
                                continue;
                            }
                        }

                        _quickButtons[i].IsEnabled = true;
                        // Puts back the normal small-text offset and scale that the countdown
                        // display changed.
                        _quickButtons[i].TextOffset = new Vector2(-20f, 17f);
                        _quickButtons[i].TextScale = Vector2.One;

                        if (qsItems[i] is Item item)
                        {
                            // A stackable item's count is re-read from the inventory, and it shows
                            // "0" once the item is gone.
                            if (item.IsStackable)
                            {
                                var itm = Account.Instance.Player.Inventory.GetItemById(item.Id);
                                if (itm == null)
                                    _quickButtons[i].Content = "0";
                                else
                                    _quickButtons[i].Content = itm.Amount.ToString();
                            }
                            else
                                _quickButtons[i].Text = "";
                        }
                        else
                            _quickButtons[i].Text = "";
                    }
                }
            }
        }

        public void Draw(IGuiRenderer renderer)
        {
            // The pad's texture is drawn from its source rectangle into its destination rectangle,
            // with white tinted by the pad's alpha.
            if (GamePad != null)
                renderer.DrawRegion(GamePad.Texture, GamePad.SourceRect, GamePad.DestRect, new Color(Color.White, GamePad.Alpha));
        }

        internal void SetTarget(ICharacter character)
        {
            // A null character clears the image, and the sizing below is then skipped.
            if (character == null)
                _targetButton.Image = null;
            else
                _targetButton.Image = character.Appearance.GetImage();

            if (_targetButton.Image != null)
            {
                // The image is sized from its width-to-height ratio and the button size, less 2
                // pixels for the border.
                var ratio = _targetButton.Image.Size.Width / _targetButton.Image.Size.Height;
                if (ratio > 1)
                    _targetButton.ImageSize = new Size2(_targetButton.Size.Width - 2, _targetButton.Size.Height * ratio - 2);
                else
                    _targetButton.ImageSize = new Size2(_targetButton.Size.Width * ratio - 2, _targetButton.Size.Height - 2);
            }
        }

        internal void Message(ChatMessage message)
        {
            var chatSrc = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            // Markers are only set while the chat screen exists and is not the active screen.
            if (chatSrc != null && GuiSystem.ActiveScreen != chatSrc)
            {
                // A message in the chat's active room sets the hot icon only if none is shown yet.
                // A broadcast sets the broadcast icon and replaces any existing icon.
                if (chatSrc.ActiveRoom == message.ChatRoom && _chatButton.HotIcon == null)
                    _chatButton.HotIcon = _hotIconImage;
                else if (message.MessageType == MessageType.Broadcast)
                {
                    _chatButton.HotIcon = _broadcastIconImage;
                }
            }
        }

        public void Whisper(long roomId)
        {
            var chatSrc = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            // Shows a lime-green "M" on the chat button while chat is closed; ShowChat clears it.
            if (chatSrc != null && GuiSystem.ActiveScreen != chatSrc)
            {
                _chatButton.Content = "M";
                _chatButton.TextOffset = new Vector2(-17f, 20f);
                _chatButton.TextColor = Color.LimeGreen;
            }
        }

        public override Size GetContentSize(IGuiContext context)
        {
            // The canvas always claims the whole GUI area.
            return new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
        }

        private Button CreateQuickSlot(BitmapFont font, int index)
        {
            // Slots form a diamond around the point 110 pixels in from the bottom-right corner:
            // index%4 of 0 is up, 1 left, 2 right and 3 down, each 42 pixels away. For example, a
            // GUI of 800×480 puts slot 0 at (690,328), and slot 4 shares that spot.
            int i = index % 4;
            int x = GameConfig.GuiWidth - 110;
            int y = GameConfig.GuiHeight - 110;

            switch (i)
            {
                case 0:
                    y -= 42;
                    break;
                case 1:
                    x -= 42;
                    break;
                case 2:
                    x += 42;
                    break;
                case 3:
                    y += 42;
                    break;
            }

            return Skin.Default.Create<Button>("circle-button-main", c =>
            {
                c.HorizontalAlignment = HorizontalAlignment.Left;
                c.VerticalAlignment = VerticalAlignment.Top;
                c.Position = new Point(x, y);
                c.Size = new Size(50, 50);
                c.Font = font;
                c.Name = "QuickSlot" + index;
                c.Clicked += (sender, args) => QuickItemClicked(c);
                c.TextOffset = new Vector2(-20f, 17f);
                c.TextClipping = false;
                c.ImageSize = new Size2(36f, 36f);
            });
        }

        private async void QuickItemClicked(Button button)
        {
            // Tag holds the slot's object, and null means the slot is empty.
            var obj = (IQuickItem)button.Tag;
            if (obj != null)
            {
                // A screen slot first hides every open screen, with the GUI suspended, then adds
                // the screen with the main screen as its return target. Because a screen is
                // neither an ability nor an item, it then also reaches the Activate call at the
                // end.
                if (obj is Screen scrn)
                {
                    GuiSystem.Suspend();
                    foreach (var openScrn in GuiSystem.Screens)
                        openScrn.Hide();
                    var scrnDlg = scrn as IScreen;
                    scrnDlg.ReturnScreen = GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
                    GuiSystem.Screens.Add(scrn);
                    GuiSystem.Resume();
                }

                var ability = button.Tag as Ability;
                // An ability that is already active is only shown as pressed and is not activated
                // again.
                if (ability != null && ability.Active)
                {
                    button.IsPressed = true;
                    return;
                }
                else if (button.Tag is Item)
                {
                    var item = button.Tag as Item;
                    if (item.Category != InventoryCategory.Consumable)
                    {
                        // For a non-consumable item with an equip slot, the item currently in that
                        // slot is looked up before activating. If activation succeeds, this button
                        // is bound to that earlier item, so the same slot swaps the two back on
                        // its next click.
                        EquipSlot slot = item.GetEquipSlot(item.Category);
                        var currentEquipped = Account.Instance.Player.Inventory.GetItem(slot);
                        if (slot != EquipSlot.Null)
                        {
                            if (obj.Activate())
                            {
                                button.Image = currentEquipped.GetImage();
                                button.Tag = currentEquipped;
                            }
                            return;
                        }
                    }
                }

                obj.Activate();
            }
            else
            {
                // An empty slot opens the quick-slot picker. On OK the settings are sent to the
                // server, and the main screen is shown again whatever the result.
                var selQS = new QuickSlotDialog(Game);
                GuiSystem.Screens.Add(selQS);

                if (await selQS.ShowDialog() == DialogResult.OK)
                    CharacterSend.CP_UPDATE_SETTINGS((FenmevanGame)Game);

                GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString()).Show();
            }
        }

        internal void SetQuickSlot(int index, TextureRegion2D image, IQuickItem tag)
        {
            // New abilities can't be placed while an ability is active, which leaves the slot
            // unchanged.
            if (tag is Ability && Account.Instance.Player.HasActiveAbility)
                return;
            var qsButn = _quickButtons[index];
            qsButn.Image = image;
            qsButn.Tag = tag;
            var item = qsButn.Tag as Item;
            if (item != null && item.IsStackable)
                qsButn.Text = item.Amount.ToString();
            else
                qsButn.Text = "";
            // Resets the enabled state, text offset and scale to the normal look, so no leftover
            // countdown styling remains.
            qsButn.IsEnabled = true;
            qsButn.TextOffset = new Vector2(-20f, 17f);
            qsButn.TextScale = Vector2.One;
        }

        internal void RefreshQSItems(IQuickItem prevItem, IQuickItem newItem)
        {
            foreach (var qsButn in _quickButtons)
            {
                var itm = (IQuickItem)qsButn.Tag;
                // Slots are matched on both Id and exact runtime type, so an item and an ability
                // with the same Id are kept apart.
                if (itm != null && prevItem != null && prevItem.Id == itm.Id && itm.GetType() == prevItem.GetType())
                {
                    // A null newItem empties every matching slot.
                    if (newItem == null)
                    {
                        qsButn.Image = null;
                        qsButn.Tag = null;
                        qsButn.Content = "";
                    }
                    else
                    {
                        qsButn.Image = newItem.GetImage();
                        qsButn.Tag = newItem;
                        var item = qsButn.Tag as Item;
                        // A stackable replacement shows "0" when the inventory no longer holds it,
                        // and otherwise its Amount. A non-stackable item replacement clears the
                        // slot, and a replacement that is not an item keeps its image and tag.
                        if (item != null && item.IsStackable)
                        {
                            var oItem = Account.Instance.Player.Inventory.GetItemById(item.Id);
                            if (oItem == null)
                                qsButn.Content = "0";
                            else
                                qsButn.Content = item.Amount.ToString();
                        }
                        else if (item != null)
                        {
                            qsButn.Image = null;
                            qsButn.Tag = null;
                            qsButn.Content = "";
                        }
                    }
                }
            }
        }

        internal void RefreshQSAbilities(int abilityId)
        {
            // Rebinds matching slots to the player's current instance of the ability. The tag
            // becomes null if the player no longer has it.
            var oAbl = Account.Instance.Player.Abilities.Get(abilityId);
            foreach (var qsButn in _quickButtons)
            {
                if (qsButn.Tag is Ability)
                {
                    var abl = (Ability)qsButn.Tag;
                    if (abl.Id == abilityId)
                        qsButn.Tag = oAbl;
                }
            }
        }

        private void QSSelectionChanged(Button qsPageButton, int index)
        {
            // index must be 0 or 1. The button's Tag is set to the other page, so the next click
            // flips back.
            if (index == 0)
                qsPageButton.Tag = 1;
            else
                qsPageButton.Tag = 0;

            foreach (var qs in _quickButtons)
                if (qs != null)
                    qs.IsVisible = false;
            // Shows slots index*4 to index*4+3; for example, index 1 shows slots 4–7 and hides
            // 0–3.
            for (int i = (index * 4); i < (index * 4) + 4; ++i)
                _quickButtons[i].IsVisible = true;
        }

        /// <summary>
        /// Empties every ability slot and resets its pressed, enabled and text state, so no
        /// cooldown or active look remains.
        /// </summary>
        internal void RemoveSpells()
        {
            foreach (var qsButn in _quickButtons)
            {
                if (qsButn.Tag is Ability)
                {
                    qsButn.IsPressed = false;
                    qsButn.IsEnabled = true;
                    qsButn.Text = "";
                    qsButn.Image = null;
                    qsButn.Tag = null;
                }
            }
        }

        /// <summary>
        /// Like RemoveSpells, but only clears ability slots that the player no longer has.
        /// </summary>
        internal void UpdateSpells()
        {
            foreach (var qsButn in _quickButtons)
            {
                if (qsButn.Tag is Ability)
                {
                    var qAbl = (Ability)qsButn.Tag;
                    var abl = Account.Instance.Player.Abilities.Get(qAbl.Id);
                    if (abl == null)
                    {
                        qsButn.IsPressed = false;
                        qsButn.IsEnabled = true;
                        qsButn.Text = "";
                        qsButn.Image = null;
                        qsButn.Tag = null;
                    }
                }
            }
        }

        /// <summary>
        /// While an ability is active, its own active slot shows as pressed and every other ability
        /// slot is disabled. When none is active, ability slots are released and their text
        /// cleared, and Update's re-enable pass turns disabled ones back on.
        /// </summary>
        internal void ToggleSpell(int abilityId)
        {
            foreach (var qsButn in _quickButtons)
            {
                var qsItem = (IQuickItem)qsButn.Tag;
                var abl = qsItem as Ability;
                if (abl != null)
                {
                    if (Account.Instance.Player.HasActiveAbility)
                    {
                        if (qsItem.Id == abilityId && abl.Active)
                        {
                            qsButn.IsPressed = true;
                        }
                        else
                            qsButn.IsEnabled = false;
                    }
                    else
                    {
                        qsButn.IsPressed = false;
                        qsButn.Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// Only the time is passed on to the progress bar.
        /// </summary>
        internal void ShowProgress(bool showAnim, short time)
        {
            _progressBar.SetProgress(time);
        }
    }
}
