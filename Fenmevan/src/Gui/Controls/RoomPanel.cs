/*
 * Builds one chat room tab: a top row with the message text box and the add and close buttons, and
 * a middle row that pairs the message list with the list of characters in the room. Typed text is
 * sent when Enter is pressed, or when the text itself ends in a line break. Both paths classify
 * the message with GetMessageType and pass it to SendMessage, which echoes commands locally, sends
 * through the Send calls and raises MessageSent. Incoming server events arrive through
 * OnMessageReceived, OnPrivateMessageReceived, UserConnChanged and the user list methods.
 * _charList holds each nick's authority value, so received lines can be shown with it. Sizes come
 * from GameConfig only in LoadControls and Resize, so Resize must be called after the GUI size
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.Network.Chat;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Controls
{
    /// <summary>
    /// Owners subscribe to AddRoom, ExitRoom and MessageSent before the buttons or a send can fire
    /// them, because the raising methods call the handlers directly.
    /// </summary>
    internal class RoomPanel: StackPanel
    {
        MessageListControl _messageReceiveControl;
        CharListControl _charListControl;
        /// <summary>
        /// Maps each nick to an authority value for characters currently in the room.
        /// OnMessageReceived uses it to pick the value passed with each line, and the add, remove
        /// and clear methods keep it in step with _charListControl.
        /// </summary>
        Dictionary<string, int> _charList;
        TextBox _txtBox;
        public event EventHandler AddRoom, ExitRoom, MessageSent;
        /// <summary>
        /// RoomId is copied into the message list only when LoadControls runs, so setting it later
        /// changes what outgoing messages carry but not the list's copy.
        /// </summary>
        public int RoomId { get; internal set; }
        public string RoomName { get; private set; }
        public ChatRooms RoomType { get; }
        public FenmevanGame Game { get; set; }
        /// <summary>
        /// Game, RoomId and RoomType must be assigned before LoadControls runs, because it reads
        /// the game services, RoomId and RoomName.
        /// </summary>
        public RoomPanel(int roomId, ChatRooms roomType, FenmevanGame game)
        {
            Game = game;
            this.RoomId = roomId;
            RoomType = roomType;
            RoomName = roomType.ToString();
            _charList = new Dictionary<string, int>();
            LoadControls();
        }

        public void LoadControls()
        {
            Orientation = Orientation.Vertical;

            var btnClose = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = "-";
                c.Size = new Size(36, 36);
                c.BackgroundColor = Color.Red;
                c.Clicked += (sender, args) => OnExitRoom();
            });

            var btnAdd = Skin.Default.Create<Button>("square-button", c =>
            {
                c.Content = "+";
                c.Size = new Size(36, 36);
                c.BackgroundColor = Color.LimeGreen;
                c.Clicked += (sender, args) => OnAddRoom();
            });

            _txtBox = Skin.Default.Create<TextBox>("text-box", c =>
            {
                c.Name = "Message";
                // Width GuiWidth - 120 leaves room on the same row for the two 36-pixel buttons
                // and the 10-pixel side margins. Resize reapplies the same value.
                c.Size = new Size(GameConfig.GuiWidth - 120, 36);
                c.Margin = new Thickness(10, 3);
                c.TextColor = Color.White;
                c.PointerDown += (sender, args) => Game.OnShowKeyboard(c, args);
                // There are two send paths: Enter arriving as a key press, or a line ending
                // arriving inside the text, which OnTextChanged handles.
                c.KeyPressed += TextBoxKeyPressed;
                c.TextChanged += OnTextChanged;
            });

            var topPanel = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left };

            topPanel.Items.Add(_txtBox);
            topPanel.Items.Add(btnAdd);
            topPanel.Items.Add(btnClose);

            var guiSystem = Game.Services.GetService<GuiSystem>();

            _charListControl = Skin.Default.Create<CharListControl>("stack-panel", c =>
            {
                c.GuiSystem = guiSystem;
                c.Name = "CharList";
                c.Size = new Size(140, GameConfig.GuiHeight - 104);
            });
            _charListControl.SetRoomName(RoomName);

            // The message list and character list widths add up to the middle panel width:
            // (GuiWidth - 160) + 140 = GuiWidth - 20.
            _messageReceiveControl = new MessageListControl(Game)
            {
                Name = "receiveMessage",
                Size = new Size(GameConfig.GuiWidth - 160, GameConfig.GuiHeight - 104),
                HorizontalAlignment = HorizontalAlignment.Left
            };

            _messageReceiveControl.RoomId = RoomId;

            if (RoomType == ChatRooms.Local)
            {
                _messageReceiveControl.MessageReceived("", 0, new ChatMessage("Join the Fenmevan Discord for info, help, and more. The invite can be found at www.game.example ", MessageType.Notice, RoomId));
            }

            // Rooms with an id below 2000 show an AccountNotVerified broadcast line while the
            // account is not verified; other rooms never show it.
            if (RoomId < 2000 && !Fenmevan.WorldContent.Account.Instance.Verified)
                _messageReceiveControl.MessageReceived("", 0, new ChatMessage(DbManager.FindMessage("AccountNotVerified"), MessageType.Broadcast, RoomId));

            var middlePanel = new StackPanel() { Orientation = Orientation.Horizontal };
            // Resize looks this panel up by this name, so the two names must match.
            middlePanel.Name = "MiddlePanel";

            middlePanel.Items.Add(_messageReceiveControl);
            middlePanel.Items.Add(_charListControl);
            middlePanel.Size = new Size(GameConfig.GuiWidth - 20, GameConfig.GuiHeight - 100);

            Items.Add(topPanel);
            Items.Add(middlePanel);
        }

        /// <summary>
        /// Reapplies the sizes LoadControls sets from GameConfig, then lets both child lists resize
        /// and re-measures. The panel itself takes the full GUI width and GuiHeight - 60.
        /// </summary>
        public void Resize()
        {
            Position = new Point(0, 0);
            Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight - 60);

            _txtBox.Size = new Size(GameConfig.GuiWidth - 120, 36);
            _charListControl.Size = new Size(140, GameConfig.GuiHeight - 104);
            _charListControl.Resize();

            _messageReceiveControl.Size = new Size(GameConfig.GuiWidth - 160, GameConfig.GuiHeight - 104);
            StackPanel middlePanel = FindControl<StackPanel>("MiddlePanel");
            middlePanel.Size = new Size(GameConfig.GuiWidth - 20, GameConfig.GuiHeight - 100);

            _messageReceiveControl.Resize();
            InvalidateMeasure();
        }

        private void TextBoxKeyPressed(object sender, KeyboardEventArgs e)
        {
            if (e.Key == Keys.Enter)
            {
                // With an empty box nothing is sent and the text is left as it is.
                if (string.IsNullOrEmpty(_txtBox.Text))
                    return;

                var message = new ChatMessage(_txtBox.Text.RemoveLineEndings(), RoomId);
                message.MessageType = GetMessageType(message);

                // The box is cleared before the second empty check, so text that is empty after
                // RemoveLineEndings is dropped and the box is still cleared.
                _txtBox.Text = "";

                if (string.IsNullOrEmpty(message.MessageText))
                    return;

                SendMessage(message);
            }
        }

        #region ButtonPressed
        private void OnAddRoom()
        {
            AddRoom(this, EventArgs.Empty);
        }

        private void OnExitRoom()
        {
            ExitRoom(this, EventArgs.Empty);
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            TextBox txt = (TextBox)sender;

            if (string.IsNullOrEmpty(txt.Text))
                return;

            // This covers a line break that reaches the text itself instead of arriving as an
            // Enter key event. The rest of the handler mirrors TextBoxKeyPressed.
            if (txt.Text.EndsWith("\r") || txt.Text.EndsWith("\n"))
            {
                var message = new ChatMessage(txt.Text.RemoveLineEndings(), RoomId);
                message.MessageType = GetMessageType(message);

                txt.Text = "";

                if (string.IsNullOrEmpty(message.MessageText))
                    return;

                SendMessage(message);
            }
        }

        /// <summary>
        /// Checks the untrimmed text. A leading slash gives Broadcast for "/broadcast" when
        /// Authority is below 3, and Command otherwise. Without a slash, private rooms give Whisper
        /// and all other rooms give Chat. For example, " /who" with a leading space is classed as
        /// Chat here, and SendMessage turns it into Command after trimming.
        /// </summary>
        private MessageType GetMessageType(ChatMessage message)
        {
            if (message.MessageText.StartsWith("/"))
            {
                if (message.MessageText.StartsWith("/broadcast") && Account.Instance.Authority < 3)
                    return MessageType.Broadcast;
                else
                    return MessageType.Command;
            }
            else if (RoomType == ChatRooms.Private)
                return MessageType.Whisper;
            else
                return MessageType.Chat;
        }

        /// <summary>
        /// Sets both the GUI system's focused control and the box's own focus, then moves the caret
        /// to the end of any text already typed.
        /// </summary>
        public void OnFocus(GuiSystem guiSystem)
        {
            guiSystem.FocusedControl = _txtBox;
            _txtBox.Focus();
            _txtBox.SelectionStart = _txtBox.Text.Length;
        }
        #endregion

        #region ServerCommands
        /// <summary>
        /// Sends message to appropriate recipient
        /// </summary>
        /// <param name="message">Message</param>
        public void SendMessage(ChatMessage message)
        {
            // Trimming happens here, after GetMessageType has already run on the untrimmed text.
            message.MessageText = message.MessageText.Trim();

            // Any slash text becomes Command here, which replaces a Broadcast type chosen by
            // GetMessageType. It is shown in this room under the player's name before it is sent.
            if (message.MessageText.StartsWith("/"))
            {
                //Command message
                message.MessageType = MessageType.Command;
                OnMessageReceived(Account.Instance.Player.Name, message);
            }

            // Whispers go out through the private chat call; everything else goes through the room
            // chat call with the player's name and RoomId.
            if (message.MessageType == MessageType.Whisper)
                Send.CP_PRIVATE_CHAT(message);
            else
            {
                // A slash message from an account with Authority above 3 whose player has 0 HP is
                // not sent. An Info line with the NoSendCommand text is shown instead.
                if (message.MessageText.StartsWith("/") && Account.Instance.Authority > 3 && Account.Instance.Player.Stats.Hp == 0)
                    OnMessageReceived("", new ChatMessage(DbManager.FindMessage("NoSendCommand"), MessageType.Info, RoomId));
                else
                    Send.CP_CHAT(message, Account.Instance.Player.Name, RoomId);
            }


            // MessageSent is raised on every path, including the blocked command path.
            MessageSent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Repeats the last message writen typically in a trade channel.
        /// </summary>
        public void RepeatLast()
        {
            // Needs at least one item in the list and a ChatCount above 1. The last message is
            // only placed in the box with the caret at its end; it is not sent.
            if (_messageReceiveControl.Items.Count > 0)
            {
                if (_messageReceiveControl.ChatCount > 1)
                {
                    var lastMessage = _messageReceiveControl.GetLastMessage();
                    _txtBox.Text = lastMessage;
                    _txtBox.SelectionStart = _txtBox.Text.Length;
                }
            }
        }

        /// <summary>
        /// Invokes when <see cref="ChatMessage"/> is received
        /// </summary>
        public void OnMessageReceived(string nick, ChatMessage message)
        {
            // The value passed with the line is the nick's stored authority from _charList, or 3
            // when the nick is empty or not in the room.
            System.Threading.SynchronizationContext.Current.InvokeIfRequired(() =>
                _messageReceiveControl.MessageReceived(nick, (!string.IsNullOrEmpty(nick) && _charList.ContainsKey(nick)) ? _charList[nick] : 3, message));
        }

        /// <summary>
        /// Invoked when a private <see cref="ChatMessage"/> is received
        /// </summary>
        public void OnPrivateMessageReceived(string nick, ChatMessage message)
        {
            // Private lines always use the value 3, without looking the nick up.
            System.Threading.SynchronizationContext.Current.InvokeIfRequired(() =>
                _messageReceiveControl.MessageReceived(nick, 3, message));
        }

        public void OnLoggedIn()
        {
        }

        public void OnLoggedOut()
        {
        }

        /// <summary>
        /// Add user to user list control
        /// </summary>
        /// <param name="nick">Nickname</param>
        public void AddUserToList(string nick, int auth)
        {
            // A nick that is already present is ignored, so its first authority value stays.
            if (!_charList.ContainsKey(nick))
            {
                _charList.Add(nick, auth);
                _charListControl.AddUserToList(nick, auth);
            }
        }

        /// <summary>
        /// Remove user from user list control
        /// </summary>
        /// <param name="nick">Nickname</param>
        public void RemoveUserFromList(string nick)
        {
            // Finds the key equal to nick; when none is found, neither list changes.
            var channelString = (from c in _charList.Keys where c == nick select c).FirstOrDefault();

            if (channelString != null)
            {
                _charList.Remove(channelString);
                _charListControl.RemoveUserFromList(nick);
            }
        }

        /// <summary>
        /// Invoked when user connects or disconnects
        /// </summary>
        /// <param name="nick">Nickname</param>
        /// <param name="connected">User true if connected</param>
        public void UserConnChanged(string nick, bool connected)
        {
            // The nick is prefixed to the ChatConnected or ChatDisconnected text and shown as an
            // Info line in this room.
            if (connected)
                OnMessageReceived("", new ChatMessage(nick + DbManager.FindMessage("ChatConnected"), MessageType.Info, RoomId));
            else
                OnMessageReceived("", new ChatMessage(nick + DbManager.FindMessage("ChatDisconnected"), MessageType.Info, RoomId));
        }

        /// <summary>
        /// Invoked when successfully leaving the room.
        /// Handles cleanup.
        /// </summary>
        public void ClearUsers()
        {
            // PreventUpdate stays raised while each listed nick is removed from the control. The
            // dictionary is cleared afterwards, so the two lists stay in step.
            _charListControl.PreventUpdate = true;
            foreach (string c in _charList.Keys.ToList()) _charListControl.RemoveUserFromList(c);
            _charList.Clear();
            _charListControl.PreventUpdate = false;
        }

        #endregion
    }
}
