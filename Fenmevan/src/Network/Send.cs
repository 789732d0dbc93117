/*
 * Builds each client request as a Packet and hands it to one of the three FenmevanClient
 * connections: account requests mostly go to Login, game requests to Channel, and chat requests to
 * Chat. Most methods only queue the packet, leaving framing and checksum to that connection's send
 * loop. The two connect handshakes instead build the frame here, encrypt its middle and write it
 * at once with SendBuffer. CP_CHANNEL_CONNECT then sets Channel's checksum seed, so every later
 * Channel checksum also depends on the session key. Several fixed-size requests pad with zeros up
 * to the size Op gives.
 */
using System;
using Fenmevan.WorldContent;

namespace Fenmevan.Network
{
    public class Send
    {
        /// <summary>
        /// CP_GET_STATS and CP_DISBAND_PARTY_CHAT use it to reach the GUI service, so it must be
        /// set before either runs.
        /// </summary>
        public static Microsoft.Xna.Framework.Game Game { get; set; }

        public static readonly Send Instance = new Send();

        /// <summary>
        /// Sends the language byte and the versions of five local data files, each as its low 16
        /// bits, then 7 zero bytes.
        /// </summary>
        public static void CP_CHECK_UPDATED_FILES()
        {
            var packet = new Packet(Op.CP_CHECK_UPDATED_FILES);
            packet.PutByte((byte)GameConfig.Language);
            packet.PutShort(Database.DbManager.FenmevanFiles[Utils.Const.DatabaseFileTypes.Abilities].Version);
            packet.PutShort(Database.DbManager.FenmevanFiles[Utils.Const.DatabaseFileTypes.Spells].Version);
            packet.PutShort(Database.DbManager.FenmevanFiles[Utils.Const.DatabaseFileTypes.Achievements].Version);
            packet.PutShort(Database.DbManager.FenmevanFiles[Utils.Const.DatabaseFileTypes.Conditions].Version);
            packet.PutShort(Database.DbManager.FenmevanFiles[Utils.Const.DatabaseFileTypes.Items].Version);
            packet.PutEmptyBin(7);
            Network.FenmevanClient.Login.SendPacket(packet);
        }

