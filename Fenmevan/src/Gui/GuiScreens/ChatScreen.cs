using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Gui;
using MonoGame.Extended.TextureAtlases;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;
using Fenmevan.Network.Chat;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Gui.Controls;
using Fenmevan.Utils.Const;

namespace Fenmevan.Gui.GuiScreens {
	public class ChatScreen : Screen {
		private StackPanel _mainPanel;
		private SliderPanel _roomSelector;
		private Dictionary<int, RoomPanel> _subscribedRooms;
		private TextureRegion2D _privateRoomImage;
		private string _playerName;
		public Game Game { get; set; }
		public int ActiveRoom { get; private set; }

		private TextureRegion2D _hotIconImage;
		public DateTime LastMessage { get; set; }

		public event EventHandler<EventArgs> ChatClosed;

		public ChatScreen(Game game) {
			Game = game;
			_hotIconImage = GameConfig.Atlas.GetRegion("exclamation-icon");
			_subscribedRooms = new Dictionary<int, RoomPanel>();
			ChatCommandHelper.Game = game;
			Name = ScreenIndex.ChatScreen.ToString();
			LastMessage = DateTime.Now;
			LoadScreen();
		}

		public override void OnKeyPressed(KeyboardEventArgs e) {
			if (e.Key == Keys.Enter) {
				if (_subscribedRooms.ContainsKey(ActiveRoom)) _subscribedRooms[ActiveRoom].OnFocus(Parent);
			} else if (e.Key == Keys.Up) {
				// Repeating the last message is limited to accounts with Authority below 2.
				if (Account.Instance.Authority < 2 && _subscribedRooms.ContainsKey(ActiveRoom)) _subscribedRooms[ActiveRoom].RepeatLast();
			} else if (e.Key == Keys.Escape)
				Exit();
		}

		private void LoadScreen() {
			Content = null;

			var dialog = Skin.Default.Create<StackPanel>("dialog", c => c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight));
			_roomSelector = new SliderPanel {
				Orientation = Orientation.Horizontal,
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Size = new Size(GameConfig.GuiWidth - 90, 50)
			};

