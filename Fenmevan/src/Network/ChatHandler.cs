/*
 * Handles packets from the chat server and turns them into chat screen updates. Each method is
 * registered for one PacketDefinitions code through its PacketHandler attribute and reads the
 * packet's fields in the order the server writes them. The methods share the ChatScreen found by
 * name in GuiSystem.Screens and the player state in Account.Instance. SP_CHAT_CONNECT_OK installs
 * a fresh ChatScreen and asks to join rooms; each SP_JOIN_ROOM_OK or SP_PRIVATE_ROOM_ID then
 * subscribes that room and requests its user list, which comes back as SP_ROOM_LIST. Local chat
 * uses the negated map id as its room id.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Gui.ControlsEngine;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Entities;
using Fenmevan.Entities.Systems;
using Fenmevan.Gui;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network.Chat;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Text;

namespace Fenmevan.Network
{
    public class ChatHandler : PacketHandler<FenmevanClient>
    {
        /// <summary>
        /// The constructor keeps the game, used to create screens and reach services, and the
        /// GuiSystem whose screen collection every handler searches.
        /// </summary>
        public ChatHandler(Microsoft.Xna.Framework.Game game, GuiSystem guiSystem)
        {
            this.Game = game;
            this.GuiSystem = guiSystem;
        }
        public GuiSystem GuiSystem { get; set; }
        public Microsoft.Xna.Framework.Game Game { get; set; }

        [PacketHandler(PacketDefinitions.SP_CHAT_CONNECT_OK)]
        public void SP_CHAT_CONNECT_OK(FenmevanClient client, Packet packet)
        {
            // The local room joined below is the negation of this map id, so map 7 uses room -7.
            var mapId = Account.Instance.Player.MapId;

            var chatScreen = new ChatScreen(Game);
            // The last connection's chat screen gives way to this one.
            GuiSystem.Screens.Remove(GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString()));
            GuiSystem.Screens.Add(chatScreen);
            // Room joins are requested only after the new screen is in the collection, so the
            // SP_JOIN_ROOM_OK replies find it when they look it up by name.
            Send.CP_CHANGE_ROOM(-mapId, 0);

            // Authority levels below 3, or exactly 4, join the CM room. Levels above 1 also join
            // the Admin and GeneralGM rooms.
            if (Account.Instance.Authority < 3
                || Account.Instance.Authority == 4)
                Send.CP_CHANGE_ROOM((int)ChatRooms.CM, 0);

            if(Account.Instance.Authority > 1)
            {
                Send.CP_CHANGE_ROOM((int)ChatRooms.Admin, 0);
                Send.CP_CHANGE_ROOM((int)ChatRooms.GeneralGM, 0);
            }
        }
      

        [PacketHandler(PacketDefinitions.SP_CHAT)]
        public void SP_CHAT(FenmevanClient client, Packet packet)
        {
            // Fields must be read in this order: the 12-wide name, room id, message type, one
            // extra byte, then the text. The extra byte is read only to move past it.
            string characterName = packet.GetString(12);
            int roomId = packet.GetInt(); //channel id
            MessageType messageType = (MessageType) packet.GetByte();
            var messageSort = packet.GetByte();
            var message = packet.GetString();
            ChatScreen chatScreen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            var chatmessage = new ChatMessage(message, messageType, roomId);
            ICharacter player = null;
            // A room id equal to the negated map id marks local chat. Only in that case is the
            // speaker looked up among rendered characters so text can be set on them; for other
            // rooms, or when no character is found, player stays null.
            if (roomId == -Account.Instance.Player.MapId)
            {
                // local message
                var renderer = Game.Services.GetService<EntityRenderer>();
                player = renderer.GetCharacter(characterName);              
                
            }
            // Messages from senders on the ignore list are dropped entirely: no text on the
            // character, no chat screen line and no message in the gameplay controls.
            if (!Account.Instance.Player.IgnoreList.Contains(characterName))
            {
                if(player != null)
                    player.SetChat(characterName, chatmessage.MessageText);
                chatScreen.OnMessageReceived(characterName, chatmessage);
                var mainscreen = (MainScreen)GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
                var gameplayControl = (GameplayControls)mainscreen.Content;
                gameplayControl.Message(chatmessage);
            }
        }
        [PacketHandler(PacketDefinitions.SP_PRIVATE_CHAT)]
        public void SP_PRIVATE_CHAT(FenmevanClient client, Packet packet)
        {
            // Private messages carry no message-type byte, unlike SP_CHAT. The type is fixed to
            // Whisper, and the room id is passed both to the chat screen and to
            // GameplayControls.Whisper.
            string characterName = packet.GetString(12);
            int roomId = packet.GetInt(); //channel id
            var messageSort = packet.GetByte();
            var message = packet.GetString();
            if (!Account.Instance.Player.IgnoreList.Contains(characterName))
            {
                ChatScreen chatScreen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
                var chatmessage = new ChatMessage(message, MessageType.Whisper, roomId);
                chatScreen.OnPrivateMessageReceived(roomId, characterName, chatmessage);

                var mainscreen = (MainScreen)GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
                var gameplayControl = (GameplayControls)mainscreen.Content;
                gameplayControl.Whisper(roomId);
            }
        }


        [PacketHandler(PacketDefinitions.SP_BROADCAST_CHAT)]
        public void SP_BROADCAST_CHAT(FenmevanClient client, Packet packet)
        {
            // Broadcasts have no sender name or room. They are posted with an empty name and room
            // 0, and the ignore list is not checked.
            var messageSort = packet.GetByte();
            var message = packet.GetString();
           
                // broadcast GlobalChat
              ChatScreen chatScreen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
                var chatmessage = new ChatMessage(message, MessageType.Broadcast, 0);
                chatScreen.OnMessageReceived("", chatmessage);

                var mainscreen = (MainScreen)GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
                var gameplayControl = (GameplayControls)mainscreen.Content;
            gameplayControl.Message(chatmessage);
            
        }

        [PacketHandler(PacketDefinitions.SP_JOIN_ROOM_OK)]
        public void SP_JOIN_ROOM_OK(FenmevanClient client, Packet packet)
        {
            int roomId = packet.GetInt();            
            var screen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            // Room ids of 0 or below are treated as local. Positive ids are cast straight to
            // ChatRooms, so the server's room ids must line up with that enum's values.
            var roomtype = ChatRooms.Local;
            if (roomId > 0)
                roomtype = (ChatRooms)roomId;
            screen.SubscribeRoom(roomId, roomtype);
            // Party rooms are also recorded on the player's Party object; SP_PRIVATE_ROOM_ID does
            // the same.
            if(roomtype == ChatRooms.Party)
                Account.Instance.Player.Party.ChatRoomId = roomId;

            Send.CP_GET_CHAT_LIST(roomId);

            // Realm event notices are posted only once. ChatConnected is set after the loop, so
            // later room joins skip this block.
            if (!Account.Instance.ChatConnected)
            {
                foreach (var line in Account.Instance.RealmEvents)
                {
                    string time = "";
                    // Length is read as minutes and formatted with the largest unit it reaches:
                    // 1500 becomes "1d 1h 0m", 90 becomes "1h 30m", 45 becomes "45m", and anything
                    // under one minute leaves time empty.
                    var timeSpan = TimeSpan.FromMinutes(line.Value.Length);
                    if (timeSpan.TotalDays >= 1) time = timeSpan.ToString("d\\d\\ h\\h\\ m\\m");
                    else if (timeSpan.TotalHours >= 1) time = timeSpan.ToString("h\\h\\ m\\m");
                    else if (timeSpan.TotalMinutes >= 1) time = timeSpan.ToString("m\\m");

                    string message = "";
                    // Each event type uses a DbManager text template, with [x] replaced by the
                    // rate and [y] by the time. RealmXP and PlayerXP share the PlusExp template,
                    // and a rate of 0 or below adds nothing.
                    if (line.Key == EventType.RealmXP && line.Value.Rate > 0)
                        message += DbManager.FindMessage("PlusExp").Replace("[x]", line.Value.Rate.ToString()).Replace("[y]", time);
                    if (line.Key == EventType.RealmNormalLoot && line.Value.Rate > 0)
                        message += DbManager.FindMessage("PlusNLoot").Replace("[x]", line.Value.Rate.ToString()).Replace("[y]", time);
                    if (line.Key == EventType.RealmLegendaryLoot && line.Value.Rate > 0)
                        message += DbManager.FindMessage("PlusLLoot").Replace("[x]", line.Value.Rate.ToString()).Replace("[y]", time);
                    if (line.Key == EventType.PlayerXP && line.Value.Rate > 0)
                        message += DbManager.FindMessage("PlusExp").Replace("[x]", line.Value.Rate.ToString()).Replace("[y]", time);

                    // The notices go to the local room, which is the negated map id.
                    var chatmessage = new ChatMessage(message, MessageType.Info, -Account.Instance.Player.MapId);
                    screen.OnMessageReceived("", chatmessage);
                }
                Account.Instance.ChatConnected = true;
            }
        }
        [PacketHandler(PacketDefinitions.SP_LEAVE_ROOM_OK)]
        public void SP_LEAVE_ROOM_OK(FenmevanClient client, Packet packet)
        {
            int roomId= packet.GetInt();       
            var screen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            screen.UnsubscribeRoom(roomId);
        }
        [PacketHandler(PacketDefinitions.SP_ROOM_LIST)]
        public void SP_ROOM_LIST(FenmevanClient client, Packet packet)
        {
            var players = new List<string>();
            // The user list is a count followed by that many entries, each a 12-wide name and a
            // connection byte.
            int roomId = packet.GetInt();            
            int userCount = packet.GetInt();

            ChatScreen screen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            for (int i = 0; i < userCount; i++)
            {
                string charname = packet.GetString(12);
                byte conn = packet.GetByte();
                screen.AddUserToList(roomId, charname, conn);
            }
        }
        [PacketHandler(PacketDefinitions.SP_PLAYER_JOINED_CHAT)]
        public void SP_PLAYER_JOINED_CHAT(FenmevanClient client, Packet packet)
        {           
            var screen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            // This handler creates the chat screen when it is missing. The other handlers that
            // look the screen up either skip a missing screen or assume it is already there.
            if (screen == null) // if screen isnt created yet
            {
                screen = new ChatScreen(Game);
                GuiSystem.Screens.Add(screen);
            }
            // C# evaluates arguments in the order they are written, so these named arguments still
            // read the room, name and auth byte in packet order. Reordering them here would
            // misread the packet.
            screen.AddUserToList(room: packet.GetInt(), nick: packet.GetString(12), auth: packet.GetByte());
        }

        [PacketHandler(PacketDefinitions.SP_PLAYER_LEFT_CHAT)]
        public void SP_PLAYER_LEFT_CHAT(FenmevanClient client, Packet packet)
        {
            ChatScreen screen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            if(screen != null)
                screen.RemoveUserFromList(room: packet.GetInt(), nick: packet.GetString(12), auth: packet.GetByte());
        }

        [PacketHandler(PacketDefinitions.SP_PLAYER_CONN_CHANGED)]
        public void SP_PLAYER_CONN_CHANGED(FenmevanClient client, Packet packet)
        {
            ChatScreen screen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            if (screen != null)
            {
                int roomId = packet.GetInt();//channel
                string charname = packet.GetString(12);
                // Connection state arrives as a bool here, while the join and leave packets carry
                // a byte.
                bool connected = packet.GetBool();
                screen.UserConnChanged(roomId, charname, connected);
            }
        }
         

        [PacketHandler(PacketDefinitions.SS_MESSAGE)]
        public void SS_MESSAGE(FenmevanClient client, Packet packet)
        {
            // The MsgType member's name is the key looked up in DbManager, so renaming a member
            // changes which text is shown.
            var msgtype = (MsgType)packet.GetByte();            
            string msg = DbManager.FindMessage(msgtype.ToString());

            ChatScreen screen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            ChatMessage chatmessage = new ChatMessage(msg, MessageType.Warning, 0);
            screen.OnMessageReceived("", chatmessage);

        }

   

        [PacketHandler(PacketDefinitions.SP_PRIVATE_ROOM_ID)]
        public void SP_PRIVATE_ROOM_ID(FenmevanClient client, Packet packet)
        {
            int roomId = packet.GetInt();
            // Unlike SP_JOIN_ROOM_OK, the room type arrives as its own byte instead of being
            // derived from the id.
            ChatRooms roomtype = (ChatRooms)packet.GetByte();
            ChatScreen screen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            screen.SubscribeRoom(roomId, roomtype);

            if (roomtype == ChatRooms.Party)
                Account.Instance.Player.Party.ChatRoomId = roomId;

            Send.CP_GET_CHAT_LIST(roomId);
        }

        [PacketHandler(PacketDefinitions.SP_SEND_NOTICE)]
        public void SP_SEND_NOTICE(FenmevanClient client, Packet packet)
        {
            // Notices carry a type but no sender or room. They go only to the chat screen, with an
            // empty name and room 0, and they skip both the ignore list and the gameplay controls.
            MessageType messageType = (MessageType)packet.GetByte();
            var messageSort = packet.GetByte();
            var message = packet.GetString();

            ChatScreen chatScreen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            var chatmessage = new ChatMessage(message, messageType, 0);
            chatScreen.OnMessageReceived("", chatmessage);
        }

       

    }
}