        internal static void CP_GET_BESTIARY()
        {
            var packet = new Packet(Op.CP_GET_BESTIARY);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        public static void CP_GET_LANGUAGE(Utils.Const.Languages language)
        {
            var packet = new Packet(Op.CP_GET_LANGUAGE);
            packet.PutByte((byte)language);
            Network.FenmevanClient.Login.SendPacket(packet);
        }

        /// <summary>
        /// Email and password go in 64-byte zero-filled fields, so 2 + 64 + 64 = 130 bytes are
        /// written before PutEmptyBin pads up to Op's fixed size. The zero tail becomes the
        /// checksum slot when the send loop builds the frame.
        /// </summary>
        public static void CP_LOGIN(string email, string password)
        {
            var packet = new Packet(Op.CP_LOGIN);

            packet.PutString(email, 64);
            packet.PutString(password, 64);
            packet.PutEmptyBin(Op.GetSize(packet.OpCode) - packet.Length);

            Network.FenmevanClient.Login.SendPacket(packet);
        }

        internal static void CP_LOGIN_FINALIZED()
        {
            var packet = new Packet(Op.CP_LOGIN_FINALIZED);
            Network.FenmevanClient.Login.SendPacket(packet);
        }

        /// <summary>
        /// Same layout as CP_LOGIN, with its own opcode and fixed size.
        /// </summary>
        public static void CP_CREATEACCOUNT(string email, string password)
        {
            var packet = new Packet(Op.CP_CREATEACCOUNT);
            packet.PutString(email, 64);
            packet.PutString(password, 64);
            packet.PutEmptyBin(Op.GetSize(packet.OpCode) - packet.Length);

            Network.FenmevanClient.Login.SendPacket(packet);
        }

        internal static void CP_GAME_READY()
        {
            var packet = new Packet(Op.CP_GAME_READY);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// The name goes in a 12-byte field, like every hero name in this class.
        /// </summary>
        internal static void CP_BOT(string name)
        {
            var packet = new Packet(Op.CP_BOT);
            packet.PutString(name, 12);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// The text is zero-terminated and has no length limit here.
        /// </summary>
        internal static void CP_ERROR(string contents)
        {
            Packet packet = new Packet(Op.CP_ERROR);
            packet.PutString(contents);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// Layout: 12-byte name, job id, gender byte, then six part ids as shorts with a color byte
        /// after each of the first five, then the slot index, padded to Op's fixed size. Each part
        /// is cast to byte before PutShort widens it, and the request goes on Login.
        /// </summary>
        public static void CP_CREATE_HERO(string name, int jobId, HeroAppearance appearance, int index)
        {
            Packet packet = new Packet(Op.CP_CREATE_HERO);
            packet.PutString(name, 12);
            packet.PutShort(jobId);
            packet.PutByte((byte)appearance.Gender);
            packet.PutShort((byte)appearance.HeroPart[0]);
            packet.PutByte((byte)appearance.HeroPartColor[0]);
            packet.PutShort((byte)appearance.HeroPart[1]);
            packet.PutByte((byte)appearance.HeroPartColor[1]);
            packet.PutShort((byte)appearance.HeroPart[2]);
            packet.PutByte((byte)appearance.HeroPartColor[2]);
            packet.PutShort((byte)appearance.HeroPart[3]);
            packet.PutByte((byte)appearance.HeroPartColor[3]);
            packet.PutShort((byte)appearance.HeroPart[4]);
            packet.PutByte((byte)appearance.HeroPartColor[4]);
            packet.PutShort((byte)appearance.HeroPart[5]);
            packet.PutByte((byte)index);
            packet.PutEmptyBin(Op.GetSize(packet.OpCode) - packet.Length);
            Network.FenmevanClient.Login.SendPacket(packet);
        }

        /// <summary>
        /// No padding is added: 2 + 12 + 8 + 64 = 86 bytes are written before framing.
        /// </summary>
        public static void CP_DELETE_HERO(string name, long id, string password)
        {
            Packet packet = new Packet(Op.CP_DELETE_HERO);
            packet.PutString(name, 12);
            packet.PutLong(id);
            packet.PutString(password, 64);
            Network.FenmevanClient.Login.SendPacket(packet);
        }

        /// <summary>
        /// Like CP_UPDATE_PASSWORD and CP_UPDATE_EMAIL, this goes out on the login connection from
        /// the home screen and on the channel in game, where SP_SERVER_ENTRY has closed the login;
        /// each connection's SP_MESSAGE handler answers the screen that asked.
        /// </summary>
        internal static void CP_VERIFICATION_EMAIL()
        {
            Packet packet = new Packet(Op.CP_VERIFICATION_EMAIL);
            (Network.FenmevanClient.Login.IsConnected ? Network.FenmevanClient.Login : Network.FenmevanClient.Channel).SendPacket(packet);
        }

        public static void CP_GET_CHARACTER_LIST()
        {
            var packet = new Packet(Op.CP_GET_CHARACTER_LIST);
            Network.FenmevanClient.Login.SendPacket(packet);
        }

        /// <summary>
        /// Sends only a 12-byte field of zeros.
        /// </summary>
        public static void CP_GET_PURCHASES()
        {
            Packet packet = new Packet(Op.CP_GET_PURCHASES);
            packet.PutString("", 12);
            Network.FenmevanClient.Login.SendPacket(packet);
        }

        /// <summary>
        /// Same name and id layout as CP_DELETE_HERO, sent on the Channel connection.
        /// </summary>
        internal static void SP_REFUND(string name, long id)
        {
            Packet packet = new Packet(Op.SP_REFUND);
            packet.PutString(name, 12);
            packet.PutLong(id);

            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        public static void CP_GET_CHARACTER(byte index)
        {
            Packet packet = new Packet(Op.CP_GET_CHARACTER);
            packet.PutByte(index);
            Network.FenmevanClient.Login.SendPacket(packet);
        }
        
        internal static void CP_GAME_READY_OK()
        {
            var packet = new Packet(Op.CP_GAME_READY_OK);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// Text starting with '/' is not sent from here; ChatCommandHelper parses it instead.
        /// Otherwise the text is cut to 255 characters so its char count fits the length byte, then
        /// written again zero-terminated. A 300-character message goes out as 255 characters with
        /// length byte 255.
        /// </summary>
        public static void CP_CHAT(Network.Chat.ChatMessage message, string name, int roomId)
        {
            if (message.MessageText.StartsWith("/"))
                Network.Chat.ChatCommandHelper.ParseChatMessage(message, name);
            else
            {
                Packet packet = new Packet(Op.CP_CHAT);
                packet.PutString(name, 12);
                packet.PutInt(roomId);
                packet.PutByte((byte)message.MessageType);
                // This also shortens the caller's message object, not only the packet.
                if (message.MessageText.Length > 255)
                    message.MessageText = message.MessageText.Substring(0, 255);
                packet.PutByte((byte)message.MessageText.Length);
                packet.PutString(message.MessageText);

                Network.FenmevanClient.Chat.SendPacket(packet);
            }
        }

        public static void CP_GET_CHAT_LIST(int roomId)
        {
            Packet packet = new Packet(Op.CP_GET_CHAT_LIST);
            packet.PutInt(roomId);
            Network.FenmevanClient.Chat.SendPacket(packet);
        }

        /// <summary>
        /// 12-byte name, offense byte and an int duration, sent on Chat.
        /// </summary>
        public static void CP_MUTE(string name, Utils.Const.Infraction offense, int duration)
        {
            Packet packet = new Packet(Op.CP_MUTE);
            packet.PutString(name, 12);
            packet.PutByte((byte)offense);
            packet.PutInt(duration);

            Network.FenmevanClient.Chat.SendPacket(packet);
        }

        internal static void CP_UNMUTE(string name)
        {
            Packet packet = new Packet(Op.CP_UNMUTE);
            packet.PutString(name, 12);

            Network.FenmevanClient.Chat.SendPacket(packet);
        }

        internal static void CP_CHANGE_HERO_NAME(byte index, string newName)
        {
            Packet packet = new Packet(Op.CP_CHANGE_HERO_NAME);
            packet.PutByte(index);
            packet.PutString(newName, 12);
            Network.FenmevanClient.Login.SendPacket(packet);
        }

        /// <summary>
        /// The reason is zero-terminated, so unlike the name it has no fixed length.
        /// </summary>
        public static void CP_BAN(string name, Utils.Const.Punishment punishment, Utils.Const.Infraction infraction, int duration, string reason)
        {
            Packet packet = new Packet(Op.CP_BAN);
            packet.PutString(name, 12);
            packet.PutByte((byte)punishment);
            packet.PutByte((byte)infraction);
            packet.PutInt(duration);
            packet.PutString(reason);

            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// Carries account and hero identity, device info from the Channel socket and session data,
        /// and ends with two zero bytes that become the checksum slot. Build copies the written
        /// bytes into a buffer of the same length.
        /// </summary>
        public static void CP_CHANNEL_CONNECT()
        {
            Packet packet = new Packet(Op.CP_CHANNEL_CONNECT);

            packet.PutLong(Account.Instance.Id);
            packet.PutString(Account.Instance.Name, 64);
            packet.PutLong(Account.Instance.Player.Id);
            packet.PutString(Account.Instance.Player.Name, 12);
            packet.PutBin(Utils.Utility.GetDeviceInfo(Network.FenmevanClient.Channel));
            packet.PutShort(12);
            packet.PutInt(Account.Instance.ClientId);
            packet.PutBin(Account.Instance.PublicKey);
            packet.PutLong(Account.Instance.SessionKey);
            packet.PutEmptyBin(2);

            var buffer = new byte[packet.Length];
            packet.Build(ref buffer, 0, packet.Length);
            var crypto = new Network.Crypto.Crypto(-1);
            // Encrypts Length-4 bytes from offset 2, leaving the opcode and the last two bytes in
            // the clear, so the checksum SendBuffer writes there is not encrypted.
            crypto.Encrypt(buffer, 2, buffer.Length - 4);

            Network.FenmevanClient.Channel.SendBuffer(buffer, true);
            // Set after the write, so this handshake's own checksum is not salted by the new seed.
            // Later Channel checksums add (byte)SessionKey + 1, + 2 and so on: a key whose low
            // byte is 0x10 makes the next packet add 0x11.
            Network.FenmevanClient.Channel.SetSeed((byte)Account.Instance.SessionKey);
        }

        /// <summary>
        /// Blocks the calling thread, checking every 500 ms, until the player and its entity exist.
        /// </summary>
        public static void CP_CHAT_CONNECT()
        {
            while (Account.Instance.Player == null || Account.Instance.Player.Entity == null)
                System.Threading.Thread.Sleep(500);

            Packet packet = new Packet(Op.CP_CHAT_CONNECT);

            packet.PutLong(Account.Instance.Id);
            packet.PutByte(Account.Instance.Authority);
            packet.PutString(Account.Instance.Player.Name, 12);
            packet.PutLong((int)Account.Instance.Player.Id);
            packet.PutInt(Account.Instance.ClientId);
            packet.PutBin(Account.Instance.PublicKey);
            packet.PutLong(Account.Instance.SessionKey);
            packet.PutEmptyBin(2);
            // duration becomes the longest remaining active mute in whole minutes, or 0. A
            // 30-minute mute dated 10 minutes before ServerTime leaves 20; revoked mutes are
            // skipped and ended ones add nothing.
            int duration = 0;
            foreach (var offense in Account.Instance.RapSheet)
            {
                if (offense.Punishment == Utils.Const.Punishment.Mute && !offense.IsRevoked)
                {
                    var secondsToUnmute = (int)(offense.Date.AddMinutes(offense.Duration) - Account.Instance.ServerTime).TotalMinutes;
                    if (secondsToUnmute > 0)
                        duration = Math.Max(duration, secondsToUnmute);
                }
            }
            packet.PutInt(duration);
            // Of these three zero bytes, the last two are the checksum slot that the encryption
            // below leaves in the clear.
            packet.PutEmptyBin(3);


            var buffer = new byte[packet.Length];
            packet.Build(ref buffer, 0, packet.Length);
            var crypto = new Network.Crypto.Crypto(-1);
            // Same clear opcode and trailer as CP_CHANNEL_CONNECT, but no seed is set for Chat
            // here.
            crypto.Encrypt(buffer, 2, buffer.Length - 4);

            Network.FenmevanClient.Chat.SendBuffer(buffer, true);
        }

        internal static void CP_UPDATE_PASSWORD(string password)
        {
            Packet packet = new Packet(Op.CP_UPDATE_PASSWORD);
            packet.PutString(password, 64);
            (Network.FenmevanClient.Login.IsConnected ? Network.FenmevanClient.Login : Network.FenmevanClient.Channel).SendPacket(packet);
        }

        internal static void CP_UPDATE_EMAIL(string email)
        {
            Packet packet = new Packet(Op.CP_UPDATE_EMAIL);
            packet.PutString(email, 64);
            (Network.FenmevanClient.Login.IsConnected ? Network.FenmevanClient.Login : Network.FenmevanClient.Channel).SendPacket(packet);
        }

        /// <summary>
        /// Queues on whichever connection is passed in, where the other methods choose their own.
        /// </summary>
        internal static void CP_CLOSE(Network.FenmevanClient client)
        {
            Packet packet = new Packet(Op.CP_CLOSE);
            client.SendPacket(packet);
        }

        /// <summary>
        /// Same 255-character cut, length byte and zero-terminated text as CP_CHAT, but keyed by
        /// room only and with no '/' command check.
        /// </summary>
        public static void CP_PRIVATE_CHAT(Network.Chat.ChatMessage message)
        {
            Packet packet = new Packet(Op.CP_PRIVATE_CHAT);
            packet.PutInt(message.ChatRoom);
            if (message.MessageText.Length > 255)
                message.MessageText = message.MessageText.Substring(0, 255);
            packet.PutByte((byte)message.MessageText.Length);
            packet.PutString(message.MessageText);

            Network.FenmevanClient.Chat.SendPacket(packet);
        }

        /// <summary>
        /// A 12-byte version field, then data exactly as given, with no length prefix.
        /// </summary>
        internal static void CP_VERSION(string version, byte[] data)
        {
            var packet = new Packet(Op.CP_VERSION);
            packet.PutString(version, 12);
            packet.PutBin(data);
            Network.FenmevanClient.Login.SendPacket(packet);
        }

        /// <summary>
        /// Room to enter is written before room to leave.
        /// </summary>
        public static void CP_CHANGE_ROOM(int enterRoom, int exitRoom)
        {
            Packet packet = new Packet(Op.CP_CHANGE_ROOM);
            packet.PutInt(enterRoom);
            packet.PutInt(exitRoom);
            Network.FenmevanClient.Chat.SendPacket(packet);
        }

        public static void CP_PRIVATE_ROOM(string name)
        {
            Packet packet = new Packet(Op.CP_PRIVATE_ROOM);
            packet.PutString(name, 12);

            Network.FenmevanClient.Chat.SendPacket(packet);
        }

        /// <summary>
        /// Sends nothing for the player's own name.
        /// </summary>
        internal static void CP_GET_PLAYER_APPEARANCE(string name)
        {
            if (name == Account.Instance.Player.Name) return;
            Packet packet = new Packet(Op.CP_GET_PLAYER_APPEARANCE);
            packet.PutString(name, 12);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }


        /// <summary>
        /// Sends nothing for the player's own character. Before asking, it makes sure a
        /// CharacterStatsDialog screen exists, creating one over a clone of the character that
        /// returns to the current screen; the request names the character by its handle.
        /// </summary>
        internal static void CP_GET_STATS(Monster character)
        {
            if (character.Name == Account.Instance.Player.Name) return;
            var guiSystem = Game.Services.GetService<MonoGame.Extended.Gui.GuiSystem>();
            var dialog = (Screens.Dialogs.StatsDialog)guiSystem.Screens.GetScreen("CharacterStatsDialog");
            if (dialog == null)
            {
                dialog = new Screens.Dialogs.StatsDialog(Game, character.Clone(Game));
                dialog.ReturnScreen = guiSystem.ActiveScreen;
                guiSystem.Screens.Add(dialog);
            }
            Packet packet = new Packet(Op.CP_GET_STATS);
            packet.PutInt(character.Handle);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// Same part and color layout as CP_CREATE_HERO, but parts are written without the byte
        /// cast and there is no name, slot or padding.
        /// </summary>
        public static void CP_CHANGE_APPEARANCE(HeroAppearance appearance)
        {
            Packet packet = new Packet(Op.CP_CHANGE_APPEARANCE);
            packet.PutShort(appearance.HeroPart[0]);
            packet.PutByte((byte)appearance.HeroPartColor[0]);
            packet.PutShort(appearance.HeroPart[1]);
            packet.PutByte((byte)appearance.HeroPartColor[1]);
            packet.PutShort(appearance.HeroPart[2]);
            packet.PutByte((byte)appearance.HeroPartColor[2]);
            packet.PutShort(appearance.HeroPart[3]);
            packet.PutByte((byte)appearance.HeroPartColor[3]);
            packet.PutShort(appearance.HeroPart[4]);
            packet.PutByte((byte)appearance.HeroPartColor[4]);
            packet.PutShort(appearance.HeroPart[5]);

            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// awaitKick is written as 1 or 0.
        /// </summary>
        internal static void CP_KICK_PLAYER(string name, bool awaitKick)
        {
            Packet packet = new Packet(Op.CP_KICK_PLAYER);
            packet.PutString(name, 12);
            packet.PutByte(awaitKick);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// Sends nothing when the local account's authority is BuildMaster or above.
        /// </summary>
        internal static void CP_PROMOTE(string name, byte promotion)
        {
            if (Account.Instance.Authority >= AuthorityType.BuildMaster) return;
            Packet packet = new Packet(Op.CP_PROMOTE);
            packet.PutString(name, 12);
            packet.PutByte(promotion);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }
        
        /// <summary>
        /// The email field here is 56 bytes, not the 64 used by the other account requests.
        /// </summary>
        internal static void CP_RECOVER_PASSWORD(string email)
        {
            Packet packet = new Packet(Op.CP_RECOVER_PASSWORD);
            packet.PutString(email, 56);
            Network.FenmevanClient.Login.SendPacket(packet);
        }
        
        [Network.PacketHandler(Op.CP_GET_LB)]
        public static void CP_GET_LB()
        {
            Packet packet = new Packet(Op.CP_GET_LB);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// The same Packet object is queued on both Login and Channel; each send loop builds its
        /// own buffer from it, and Build leaves the packet unchanged. Only Channel records the
        /// opcode in its history.
        /// </summary>
        [Network.PacketHandler(Op.CP_NAMELOCK)]
        public static void CP_NAMELOCK(string name, string reason)
        {
            var packet = new Packet(Op.CP_NAMELOCK);
            packet.PutString(name, 12);
            packet.PutString(reason);
            Network.FenmevanClient.Login.SendPacket(packet);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_GET_RAP_SHEET(long accountId)
        {
            Packet packet = new Packet(Op.CP_GET_RAP_SHEET);
            packet.PutLong(accountId);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// The reason field is fixed at 256 bytes, so longer text is cut.
        /// </summary>
        internal static void CP_REVOKE_OFFENSE(Offense offense, string playerName, string reason)
        {
            Packet packet = new Packet(Op.CP_REVOKE_OFFENSE);
            packet.PutLong(offense.InfractionID);
            packet.PutString(playerName, 12);
            packet.PutString(reason, 256);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// The id comes before the name here, the reverse of CP_DELETE_HERO's order.
        /// </summary>
        internal static void CP_GET_SINGLE_OFFENSE(string name, long infractionID)
        {
            Packet packet = new Packet(Op.CP_GET_SINGLE_OFFENSE);
            packet.PutLong(infractionID);
            packet.PutString(name, 12);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// The player is named by its int handle, as in CP_RESCIND_PARTY_INVITE.
        /// </summary>
        internal static void CP_INVITE_PARTY_MEMBER(Player character)
        {
            Packet packet = new Packet(Op.CP_INVITE_PARTY_MEMBER);
            packet.PutInt(character.Handle);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_RESCIND_PARTY_INVITE(Player character)
        {
            Packet packet = new Packet(Op.CP_RESCIND_PARTY_INVITE);
            packet.PutInt(character.Handle);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// The member is named by its long Id, where invite and rescind use the int handle.
        /// </summary>
        internal static void CP_KICK_PARTY_MEMBER(Player character)
        {
            Packet packet = new Packet(Op.CP_KICK_PARTY_MEMBER);
            packet.PutLong(character.Id);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_ACCEPT_PARTY_INVITE(int partyhandle)
        {
            Packet packet = new Packet(Op.CP_ACCEPT_PARTY_INVITE);
            packet.PutInt(partyhandle);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_REJECT_PARTY_INVITE(int partyhandle)
        {
            Packet packet = new Packet(Op.CP_REJECT_PARTY_INVITE);
            packet.PutInt(partyhandle);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        internal static void CP_JOIN_PARTY_CHAT(int partyHandle, string captainName)
        {
            Packet packet = new Packet(Op.CP_JOIN_PARTY_CHAT);
            packet.PutInt(partyHandle);
            packet.PutString(captainName, 12);
            Network.FenmevanClient.Chat.SendPacket(packet);
        }

        /// <summary>
        /// Sends only if the chat screen currently has a room named Party; otherwise nothing goes
        /// out.
        /// </summary>
        internal static void CP_DISBAND_PARTY_CHAT(int partyHandle, string captainName)
        {
            var guiSystem = Game.Services.GetService<MonoGame.Extended.Gui.GuiSystem>();
            var chatScreen = (Gui.GuiScreens.ChatScreen)guiSystem.Screens.GetScreen(Gui.GuiScreens.ScreenIndex.ChatScreen.ToString());
            if (chatScreen.HasRoom("Party"))
            {
                Packet packet = new Packet(Op.CP_DISBAND_PARTY_CHAT);
                packet.PutInt(partyHandle);
                packet.PutString(captainName, 12);
                Network.FenmevanClient.Chat.SendPacket(packet);
            }
        }

        /// <summary>
        /// A null member sends nothing.
        /// </summary>
        internal static void CP_REASSIGN_PARTY_CAPTAIN(int partyId, PartyMember member)
        {
            if (member != null)
            {
                Packet packet = new Packet(Op.CP_REASSIGN_PARTY_CAPTAIN);
                packet.PutInt(partyId);
                packet.PutString(member.Player.Name, 12);
                Network.FenmevanClient.Channel.SendPacket(packet);
            }
        }

        /// <summary>
        /// The result is written as 1 or 0.
        /// </summary>
        internal static void CP_REQUEST_CAPTAIN_RESPONSE(bool result)
        {
            Packet packet = new Packet(Op.CP_REQUEST_CAPTAIN_RESPONSE);
            packet.PutByte(result);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }

        /// <summary>
        /// Party id, then two 12-byte name fields, sent on Chat.
        /// </summary>
        internal static void CP_REASSIGN_PARTY_CHAT(int partyId, string name, string captainName)
        {
            Packet packet = new Packet(Op.CP_REASSIGN_PARTY_CHAT);
            packet.PutInt(partyId);
            packet.PutString(name, 12);
            packet.PutString(captainName, 12);
            Network.FenmevanClient.Chat.SendPacket(packet);
        }

        /// <summary>
        /// Boss id and a difficulty byte, sent on Channel.
        /// </summary>
        internal static void CP_GET_BOSS_INFO(int id, byte difficulty)
        {
            Packet packet = new Packet(Op.CP_GET_BOSS_INFO);
            packet.PutInt(id);
            packet.PutByte(difficulty);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }
        internal static void CP_GET_ACHIEVEMENTS()
        {
            Packet packet = new Packet(Op.CP_GET_ACHIEVEMENTS);
            Network.FenmevanClient.Channel.SendPacket(packet);
        }
    }
}