			var exit = Skin.Default.Create<Button>("square-button", c => {
				c.Name = "exit";
				c.Text = DbManager.FindMessage("Close");
				c.BackgroundColor = Color.Red;
				c.Clicked += (sender, args) => Exit();
				c.Size = new Size(75, 48);
				c.HorizontalAlignment = HorizontalAlignment.Right;
			});
			var bottomPanel = new StackPanel { Orientation = Orientation.Horizontal, Name = "BottomPanel", Items = { _roomSelector, exit }, Size = new Size(GameConfig.GuiWidth, 50) };
			var container = new StackPanel { Orientation = Orientation.Vertical, Items = { new StackPanel { Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight - 50) }, bottomPanel }, Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight) };
			_mainPanel = container;


			dialog.Items.Add(_mainPanel);


			Content = dialog;


		}

		public override void Show() {
			if (Content == null) return;

			// Relayouts only when the configured GUI size changed since the controls were built.
			if (Content.Size.Width != GameConfig.GuiWidth || Content.Size.Height != GameConfig.GuiHeight) Resize();
			// ActiveRoom 0 means no room has been subscribed yet, so there is no input box to
			// focus.
			if (ActiveRoom == 0) return;

			var input = _subscribedRooms[ActiveRoom].FindControl<TextBox>("Message");
			// Without a Parent the screen is never shown and the chat emote is not set.
			if (Parent != null) {
				Parent.FocusedControl = input;
				input.Focus();
				Account.Instance.Player.SetEmote(EmoteType.Chat, true, true);
				base.Show();
			}
		}

		private void Resize() {
			_roomSelector.Size = new Size(GameConfig.GuiWidth - 90, 50);
			var bottomPanel = FindControl<StackPanel>("BottomPanel");
			bottomPanel.Size = new Size(GameConfig.GuiWidth, 50);
			_mainPanel.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
			Content.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
			Content.Position = new Point(0, 0);
			foreach (var r in _subscribedRooms.Values) r.Resize();
			Content.InvalidateMeasure();
			InvalidateAll(Content);
		}

		private void InvalidateAll(Control rootControl) {
			rootControl.InvalidateMeasure();
			// ToList snapshots the children so the recursion does not enumerate a live collection.
			foreach (Control child in rootControl.Children.ToList()) InvalidateAll(child);
		}

		public override void Hide() {
			// Guarded because with no rooms ActiveRoom has no panel.
			if (_subscribedRooms.Count > 0) _subscribedRooms[ActiveRoom].FindControl<TextBox>("Message").IsFocused = false;
			Account.Instance.Player.SetEmote(EmoteType.None, true, true);
			ChatClosed?.Invoke(this, EventArgs.Empty);
			base.Hide();
		}

		private void ShowRoom(object sender, EventArgs args) {
			var but = (ToggleButton)sender;
			ActiveRoom = int.Parse(but.Name);
			while (_mainPanel.Items.Count > 1) _mainPanel.Items.RemoveAt(0);
			_mainPanel.Items.Insert(0, _subscribedRooms[ActiveRoom]);
			foreach (ToggleButton b in _roomSelector.Items) b.IsChecked = false;
			// Clears the "M" new-message marker set by private messages once the tab is opened.
			if ((string)but.Content == "M") but.Content = "";
			but.HotIcon = null;
			InvalidateAll(Content);
			but.IsChecked = true;
		}

		internal void AddUserToList(int room, string nick, byte auth) {
			if (_subscribedRooms.ContainsKey(room)) _subscribedRooms[room].AddUserToList(nick, auth);
			//private chat
			if (room > 2020) {
				var button = FindControl<ToggleButton>(room.ToString());
				if (button != null && button.Image == null && button.Text == null) button.Text = ChatRooms.Private.ToString();
			}
		}

		internal void RemoveUserFromList(int room, string nick, byte auth) {
			if (_subscribedRooms.ContainsKey(room)) _subscribedRooms[room].RemoveUserFromList(nick);
		}

		internal void UserConnChanged(int room, string nick, bool connected) {
			if (_subscribedRooms.ContainsKey(room)) _subscribedRooms[room].UserConnChanged(nick, connected);
		}

		internal void OnPrivateMessageReceived(int room, string sender, ChatMessage chatMessage) {
			if (_subscribedRooms.ContainsKey(room)) _subscribedRooms[room].OnMessageReceived(sender, chatMessage);
			else _subscribedRooms[-Account.Instance.Player.MapId].OnPrivateMessageReceived(sender, chatMessage);
			// Only tabs named after this room id get the "M" marker, and never for the player's
			// own messages or while that room is shown.
			foreach (Button b in _roomSelector.Items) {
				if (b.Name == room.ToString() && sender != Account.Instance.Player.Name) {
					if (ActiveRoom != room) {
						b.Content = "M";
						b.TextOffset = new Vector2(-14, 16);
						b.TextColor = Color.LimeGreen;
					}
				}
			}
		}

		//world wide public message
		public void OnMessageReceived(string sender, ChatMessage chatMessage) {
			// Copied to an array so handlers that change subscriptions cannot break the
			// enumeration; with no rooms nothing is routed and no tab is marked.
			var rooms = _subscribedRooms.Values.ToArray();
			if (rooms.Length == 0) return;
			switch (chatMessage.MessageType) {
			case MessageType.Broadcast:
				foreach (var p in rooms) p.OnMessageReceived(sender, chatMessage);
				break;

			case MessageType.Notice:
			case MessageType.Info:
				foreach (var p in rooms) p.OnMessageReceived(sender, chatMessage);
				break;

			case MessageType.Warning:
				foreach (var p in rooms) p.OnMessageReceived(sender, chatMessage);
				break;

			case MessageType.Threat:
				foreach (var p in rooms) p.OnMessageReceived(sender, chatMessage);
				break;

			// Command replies go only to the shown room, whispers to the negated-map-id panel, and
			// any other type to its own ChatRoom; each indexer throws if that key is absent.
			case MessageType.Command:
				_subscribedRooms[ActiveRoom].OnMessageReceived(sender, chatMessage);
				break;

			case MessageType.Whisper:
				_subscribedRooms[-Account.Instance.Player.MapId].OnMessageReceived(sender, chatMessage);
				break;

			default:
				_subscribedRooms[chatMessage.ChatRoom].OnMessageReceived(sender, chatMessage);
				break;
			}
			//不是当前房间 提示有消息
			if (ActiveRoom != chatMessage.ChatRoom) {
				foreach (Button b in _roomSelector.Items) {
					if (b.Name == chatMessage.ChatRoom.ToString()) b.HotIcon = _hotIconImage;
				}
			}
		}

		/// <summary>
		/// Local is a single slot: a second Local subscription re-keys the existing panel and its
		/// tab to the new id instead of adding a tab, clearing its user list and keeping ActiveRoom
		/// on it if it was shown.
		/// </summary>
		public void SubscribeRoom(int roomId, ChatRooms roomtype) {
			//If roomtype == local then replace subscription
			if (roomtype == ChatRooms.Local && _subscribedRooms.Any(f => f.Value.RoomName == ChatRooms.Local.ToString())) {
				var remRoom = _subscribedRooms.Where(f => f.Value.RoomName == ChatRooms.Local.ToString()).First();
				var button = FindControl<ToggleButton>(remRoom.Key.ToString());
				if (button != null) button.Name = roomId.ToString();
				_subscribedRooms.Remove(remRoom.Key);
				remRoom.Value.ClearUsers();
				remRoom.Value.RoomId = roomId;
				_subscribedRooms.Add(roomId, remRoom.Value);
				if (ActiveRoom == remRoom.Key) ActiveRoom = roomId;
			} else {
				if (roomtype == ChatRooms.Private)
					foreach (ToggleButton children in _roomSelector.Children)
						if ((string)children.Tag == _playerName) {
							children.Click();
							return;
						}
				if (!_subscribedRooms.ContainsKey(roomId)) {
					var roomPanel = new RoomPanel(roomId, roomtype, (FenmevanGame)Game) { Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight - 60), Offset = new Vector2(0, 4) };
					roomPanel.AddRoom += OnAddRoom;
					roomPanel.ExitRoom += OnExitRoom;
					roomPanel.MessageSent += MessageSent;
					var x = 0;
					while (!_subscribedRooms.ContainsKey(roomId) && x < 10) {
						Thread.SpinWait(50);
						x++;
					}
					// The indexer assigns rather than Add, so this line does not throw even if the
					// key appeared meanwhile.
					_subscribedRooms[roomId] = roomPanel;
					ActiveRoom = roomId; //is active room
					while (_mainPanel.Items.Count > 1) _mainPanel.Items.RemoveAt(0);
					_mainPanel.Items.Insert(0, _subscribedRooms[ActiveRoom]);
					_mainPanel.InvalidateMeasure();

					//room list buttons
					foreach (ToggleButton b in _roomSelector.Items) b.IsChecked = false;
					ToggleButton button = null;
					if (roomtype == ChatRooms.Private)
						button = Skin.Default.Create<ToggleButton>("toggle-button", c => {
							c.Image = _privateRoomImage;
							c.Name = roomPanel.RoomId.ToString();
							c.Tag = _playerName;
							c.Size = new Size(60, 48);
							c.Font = GameConfig.Fonts["smallFont"];
							c.HotIconOffset = new Point(14, 10);
							c.Clicked += (sender, args) => ShowRoom(sender, args);
						});
					else //Any other messages
						button = Skin.Default.Create<ToggleButton>("toggle-button", c => {
							c.Content = roomPanel.RoomName; //room setting name
							c.Name = roomPanel.RoomId.ToString();
							c.Size = new Size(60, 48);
							c.HotIconOffset = new Point(14, 10);
							c.Clicked += (sender, args) => ShowRoom(sender, args);
						});
					// The Local tab is kept first in the selector; other tabs are appended in
					// subscription order.
					if (roomtype == ChatRooms.Local) _roomSelector.Items.Insert(0, button);
					else _roomSelector.Items.Add(button);
					button.IsChecked = true;
				} else {
					ActiveRoom = roomId; //is active room id
					foreach (ToggleButton b in _roomSelector.Children)
						if(b.Name == roomId.ToString()) b.IsChecked = true;
						else b.IsChecked = false;
					while (_mainPanel.Items.Count > 1) _mainPanel.Items.RemoveAt(0);
					_mainPanel.Items.Insert(0, _subscribedRooms[ActiveRoom]);
				}
			}
		}

		public void UnsubscribeRoom(int room) {
			if (_subscribedRooms.Keys.Contains(room)) {
				_subscribedRooms.Remove(room);
				//shows another room instead of closed
				if (_subscribedRooms.Count > 0) {
					// After closing the shown room, the first remaining key becomes active;
					// Dictionary key order is not guaranteed to match tab order.
					ActiveRoom = _subscribedRooms.Keys.ToList()[0];
					while (_mainPanel.Items.Count > 1) _mainPanel.Items.RemoveAt(0);
					_mainPanel.Items.Insert(0, _subscribedRooms[ActiveRoom]);
				} else ActiveRoom = 0;
				var b = _roomSelector.FindControl<ToggleButton>(room.ToString());
				_roomSelector.Items.Remove(b);
			}
			// Invalidated even when the room was not subscribed.
			Content.InvalidateMeasure();
		}


		private void OnExitRoom(object sender, EventArgs e) {
			var roomPanel = (RoomPanel)sender;
			// Local, CM and Party rooms are left without notifying the server; other rooms send a
			// change-room request with 0 as the target.
			if (roomPanel.RoomType != ChatRooms.Local && roomPanel.RoomType != ChatRooms.CM && roomPanel.RoomType != ChatRooms.Party) Send.CP_CHANGE_ROOM(0, roomPanel.RoomId);
		}

		/// <summary>
		/// async void: exceptions after the await are not observable by the caller.
		/// </summary>
		private async void OnAddRoom(object sender, EventArgs e) {
			if (!Account.Instance.Player.IsAlive) return;
			// If the dialog is already open, this call closes it instead of opening a second one.
			var addRoomDialog = (AddRoomDialog)Parent.Screens.Where(f => f.GetType() == typeof(AddRoomDialog)).SingleOrDefault();
			if (addRoomDialog == null) {
				Hide();
				addRoomDialog = new AddRoomDialog();
				Parent.Screens.Add(addRoomDialog);
				addRoomDialog.Show();
				await addRoomDialog.ShowDialog();
				var roomId = (int)addRoomDialog.Result;
				// Result 1 selects the local room for the current map, keyed by the negated map
				// id.
				if (roomId == 1) roomId = -Account.Instance.Player.MapId;
				// The join is only requested from the server; the panel is added later when
				// SubscribeRoom is called.
				if (addRoomDialog.DialogResult == DialogResult.OK && !_subscribedRooms.ContainsKey(roomId)) Send.CP_CHANGE_ROOM(roomId, 0);
				Parent.Screens.Remove(addRoomDialog);
				Show();
			} else {
				Parent.Screens.Remove(addRoomDialog);
			}
		}

		/// <summary>
		/// Must run before a private room is subscribed, since the private tab takes its image and
		/// tag from these fields.
		/// </summary>
		internal void SetPrivateRoom(Player player) {
			_privateRoomImage = player.Appearance.GetImage();
			_playerName = player.Name;
		}


		private void MessageSent(object sender, EventArgs e) {
			LastMessage = DateTime.Now;
		}

		private void Exit() {
			Hide();
		}

		internal bool HasRoom(string v) {
			// FirstOrDefault on an empty match yields a default pair whose Value is null, so this
			// returns false.
			return _subscribedRooms.Where(f => f.Value.RoomName == v).FirstOrDefault().Value != null;
		}
	}
}
