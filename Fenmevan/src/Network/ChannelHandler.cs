/*
 * Turns each server packet that arrives on the channel connection into client-side changes. Each
 * handler method carries a PacketHandler attribute that ties it to one opcode. It reads that
 * packet's fields one after another in a fixed order, then updates the shared Account.Instance
 * player and account, the characters and sprites held by EntityRenderer, and the screens in
 * GuiSystem. Some handlers answer with packets of their own through Send, CharacterSend or
 * FenmevanClient.Channel. Login runs in a set order: SP_CHANNEL_CONNECT_OK loads the player and
 * sends CP_GAME_READY, and SP_GAME_READY then waits for GameConfig.IsInitialized before replying
 * CP_GAME_READY_OK. Handlers declared async void hand control back to their caller at the first
 * awaited dialog, so the rest of such a handler runs only after the player closes that dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmevan.Database;
using Fenmevan.Entities;
using Fenmevan.Entities.Components;
using Fenmevan.Gui;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Map;
using Fenmevan.Network.Chat;
using Fenmevan.Network.Helpers;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using Fenmevan.WorldContent.Temporary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Direction = Fenmevan.WorldContent.Direction;
using DialogResult = Fenmevan.Screens.Dialogs.DialogResult;
using Game = Microsoft.Xna.Framework.Game;
using Player = Fenmevan.WorldContent.Player;

namespace Fenmevan.Network
{
    /// <summary>
    /// The base PacketHandler takes FenmevanClient as its type argument, and each method's
    /// attribute names the Client opcode it answers. Every handler takes the receiving client and
    /// the packet. SP_CANCEL_TRADE reads neither, which is why SP_MESSAGE, SP_LEAVE_PC and
    /// SP_OFFERS_COMPLETE can call it directly with null for both.
    /// </summary>
    public class ChannelHandler : PacketHandler<FenmevanClient>
    {
        /// <summary>
        /// Taken by SP_ENTER_PC, SP_LEAVE_PC, SP_ENTER_MONSTER, SP_ENTER_NPC, SP_SET_POS,
        /// SP_MODIFY_HP and SP_MODIFY_PARTYMEMBER_HP, so those seven never interleave their work if
        /// packets are handled on different threads. The movement, attack and animation handlers
        /// touch the same characters without taking it.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Stores the game and GUI system passed in and looks up EntityRenderer from the game's
        /// services once, so that service must already be registered when this handler is built.
        /// Most character and sprite lookups below go through the stored instance.
        /// </summary>
        public ChannelHandler(Game game, GuiSystem guiSystem)
        {
            Game = game;
            GuiSystem = guiSystem;
            EntityRenderer = Game.Services.GetService<EntityRenderer>();
        }

        /// <summary>
        /// Screen list and active screen that the dialog-driven handlers hide, add to and show
        /// again.
        /// </summary>
        public GuiSystem GuiSystem { get; }

        /// <summary>
        /// Cast to FenmevanGame wherever a handler needs GameControls, the HUD text or
        /// InitializeViewports.
        /// </summary>
        public Game Game { get; }

        /// <summary>
        /// Holds the world's characters, sprites and collision grid. Its GetCharacter and GetSprite
        /// lookups are null-checked throughout for handles that are not present on the client.
        /// </summary>
        public EntityRenderer EntityRenderer { get; }

        /// <summary>
        /// Runs when the channel accepts the character. GameConfig.IsInitialized is cleared first,
        /// so SP_GAME_READY, which spins until that flag is true, keeps waiting until it is set
        /// again. The packet holds the time of day, handle, map id, grid X and Y, Z, and then the
        /// sections read by the CharacterHelper calls. Each call consumes its own part in turn, so
        /// reordering them would misread every section after the change.
        /// </summary>
        [PacketHandler((int)Client.SP_CHANNEL_CONNECT_OK)]
        public void SP_CHANNEL_CONNECT_OK(FenmevanClient client, Packet packet)
        {
            GameConfig.IsInitialized = false;

            var screen = (MainScreen)GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
            screen.Lighting.TimeOfDay = packet.GetFloat();
            var player = Account.Instance.Player;
            player.Handle = packet.GetInt();
            player.MapId = packet.GetInt();
            // X and Y arrive as grid bytes, so each is limited to 0–255 cells, and each is
            // multiplied by GameConfig.PixelSize. C# evaluates arguments left to right, so the X
            // byte is read before the Y byte.
            player.Position = new Vector2(packet.GetByte() * GameConfig.PixelSize, packet.GetByte() * GameConfig.PixelSize);
            // The byte after the coordinates becomes the player's Z.
            var applyFall = packet.GetByte();
            player.Z = applyFall;
            CharacterHelper.GetStats(player, packet);
            CharacterHelper.GetInventory(player, packet);
            CharacterHelper.GetSpells(player, packet);
            CharacterHelper.GetFriends(player, packet);
            CharacterHelper.GetQuests(player, packet);
            CharacterHelper.LoadSettings(player, packet);
            CharacterHelper.LoadSessionVars(player, packet);
            CharacterHelper.LoadPurchases(Account.Instance, packet);
            CharacterHelper.GetAccountVars(Account.Instance, packet);
            Account.Instance.Player = player;
            // Applied only after every section, including the inventory, has been read into the
            // player and the player has been assigned back to the account.
            player.Inventory.ApplyStartupEquipConditions();

            // The order is: the renderer is initialized, the current screen is hidden, the main
            // screen becomes active, the fade-in starts from full alpha, and then CP_GAME_READY is
            // sent. InitializeViewports is raised last.
            EntityRenderer.Initialize();
            GuiSystem.ActiveScreen.Hide();
            GuiSystem.ActiveScreen = GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
            GuiSystemExt.Alpha = 1f;
            GuiSystemExt.Fade = GuiSystemExt.Transition.In;
            Send.CP_GAME_READY();
            var game = (FenmevanGame)Game;
            game.InitializeViewports = true;
        }

        /// <summary>
        /// Blocks the thread that delivers this packet, calling Thread.SpinWait(10) in a loop with
        /// no timeout until GameConfig.IsInitialized is true. Only then does it reply with
        /// CP_GAME_READY_OK, check pending exceptions, and check the account's purchases against
        /// its id.
        /// </summary>
        [PacketHandler((int)Client.SP_GAME_READY)]
        public void SP_GAME_READY(FenmevanClient client, Packet packet)
        {
            while (!GameConfig.IsInitialized) Thread.SpinWait(10);
            Send.CP_GAME_READY_OK();
            ExceptionHelper.CheckExceptions();
            Account.Instance.CheckPurchases(Game, Account.Instance.Id);
        }

        /// <summary>
        /// Refreshes the local player's own map, channel, grid cell, height and facing, with the
        /// map and channel read as shorts. The handle int is read to step past it to the appearance
        /// block, which CharacterHelper.GetCharacterAppearances reads into the local player before
        /// the position fields are applied.
        /// </summary>
        [PacketHandler((int)Client.SP_UPDATE_CHARACTER)]
        public void SP_UPDATE_CHARACTER(FenmevanClient client, Packet packet)
        {
            var mapId = packet.GetShort();
            var channel = packet.GetShort();
            var locationX = packet.GetByte();
            var locationY = packet.GetByte();
            var z = packet.GetByte();
            Direction direction = (Direction)packet.GetByte();
            var handle = packet.GetInt();
            CharacterHelper.GetCharacterAppearances(packet, Account.Instance.Player);
            Account.Instance.Player.Position = new Vector2(locationX * GameConfig.PixelSize, locationY * GameConfig.PixelSize);
            Account.Instance.Player.Z = z;
            Account.Instance.Player.SetDirection(direction);
            Account.Instance.Player.Channel = channel;
            Account.Instance.Player.MapId = mapId;
        }

        /// <summary>
        /// Opens the profile view of a character. A fresh Player holds the handle, PK points and
        /// appearance from the packet. If that handle belongs to a character present in
        /// EntityRenderer, its position and stats are copied across, and the map id is taken from
        /// the local player.
        /// </summary>
        [PacketHandler((int)Client.SP_RETURN_PLAYER_APPEARANCE)]
        public async void SP_RETURN_PLAYER_APPEARANCE(FenmevanClient client, Packet packet)
        {
            var character = new Player(Game, false);
            character.Handle = packet.GetInt();
            character.Settings.PkPoints = packet.GetShort();
            CharacterHelper.GetCharacterAppearances(packet, character);

            var onlineChar = EntityRenderer.GetCharacter(character.Handle);
            if (onlineChar != null)
            {
                character.Position = onlineChar.Position;
                character.MapId = Account.Instance.Player.MapId;
                character.Stats = onlineChar.Stats;
            }

            // When the name equals the local player's own name, no dialog opens and only the final
            // GuiSystem.Resume runs.
            if (Account.Instance.Player.Name != character.Name)
            {
                // The current screen is saved as ReturnScreen and hidden. After the dialog closes
                // with any result except Cancel, the saved screen is shown again. GuiSystem.Resume
                // is called before the await and once more after it.
                var playerDlg = new PlayerDialog(character, Game);
                playerDlg.ReturnScreen = GuiSystem.ActiveScreen;
                GuiSystem.ActiveScreen.Hide();
                GuiSystem.Screens.Add(playerDlg);
                GuiSystem.Resume();
                if (await playerDlg.ShowDialog() != DialogResult.Cancel)
                    playerDlg.ReturnScreen?.Show();
            }

            GuiSystem.Resume();
        }

        /// <summary>
        /// Applies a changed look to a character that is on the client. The rest of the packet is
        /// read by HeroAppearance.SetFromPacket. For the local player, the gameplay controls
        /// refresh their copy. The sprite is reset so the new look is drawn, and if a party member
        /// has this handle, it gets the new appearance and the party is flagged dirty.
        /// </summary>
        [PacketHandler((int)Client.SP_PLAYER_APPEARANCE_CHANGED)]
        public void SP_PLAYER_APPEARANCE_CHANGED(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var character = EntityRenderer.GetCharacter(handle);
            if (character != null)
            {
                var appearance = character.Appearance as HeroAppearance;
                appearance.SetFromPacket(packet);

                if (handle == Account.Instance.Player.Handle)
                {
                    var game = (FenmevanGame)Game;
                    game.GameControls.UpdateAppearance();
                }

                var animation = character.Entity.Get<AnimationComponent>();
                if (animation != null)
                    animation.ResetSprite();

                if (Account.Instance.Player.Party.HasMemberByHandle(handle))
                {
                    Account.Instance.Player.Party.UpdateMemberAppearance(handle, appearance);
                    Account.Instance.Player.Party.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Changes only the mount: a short mount id is set on the character's HeroAppearance and
        /// the sprite is reset. When the handle is not on the client, the mount id is left unread.
        /// </summary>
        [PacketHandler((int)Client.SP_MOUNT)]
        public void SP_MOUNT(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var character = EntityRenderer.GetCharacter(handle);
            if (character != null)
            {
                var appearance = character.Appearance as HeroAppearance;
                appearance.SetMount(packet.GetShort());

                var animation = character.Entity.Get<AnimationComponent>();
                if (animation != null)
                    animation.ResetSprite();
            }
        }

        /// <summary>
        /// Fills the StatsDialog registered as CharacterStatsDialog, using the character it already
        /// holds, with the level short, stats and abilities. It then hides the active screen and
        /// shows the dialog. If that screen is not registered, the packet is ignored.
        /// </summary>
        [PacketHandler((int)Client.SP_RETURN_PC_DETAILS)]
        public async void SP_RETURN_PC_DETAILS(FenmevanClient client, Packet packet)
        {
            var statDlg = (StatsDialog)GuiSystem.Screens.GetScreen("CharacterStatsDialog");
            if (statDlg == null) return;
            var character = statDlg.Character;
            character.Level = packet.GetShort();
            CharacterHelper.GetStats(character, packet);
            CharacterHelper.GetAbilities(character, packet);
            GuiSystem.ActiveScreen.Hide();
            await statDlg.ShowDialog();
        }

        [PacketHandler((int)Client.SP_CHAT)]
        public void SP_CHAT(FenmevanClient client, Packet packet)
        {
            // The name is a fixed-length field of Globals.CharacterMaxNameLength characters,
            // followed by the handle, a type byte, a duration byte and the variable-length text.
            var name = packet.GetString(Globals.CharacterMaxNameLength);
            var characterHandle = packet.GetInt();
            var type = (MessageType)packet.GetByte();
            var duration = packet.GetByte();
            var text = packet.GetString();

            var chatScreen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            var message = new ChatMessage(text, type, characterHandle);
            // The message is dropped when the chat screen is not registered or the text is null or
            // empty.
            if (chatScreen != null && !string.IsNullOrEmpty(text))
                chatScreen.OnMessageReceived(name, message);
        }

        /// <summary>
        /// Records a punishment and tells the player. The offense goes into the account's rap sheet
        /// with id 0 and empty note fields.
        /// </summary>
        [PacketHandler((int)Client.SP_BAN)]
        public async void SP_BAN(FenmevanClient client, Packet packet)
        {
            var punishment = (Const.Punishment)packet.GetByte();
            var infraction = (Const.Infraction)packet.GetByte();
            var date = packet.GetInt().ToDateTime();
            var duration = packet.GetInt();

            Account.Instance.RapSheet.Add(new Offense(0, Account.Instance.Id, Account.Instance.Player.Name, punishment, infraction, date, duration, "", "", false, "", ""));

            // The duration is in minutes, since the TimeSpan constructor takes hours, minutes and
            // seconds. For example, 1500 gives "1 Days, 1 Hrs, and 0 Min", and int.MaxValue prints
            // "Forever" instead.
            var ts = new TimeSpan(0, duration, 0);
            var length = $"{ts.Days} Days, {ts.Hours} Hrs, and {ts.Minutes} Min";
            if (duration == int.MaxValue)
                length = "Forever";

            // Every screen is hidden between Suspend and Resume before the message appears.
            GuiSystem.Suspend();
            foreach (var screen in GuiSystem.Screens) screen.Hide();
            GuiSystem.Resume();
            
            // Warning and Mute only show a message built from DbManager texts and the infraction
            // name, with underscores turned into spaces. Any other punishment disconnects channel
            // and chat first, pauses this thread for 500 ms, and then shows the banned text.
            if (punishment == Const.Punishment.Warning)
                await GuiSystem.ShowDialog($"{DbManager.FindMessage("Warning")}{infraction.ToString().Replace("_", " ")}{DbManager.FindMessage("Warning2")}");
            else if (punishment == Const.Punishment.Mute)
                await GuiSystem.ShowDialog($"{DbManager.FindMessage("Muted")}{length}{DbManager.FindMessage("Rule")}{infraction.ToString().Replace("_", " ")}");
            else
            {
                FenmevanClient.Channel.Disconnect();
                FenmevanClient.Chat.Disconnect();
                Thread.Sleep(500);
                await GuiSystem.ShowDialog($"{DbManager.FindMessage("Banned")}{length}{DbManager.FindMessage("Rule")}{infraction.ToString().Replace("_", " ")}");
            }
        }

        [PacketHandler((int)Client.SP_MESSAGE)]
        public async void SP_MESSAGE(FenmevanClient client, Packet packet)
        {
            // Each message text is looked up in DbManager under the MsgType enum name. Some types
            // add steps before or after showing it.
            var msgType = (MsgType)packet.GetByte();
            switch (msgType)
            {
                // Blocked accounts see the message first, and channel and chat are disconnected
                // only after it closes.
                case MsgType.AccountBlocked1:
                case MsgType.AccountBlocked2:
                    await GuiSystem.ShowDialog(DbManager.FindMessage(msgType.ToString()));
                    FenmevanClient.Channel.Disconnect();
                    FenmevanClient.Chat.Disconnect();
                    break;
                // A weight limit on either side of a trade ends the trade through SP_CANCEL_TRADE
                // once the message is closed.
                case MsgType.WeightTooMuch:
                case MsgType.OtherWeightTooMuch:
                    await GuiSystem.ShowDialog(DbManager.FindMessage(msgType.ToString()));
                    SP_CANCEL_TRADE(null, null);
                    break;
                // After the message, the AccountDialog, if registered, is told that the email or
                // the password changed. The other two types make it cancel.
                case MsgType.AccountAlreadyExists:
                case MsgType.EmailChanged:
                case MsgType.PasswordChanged:
                case MsgType.PasswordChangedFailed:
                    await GuiSystem.ShowDialog(DbManager.FindMessage(msgType.ToString()));

                    var dlg = (AccountDialog)GuiSystem.Screens.GetScreen("AccountDialog");
                    if (msgType == MsgType.EmailChanged)
                        dlg?.OnEmailUpdated();
                    else if (msgType == MsgType.PasswordChanged)
                        dlg?.OnPasswordUpdated();
                    else dlg?.OnCancel();
                    break;
                case MsgType.BetaMode:
                case MsgType.CannotTrade:
                    Account.Instance.Player.SetEmote(Const.EmoteType.None, true, false);
                    await GuiSystem.ShowDialog(DbManager.FindMessage(msgType.ToString()));
                    break;
                // InvalidCommand is written into the chat's active room as a command line instead
                // of opening a dialog, so this branch needs the chat screen to be registered.
                case MsgType.InvalidCommand:
                    var chatScreen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
                    var message = DbManager.FindMessage(MsgType.InvalidCommand.ToString());
                    var chatMessage = new ChatMessage(message, MessageType.Command, chatScreen.ActiveRoom);
                    chatScreen.OnMessageReceived("", chatMessage);
                    break;
                // A yes/no question; CP_GMWARP is sent only when the answer comes back as OK.
                case MsgType.GMWarp:
                    if (await GuiSystem.ShowDialog(DbManager.FindMessage(MsgType.GMWarp.ToString()), DialogType.Yes_No) == DialogResult.OK)
                        CharacterSend.CP_GMWARP();
                    break;
                // Every other type just shows its text in a dialog.
                default:
                    await GuiSystem.ShowDialog(DbManager.FindMessage(msgType.ToString()));
                    break;
            }
        }

        [PacketHandler((int)Client.SP_HUD_MESSAGE)]
        public void SP_HUD_MESSAGE(FenmevanClient client, Packet packet)
        {
            // The type byte is turned into its enum name to look up the HUD text, so no dialog
            // opens.
            var type = (MsgType)packet.GetByte();
            var game = (FenmevanGame)Game;
            game.GameControls.HudText = DbManager.FindMessage(type.ToString());
        }

        /// <summary>
        /// Creates another player who came into view. The fields are: handle, grid X and Y scaled
        /// by GameConfig.PixelSize, Z, direction, max HP, HP, a float speed, the appearance block,
        /// and finally an appearing flag byte.
        /// </summary>
        [PacketHandler((int)Client.SP_ENTER_PC)]
        public void SP_ENTER_PC(FenmevanClient client, Packet packet)
        {
            lock (_lock)
            {
                var handle = packet.GetInt();
                var locationX = packet.GetByte() * GameConfig.PixelSize;
                var locationY = packet.GetByte() * GameConfig.PixelSize;
                var z = packet.GetByte();
                var directionInt = packet.GetByte();
                var mhp = packet.GetInt();
                var hp = packet.GetInt();
                var speed = packet.GetFloat();
                var direction = (Direction)directionInt;
                var player = new Player(Game, false);
                player.Handle = handle;
                player.Position = new Vector2(locationX, locationY);
                player.Z = z;
                player.SetDirection(direction);
                player.Stats.MaxHp = mhp;
                player.Stats.Hp = hp;
                player.Speed = speed;
                CharacterHelper.GetCharacterAppearances(packet, player);

                // Convert.ToBoolean treats any nonzero byte as true, and then the character starts
                // with the Appearing animation.
                var isApearing = Convert.ToBoolean(packet.GetByte());
                if (isApearing)
                    player.SetAnimation(AnimationComponent.AnimationState.Appearing);

                // GetTileData takes the pixel position. Its Flag is cast to Const.TileTypes and
                // applied before EntityRenderer.CreateCharacter, unlike SP_ENTER_MONSTER, which
                // applies it after.
                var tileType = (Const.TileTypes)EntityRenderer.CollisionGrid.CollisionWorld.GetTileData(player.Position).Flag;
                player.SetTile(tileType);

                EntityRenderer.CreateCharacter(player);

                // A party member with this handle is refreshed from the new object, and the party
                // is marked dirty.
                if (Account.Instance.Player.Party.HasMemberByHandle(player.Handle))
                {
                    Account.Instance.Player.Party.UpdateMember(player.Handle, player);
                    Account.Instance.Player.Party.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Removes a character that left view. Its handle is dropped from the local player's
        /// attackers, and when none remain, the Combat condition is removed.
        /// </summary>
        [PacketHandler((int)Client.SP_LEAVE_PC)]
        public void SP_LEAVE_PC(FenmevanClient client, Packet packet)
        {
            lock (_lock)
            {
                var handle = packet.GetInt();
                var type = (Const.EntityType)packet.GetByte();
                Account.Instance.Player.Attackers.Remove(handle);
                if (Account.Instance.Player.Attackers.Count == 0 && Account.Instance.Player.Conditions.Has(Const.ConditionIds.Combat))
                    Account.Instance.Player.Conditions.Remove(Const.ConditionIds.Combat);

                // The character and its attached animations are only flagged CanDestroy here;
                // nothing is taken out of the renderer directly.
                var entity = EntityRenderer.GetCharacter(handle);
                if (entity != null)
                    entity.CanDestroy = true;

                var animations = EntityRenderer.GetAnimations(entity);
                foreach (SpriteAnimation temp in animations)
                    temp.CanDestroy = true;

                // If this was the local target, both the player's target and the gameplay
                // controls' target are cleared. If it was the trade partner, the trade is torn
                // down through SP_CANCEL_TRADE.
                if (Account.Instance.Player.Target != null && Account.Instance.Player.Target.Handle == handle)
                {
                    Account.Instance.Player.SetTarget(null);
                    var screen = (MainScreen)GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
                    var gameControls = (GameplayControls)screen.Content;
                    gameControls.SetTarget(null);
                }

                if (Account.Instance.Player.Trade.TradeBuddy != null && Account.Instance.Player.Trade.TradeBuddy.Handle == handle)
                    SP_CANCEL_TRADE(null, null);
            }
        }

        /// <summary>
        /// Plays another character's lunge toward a grid cell. The speed byte is read to keep the
        /// packet position in step, but the move uses the character's stored Speed. Any exception
        /// in the body is caught and discarded, so a failure ends the handler without rethrowing.
        /// </summary>
        [PacketHandler((int)Client.SP_LUNGE)]
        public void SP_LUNGE(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var locationX = packet.GetByte() * GameConfig.PixelSize;
            var locationY = packet.GetByte() * GameConfig.PixelSize;
            var speed = packet.GetByte();
            Direction direction = (Direction)packet.GetByte();

            try
            {
                var character = EntityRenderer.GetCharacter(handle);
                if (character == null) return;

                // The animation is reset, and the tile under the position before the lunge is
                // applied before the movement queue is touched.
                character.SetAnimation(AnimationComponent.AnimationState.None);
                var tileType = (Const.TileTypes)EntityRenderer.CollisionGrid.CollisionWorld.GetTileData(character.Position).Flag;
                character.SetTile(tileType);

                var destination = new Vector2(locationX, locationY);
                // Pending movements are drained with one TryDequeue per entry, so the lunge ends
                // up as the only queued move.
                foreach (var move in character.Movements)
                    character.Movements.TryDequeue(out Movement temp);
                character.Movements.Enqueue(new Movement(character.Position, destination, direction.ToVector(), character.Speed));
                // The lunge starts at once only when it is the sole entry and the character is
                // idle: the position jumps to the destination, facing is set,
                // PlayerComponent.WalkTime restarts at 0, and Lunge plays. Otherwise it waits in
                // the queue.
                if (character.Movements.Count <= 1 && !character.IsMoving)
                {
                    character.IsMoving = true;
                    character.Position = destination;
                    character.Direction = direction.ToVector();
                    var pc = character.Entity.Get<PlayerComponent>();
                    if (pc != null)
                        pc.WalkTime = 0;
                    character.SetAnimation(AnimationComponent.AnimationState.Lunge);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets from a bool whether the local player may move, and stops the player where they
        /// stand: IsMoving is cleared, velocity is zeroed, Dequeue(player, true) is called on each
        /// queued Movement, and the walk animation stops.
        /// </summary>
        [PacketHandler((int)Client.SP_IMMOBILIZE)]
        public void SP_IMMOBILIZE(FenmevanClient client, Packet packet)
        {
            Account.Instance.Player.CanMove = packet.GetBool();
            Account.Instance.Player.IsMoving = false;
            Account.Instance.Player.Velocity = Vector2.Zero;
            foreach (var move in Account.Instance.Player.Movements)
                move.Dequeue(Account.Instance.Player, true);
            var animation = Account.Instance.Player.Entity.Get<AnimationComponent>();
            if (animation != null)
                animation.StopWalking();
            // SP_CONSTRUCT creates its construction object with handle int.MaxValue. The sprite
            // with that handle and type ConstructHammer is flagged for destruction if it exists.
            var hammer = EntityRenderer.GetSprite(int.MaxValue, Const.EntityType.ConstructHammer);
            if (hammer != null)
                hammer.CanDestroy = true;
        }

        /// <summary>
        /// Freezes the local player for a construction. Moving is disabled and queued moves are
        /// drained before the create flag and a short delay are read. Those two values drive the
        /// progress display in the gameplay controls.
        /// </summary>
        [PacketHandler((int)Client.SP_CONSTRUCT)]
        public void SP_CONSTRUCT(FenmevanClient client, Packet packet)
        {
            Account.Instance.Player.CanMove = false;
            Account.Instance.Player.IsMoving = false;

            foreach (var move in Account.Instance.Player.Movements)
                Account.Instance.Player.Movements.TryDequeue(out Movement temp);

            var create = packet.GetBool();
            var delay = packet.GetShort();

            var screen = (MainScreen)GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
            var gameControls = (GameplayControls)screen.Content;
            gameControls.ShowProgress(create, delay);

            // Only when the flag is true is a Contruction added, with handle int.MaxValue and the
            // same delay.
            if (create)
            {
                var contstruct = new WorldContent.Contruction(int.MaxValue, Game, delay);
                EntityRenderer.CreateInteresting(contstruct);
            }
        }

        /// <summary>
        /// Slides another character to a grid cell without changing its facing: the new Movement
        /// reuses character.Direction, and the speed byte is read but the stored Speed is used.
        /// Exceptions are caught and discarded.
        /// </summary>
        [PacketHandler((int)Client.SP_PLAYERSLIDE)]
        public void SP_PLAYERSLIDE(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var locationX = packet.GetByte() * GameConfig.PixelSize;
            var locationY = packet.GetByte() * GameConfig.PixelSize;
            var speed = packet.GetByte();

            try
            {
                var character = EntityRenderer.GetCharacter(handle);
                if (character == null) return;

                character.SetAnimation(AnimationComponent.AnimationState.None);
                var tileType = (Const.TileTypes)EntityRenderer.CollisionGrid.CollisionWorld.GetTileData(character.Position).Flag;
                character.SetTile(tileType);

                foreach (var move in character.Movements)
                    character.Movements.TryDequeue(out Movement temp);

                var destination = new Vector2(locationX, locationY);
                character.Movements.Enqueue(new Movement(character.Position, destination, character.Direction, character.Speed));
                // If this is the only queued move and the character is idle, the position jumps to
                // the destination and PlayerComponent.Distance is set to float.MaxValue. The Slide
                // animation is set in either case.
                if (character.Movements.Count <= 1 && !character.IsMoving)
                {
                    character.IsMoving = true;
                    character.Position = destination;
                    var pc = character.Entity.Get<PlayerComponent>();
                    if (pc != null)
                        pc.Distance = float.MaxValue;
                }
                character.SetAnimation(AnimationComponent.AnimationState.Slide);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moves another character toward a grid cell through Character.Move with the received
        /// direction. The tile under its position before the move is applied first. Exceptions are
        /// caught and discarded.
        /// </summary>
        [PacketHandler((int)Client.SP_MOVE_DIR)]
        public void SP_MOVE_DIR(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var locationX = packet.GetByte() * GameConfig.PixelSize;
            var locationY = packet.GetByte() * GameConfig.PixelSize;
            var speed = packet.GetByte();
            Direction direction = (Direction)packet.GetByte();

            try
            {
                var character = EntityRenderer.GetCharacter(handle);
                if (character == null) return;

                var tileType = (Const.TileTypes)EntityRenderer.CollisionGrid.CollisionWorld.GetTileData(character.Position).Flag;
                character.SetTile(tileType);

                var destination = new Vector2(locationX, locationY);
                character.Move(destination, direction.ToVector(), false);
                // On every such packet, a mounted character below speed 5 gains 0.5. The compound
                // assignment stores the new Speed, and SetSpeed then receives it. For example, 4
                // becomes 4.5 and then 5, after which it stays; 4.8 becomes 5.3.
                if (character.Mount != Const.MountIds.None && character.Speed < 5)
                    character.SetSpeed(character.Speed += 0.5f);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns a character in place. If it is moving, this thread waits through at most 60
        /// Thread.SpinWait(1) calls. If it is still moving after that, the rotation is dropped;
        /// otherwise the facing is set and Idle plays. Exceptions are caught and discarded.
        /// </summary>
        [PacketHandler((int)Client.SP_ROTATE)]
        public void SP_ROTATE(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            Direction direction = (Direction)packet.GetByte();

            try
            {
                var character = EntityRenderer.GetCharacter(handle);
                if (character == null) return;

                var i = 0;
                while (character.IsMoving && i < 60)
                {
                    i++;
                    Thread.SpinWait(1);
                }

                if (character.IsMoving) return;

                character.Direction = direction.ToVector();
                character.SetAnimation(AnimationComponent.AnimationState.Idle);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Corrects the local player's position, height and facing through Player.Collision, with
        /// the grid bytes scaled to pixels.
        /// </summary>
        [PacketHandler((int)Client.SP_PC_MOVE_STOP)]
        public void SP_PC_MOVE_STOP(FenmevanClient client, Packet packet)
        {
            var locationX = packet.GetByte();
            var locationY = packet.GetByte();
            var z = packet.GetByte();
            Direction direction = (Direction)packet.GetByte();
            Account.Instance.Player.Collision(new Vector2(locationX * GameConfig.PixelSize, locationY * GameConfig.PixelSize), z, direction.ToVector());
        }

        /// <summary>
        /// The `on` flag from the packet decides whether the emote is set or cleared. The character
        /// is cast to Player before SetEmote.
        /// </summary>
        [PacketHandler((int)Client.SP_EMOTE)]
        public void SP_EMOTE(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var emote = (Const.EmoteType)packet.GetByte();
            var on = packet.GetBool();
            var character = EntityRenderer.GetCharacter(handle);
            if (character != null)
            {
                var player = character as Player;
                player.SetEmote(emote, on, false);
            }
        }

        /// <summary>
        /// Stores the new PK points and the time they changed, then shows a HUD text whose key is
        /// PvPAction followed by the action number, such as PvPAction2. Only actions 1, 2 and 3
        /// fill [x], using the absolute value, so -15 points prints 15.
        /// </summary>
        [PacketHandler((int)Client.SP_PK_POINTS)]
        public void SP_PK_POINTS(FenmevanClient client, Packet packet)
        {
            var newPkPoints = packet.GetShort();
            var pkAction = packet.GetByte();
            Account.Instance.Player.Settings.PkPoints = newPkPoints;
            Account.Instance.Player.Settings.LastPkPoint = DateTime.Now;
            var message = DbManager.FindMessage("PvPAction" + pkAction);
            if (pkAction == 1 || pkAction == 2 || pkAction == 3)
                message = message.Replace("[x]", Math.Abs(newPkPoints).ToString());
            var game = (FenmevanGame)Game;
            game.GameControls.HudText = message;
        }

        /// <summary>
        /// The monster's whole record is parsed by CharacterHelper.LoadMonster. Its tile is looked
        /// up and applied after CreateCharacter.
        /// </summary>
        [PacketHandler((int)Client.SP_ENTER_MONSTER)]
        public void SP_ENTER_MONSTER(FenmevanClient client, Packet packet)
        {
            lock (_lock)
            {
                var entity = CharacterHelper.LoadMonster(packet);

                EntityRenderer.CreateCharacter(entity);

                var tileType = (Const.TileTypes)EntityRenderer.CollisionGrid.CollisionWorld.GetTileData(entity.Position).Flag;
                entity.SetTile(tileType);
            }
        }

        /// <summary>
        /// NPCs are parsed by CharacterHelper.LoadNPC and created with no tile lookup.
        /// </summary>
        [PacketHandler((int)Client.SP_ENTER_NPC)]
        public void SP_ENTER_NPC(FenmevanClient client, Packet packet)
        {
            lock (_lock)
            {
                var entity = CharacterHelper.LoadNPC(packet);
                EntityRenderer.CreateCharacter(entity);
            }
        }

        /// <summary>
        /// Shows a hit. HP values travel as shorts offset by short.MinValue, and subtracting it
        /// maps -32768 to 0 and 32767 to 65535, which gives an unsigned range up to 65535.
        /// Exceptions anywhere in the body are caught and discarded.
        /// </summary>
        [PacketHandler((int)Client.SP_ATTACK_HIT)]
        public void SP_ATTACK_HIT(FenmevanClient client, Packet packet)
        {
            try
            {
                var attackerHandle = packet.GetInt();
                var playerHandle = packet.GetInt();
                var startHP = packet.GetShort() - short.MinValue;
                var isCritical = packet.GetBool();
                var endHP = packet.GetShort() - short.MinValue;
                var attackType = (Const.AttackAnimation)packet.GetByte();
                var extraAttackType = (Const.AttackAnimation)packet.GetByte();

                var target = EntityRenderer.GetCharacter(playerHandle);
                var attacker = EntityRenderer.GetCharacter(attackerHandle);

                if (target != null)
                {
                    // The shown amount is the packet's HP change minus the HP the target has
                    // already lost. With startHP 500 and endHP 520 on a target at 600 of 600, it
                    // is 20, drawn as attack or critical text. With startHP 500 and endHP 470, it
                    // is -30, drawn as 30 in the HP style. Zero adds nothing.
                    var damage = (short)(endHP - startHP - (target.Stats.MaxHp - target.Stats.Hp));
                    if (damage != 0)
                    {
                        target.AddDamage(damage, startHP, endHP);
                        if (damage > 0)
                            target.AddText(damage.ToString(), isCritical ? Const.TextRenderType.Critical : Const.TextRenderType.Attack);
                        else
                            target.AddText((-damage).ToString(), Const.TextRenderType.HP);
                    }

                    // Only with a known attacker: a hidden attacker is revealed, targets the
                    // victim, and plays the two attack animations followed by None. A player
                    // target who is in the party gets their HP copied to the party entry.
                    if (attacker != null)
                    {
                        if (attacker.IsHidden)
                            attacker.SetHidden(false);
                        var animations = new[]
                        {
                            attackType,
                            extraAttackType,
                            Const.AttackAnimation.None
                        };
                        attacker.SetTarget(target);
                        attacker.Attack(target, animations);
                        if (target.EntityType == Const.EntityType.Player && Account.Instance.Player.Party.HasMemberByHandle(playerHandle))
                            Account.Instance.Player.Party.UpdateMemberHP(playerHandle, target.Stats);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [PacketHandler((int)Client.SP_ATTACK_MISS)]
        public void SP_ATTACK_MISS(FenmevanClient client, Packet packet)
        {
            try
            {
                var attackerHandle = packet.GetInt();
                var playerHandle = packet.GetInt();
                // The byte after the two handles equals 2 for a block; any other value counts as a
                // miss.
                var isBlock = packet.GetByte() == 2;
                var attackType = (Const.AttackAnimation)packet.GetByte();

                var target = EntityRenderer.GetCharacter(playerHandle);
                var attacker = EntityRenderer.GetCharacter(attackerHandle);

                // Nothing is drawn unless both the attacker and the target are on the client.
                if (target != null && attacker != null)
                {
                    if (attacker.IsHidden)
                        attacker.SetHidden(false);
                    var animations = new[]
                    {
                        attackType,
                        Const.AttackAnimation.None
                    };
                    attacker.SetTarget(target);
                    attacker.Attack(target, animations);
                    if (isBlock)
                        target.AddText("Block", Const.TextRenderType.Block);
                    else
                        target.AddText("Miss", Const.TextRenderType.Miss);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Confirms an ability activation. Every non-passive ability with under 3000 left is raised
        /// to exactly 3000, because adding 3000 minus its cooldown sets it to that value: 1200
        /// becomes 3000, while 5000 stays.
        /// </summary>
        [PacketHandler((int)Client.SP_SPELL_ACTIVATE_OK)]
        public void SP_SPELL_ACTIVATE_OK(FenmevanClient client, Packet packet)
        {
            var abilityId = packet.GetShort();
            var ability = Account.Instance.Player.Abilities.Get(abilityId);
            var game = (FenmevanGame)Game;
            foreach (var a in Account.Instance.Player.Abilities.GetList())
            {
                if (!a.Data.passive && a.Cooldown < 3000)
                    a.Cooldown += 3000 - a.Cooldown;
            }

            if (ability != null)
            {
                // The cooldown comes from the ability data in seconds and is turned into ms, then
                // cut by ReduceCooldown's level times its value. For example, 10 s with level 2 and
                // value 0.1 gives 8000 ms.
                var cooldown = ability.Data.cool * 1000;
                var ability2 = Account.Instance.Player.Abilities.Get((short)Const.AbilityIds.ReduceCooldown);
                if (ability2 != null)
                    cooldown = (int)(cooldown * (1 - ability2.Level * ability2.Value));
                // For the activated ability, this overwrites the 3000 set by the loop above. The
                // ability is then toggled.
                ability.Cooldown = cooldown;
                Account.Instance.Player.Abilities.Toggle(abilityId);
            }
            // The quick slot is toggled even when the ability id is not known to the player.
            game.GameControls.ToggleSpell(abilityId);
        }

        /// <summary>
        /// Handles a refused activation: the ability and its quick slot are toggled once more, and
        /// the error, sent as a short MsgType, becomes the HUD text.
        /// </summary>
        [PacketHandler((int)Client.SP_SPELL_ACTIVATE_FAIL)]
        public void SP_SPELL_ACTIVATE_FAIL(FenmevanClient client, Packet packet)
        {
            var abilityId = packet.GetShort();
            var errorMsg = (MsgType)packet.GetShort();
            var ability = Account.Instance.Player.Abilities.Get(abilityId);
            var game = (FenmevanGame)Game;
            Account.Instance.Player.Abilities.Toggle(abilityId);
            game.GameControls.ToggleSpell(abilityId);
            game.GameControls.HudText = DbManager.FindMessage(errorMsg.ToString());
        }

        /// <summary>
        /// Plays an animation on a character. Const.Animations expands the id and pattern into one
        /// or more AnimationData entries, and each becomes its own SpriteAnimation with a fresh
        /// handle from WorldObject.GetHandle.
        /// </summary>
        [PacketHandler((int)Client.SP_ANIMATION)]
        public void SP_ANIMATION(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var animationId = packet.GetShort();
            var pID = (Const.AnimationPatternId)packet.GetByte();
            var character = EntityRenderer.GetCharacter(handle);
            if (character != null)
            {
                var animations = new Const.Animations();
                var animationData = animations.GetAnimations(animationId, character, pID);
                foreach (var animation in animationData)
                {
                    var spriteId = Fenmevan.Utils.WorldObject.GetHandle();
                    var spriteAnimation = new SpriteAnimation(spriteId, animation, Game);
                    var entity = EntityRenderer.CreateInteresting(spriteAnimation);
                }
            }
        }

        /// <summary>
        /// Same as SP_ANIMATION, but anchored to a grid cell at height 0 instead of a character, so
        /// it plays with no character lookup.
        /// </summary>
        [PacketHandler((int)Client.SP_ANIMATION2)]
        public void SP_ANIMATION2(FenmevanClient client, Packet packet)
        {
            var x = packet.GetByte();
            var y = packet.GetByte();
            var animationId = packet.GetShort();
            var pID = (Const.AnimationPatternId)packet.GetByte();

            var animations = new Const.Animations();
            var animationData = animations.GetAnimations(animationId, new Position(x, y, 0), pID);

            foreach (var animation in animationData)
            {
                var spriteId = Fenmevan.Utils.WorldObject.GetHandle();
                var spriteAnimation = new SpriteAnimation(spriteId, animation, Game);
                EntityRenderer.CreateInteresting(spriteAnimation);
            }
        }

        /// <summary>
        /// Anchored to both a character and a cell. When the character is not on the client,
        /// nothing is created.
        /// </summary>
        [PacketHandler((int)Client.SP_ANIMATION3)]
        public void SP_ANIMATION3(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var x = packet.GetByte();
            var y = packet.GetByte();
            var animationId = packet.GetShort();
            var pID = (Const.AnimationPatternId)packet.GetByte();
            var character = EntityRenderer.GetCharacter(handle);
            if (character != null)
            {
                var animations = new Const.Animations();
                var animationData = animations.GetAnimations(animationId, character, new Position(x, y, 0), pID);
                foreach (var animation in animationData)
                {
                    var spriteId = Fenmevan.Utils.WorldObject.GetHandle();
                    var spriteAnimation = new SpriteAnimation(spriteId, animation, Game);
                    EntityRenderer.CreateInteresting(spriteAnimation);
                }
            }
        }

        /// <summary>
        /// Per-character effects. Shake goes through AnimationComponent.Shake; PumpUp, Punch and
        /// FlashVisible set matching states; any other value falls back to Flash. Nothing happens
        /// without both the character and its AnimationComponent.
        /// </summary>
        [PacketHandler((int)Client.SP_CHARACTER_ANIMATION)]
        public void SP_CHARACTER_ANIMATION(FenmevanClient client, Packet packet)
        {
            var targetHandle = packet.GetInt();
            var character = EntityRenderer.GetCharacter(targetHandle);
            // The type byte is read after the lookup but before the null check, so it is consumed
            // either way.
            var animationType = (Const.CharacterAnimations)packet.GetByte();

            if (character != null)
            {
                var animCtrl = character.Entity.Get<AnimationComponent>();
                if (animCtrl != null)
                {
                    if (animationType == Const.CharacterAnimations.Shake)
                        animCtrl.Shake();
                    else if (animationType == Const.CharacterAnimations.PumpUp)
                        character.SetAnimation(AnimationComponent.AnimationState.PumpUp);
                    else if (animationType == Const.CharacterAnimations.Punch)
                        character.SetAnimation(AnimationComponent.AnimationState.Punch);
                    else if (animationType == Const.CharacterAnimations.FlashVisible)
                        character.SetAnimation(AnimationComponent.AnimationState.FlashVisible);
                    else
                        character.SetAnimation(AnimationComponent.AnimationState.Flash);
                }
            }
        }

        /// <summary>
        /// Draws a warning over a rectangle of cells. The pattern byte comes first, then X, Y,
        /// width and height, passed as two Positions with height 0.
        /// </summary>
        [PacketHandler((int)Client.SP_TILE_WARNING)]
        public void SP_TILE_WARNING(FenmevanClient client, Packet packet)
        {
            var animations = new Const.Animations();
            var animationData = new Const.Animations.AnimationData[0];
            var pId = (Const.AnimationPatternId)packet.GetByte();
            var x = packet.GetByte();
            var y = packet.GetByte();
            var width = packet.GetByte();
            var height = packet.GetByte();

            animationData = animations.CreateWarning(new Position(x, y, 0), pId, new Position(width, height, 0));

            foreach (var animation in animationData)
            {
                var spriteId = Fenmevan.Utils.WorldObject.GetHandle();
                var spriteAnimation = new SpriteAnimation(spriteId, animation, Game);
                var entity = EntityRenderer.CreateInteresting(spriteAnimation);
            }
        }

        /// <summary>
        /// Like SP_ANIMATION, but each AnimationData gets SetTime(time) before its sprite is made.
        /// A time of 0 or less, or an unknown target, shows nothing.
        /// </summary>
        [PacketHandler((int)Client.SP_TIMED_ANIMATION)]
        public void SP_TIMED_ANIMATION(FenmevanClient client, Packet packet)
        {
            var targetHandle = packet.GetInt();
            var animationId = packet.GetShort();
            var pID = (Const.AnimationPatternId)packet.GetByte();
            var time = packet.GetInt();
            var target = EntityRenderer.GetCharacter(targetHandle);
            if (target != null && time > 0)
            {
                var animator = new Const.Animations();
                var animationData = animator.GetAnimations(animationId, target, pID);
                foreach (var aniData in animationData)
                {
                    aniData.SetTime(time);
                    var spriteId = Fenmevan.Utils.WorldObject.GetHandle();
                    var spriteAnimation = new SpriteAnimation(spriteId, aniData, Game);
                    var entity = EntityRenderer.CreateInteresting(spriteAnimation);
                }
            }
        }

        //kill character
        [PacketHandler((int)Client.SP_DEAD)]
        public void SP_DEAD(FenmevanClient client, Packet packet)
        {
            // Puts a character into its dead state: collision off, HP and MP set to 0, and the
            // Dead animation.
            var handle = packet.GetInt();
            var character = EntityRenderer.GetCharacter(handle);
            if (character != null)
            {
                character.HasCollision = false;
                character.Modify_HP_MP(0, 0);
                character.SetAnimation(AnimationComponent.AnimationState.Dead);
                // If moves are still queued, the character snaps to the end position of the last
                // one, with its Transform2 moved as well, and the queue is then drained.
                if (character.Movements.Count > 0)
                {
                    var last = character.Movements.LastOrDefault();
                    if (last != null)
                    {
                        character.Position = last.EndPosition;
                        var transform = character.Entity.Get<Transform2>();
                        if (transform != null)
                            transform.Position = last.EndPosition;
                    }

                    while (character.Movements.Count > 0)
                        character.Movements.TryDequeue(out Movement temp);
                }

                // The local player drops it as target and as attacker. Combat is removed once no
                // attackers remain, and animations attached to the character are flagged for
                // destruction.
                if (Account.Instance.Player.Target != null && Account.Instance.Player.Target.Handle == character.Handle)
                    Account.Instance.Player.SetTarget(null);
                Account.Instance.Player.Attackers.Remove(handle);
                if (Account.Instance.Player.Attackers.Count == 0)
                    Account.Instance.Player.Conditions.Remove(Const.ConditionIds.Combat);

                var entityManager = Game.Services.GetService<EntityRenderer>();
                var animations = entityManager.GetAnimations(character);
                foreach (var animation in animations)
                    animation.CanDestroy = true;
            }
        }

        /// <summary>
        /// Handles the local player's death. The Dead animation is set before the killer name, kill
        /// type and revive time are read, and queued moves are drained.
        /// </summary>
        [PacketHandler((int)Client.SP_PC_DEAD)]
        public async void SP_PC_DEAD(FenmevanClient client, Packet packet)
        {
            Account.Instance.Player.SetAnimation(AnimationComponent.AnimationState.Dead);
            var killer = packet.GetString(Globals.CharacterMaxNameLength);
            var killType = (Const.EntityType)packet.GetByte();
            var reviveTime = packet.GetByte();
            foreach (var move in Account.Instance.Player.Movements)
            {
                Account.Instance.Player.Movements.TryDequeue(out Movement temp);
                temp = null;
            }

            // Screens are force-closed one at a time until the active one is named MainScreen, so
            // that screen must be reachable on the stack.
            GuiSystem.Suspend();
            while (GuiSystem.ActiveScreen.Name != ScreenIndex.MainScreen.ToString())
                GuiSystem.ActiveScreen.ForceClose();
            var diedDlg = new PlayerDiedDialog(Game, killer, killType, reviveTime);
            GuiSystem.Screens.Add(diedDlg);
            GuiSystem.Resume();
            // After PlayerDiedDialog closes, emotes are reset. The second SetEmote call is skipped
            // while the left emote is SkullAbuser.
            await diedDlg.ShowDialog();
            Account.Instance.Player.SetEmote(Const.EmoteType.None, true, false);
            if (Account.Instance.Player.EmoteLeft != Const.EmoteType.SkullAbuser)
                Account.Instance.Player.SetEmote(Const.EmoteType.None, false, false);
        }

        /// <summary>
        /// Sets the target the server picked. The player's own handle clears it, and a handle that
        /// is already targeted is left as is. An unknown handle clears only the gameplay controls'
        /// target, not the player's.
        /// </summary>
        [PacketHandler((int)Client.SP_SET_TARGET)]
        public void SP_SET_TARGET(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var character = EntityRenderer.GetCharacter(handle);
            var screen = (MainScreen)GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
            var gameControls = (GameplayControls)screen.Content;
            if (character != null)
            {
                if (Account.Instance.Player.Handle == handle)
                {
                    gameControls.SetTarget(null);
                    Account.Instance.Player.SetTarget(null);
                }
                else if (Account.Instance.Player.Target?.Handle != handle)
                {
                    gameControls.SetTarget(character);
                    Account.Instance.Player.SetTarget(character);
                }
            }
            else
                gameControls.SetTarget(null);
        }

        /// <summary>
        /// Adds experience; the null-conditional skips ExpUp when there is no player. The stats
        /// screen refreshes only if it is the active screen.
        /// </summary>
        [PacketHandler((int)Client.SP_EXP_UP)]
        public void SP_EXP_UP(FenmevanClient client, Packet packet)
        {
            var exp = packet.GetInt();
            Account.Instance.Player?.ExpUp(exp);
            var screen = (StatsScreen)GuiSystem.Screens.GetScreen(ScreenIndex.StatsScreen.ToString());
            if (screen != null && screen == GuiSystem.ActiveScreen)
                screen.Refresh();
        }

        /// <summary>
        /// Level-up for any character. The packet orders stat, spell, then vitality points, while
        /// LevelUp takes vitality before spell points. Other characters just show their new level
        /// as LevelUp text.
        /// </summary>
        [PacketHandler((int)Client.SP_PC_LEVELUP)]
        public void SP_PC_LEVELUP(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var level = packet.GetShort();
            var statPoints = packet.GetShort();
            var spellPoints = packet.GetShort();
            var vitalityPoints = packet.GetShort();
            if (Account.Instance.Player.Handle == handle)
            {
                Account.Instance.Player.LevelUp(level, statPoints, vitalityPoints, spellPoints);
                var screen = (StatsScreen)GuiSystem.Screens.GetScreen(ScreenIndex.StatsScreen.ToString());
                if (screen != null && screen == GuiSystem.ActiveScreen)
                    screen.Refresh();
            }
            else
            {
                var target = EntityRenderer.GetCharacter(handle);
                if (target != null)
                    target.AddText(level.ToString(), Const.TextRenderType.LevelUp);
            }
        }

        /// <summary>
        /// Replaces current and maximum experience outright, with the same active-only refresh of
        /// the stats screen.
        /// </summary>
        [PacketHandler((int)Client.SP_MAX_EXP_CHANGED)]
        public void SP_MAX_EXP_CHANGED(FenmevanClient client, Packet packet)
        {
            var actual = packet.GetInt();
            var max = packet.GetInt();
            Account.Instance.Player.Stats.Exp = actual;
            Account.Instance.Player.Stats.MaxExp = max;
            var screen = (StatsScreen)GuiSystem.Screens.GetScreen(ScreenIndex.StatsScreen.ToString());
            if (screen != null && screen == GuiSystem.ActiveScreen)
                screen.Refresh();
        }

        /// <summary>
        /// Drops a loot pile. Each of the count item records holds a short item id and an int
        /// amount. An upgradable item adds an upgrade byte, and an item that is also slotted adds a
        /// rune count byte plus a short id, byte upgrade and bool per rune.
        /// </summary>
        [PacketHandler((int)Client.SP_ADD_LOOT)]
        public void SP_ADD_LOOT(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var lootX = packet.GetByte() * GameConfig.PixelSize;
            var lootY = packet.GetByte() * GameConfig.PixelSize;
            var count = packet.GetByte();

            var items = new Item[count];
            for (var i = 0; i < count; i++)
            {
                var itemId = packet.GetShort();
                var amount = packet.GetInt();
                byte upgrade = 0;
                // The record layout depends on DbManager.FindItem, so the client's item data must
                // agree with the server's or every later record is misread.
                var data = DbManager.FindItem(itemId);
                var attachedRunes = new List<RuneData>();
                if (data.IsUpgradable)
                {
                    upgrade = packet.GetByte();
                    if (data.IsSlotted)
                    {
                        var runeCount = packet.GetByte();
                        for (var j = 0; j < runeCount; j++)
                        {
                            var runeId = packet.GetShort();
                            var runeUpgrade = packet.GetByte();
                            var canUpgrade = packet.GetBool();
                            attachedRunes.Add(new RuneData(runeId, runeUpgrade, canUpgrade));
                        }
                    }
                }
                // Items are numbered by their index within the pile.
                items[i] = new Item(Game, i, itemId, amount, upgrade, attachedRunes);
            }

            var loot = new Loot(handle, lootX, lootY, items, Game);
            EntityRenderer.CreateInteresting(loot);
        }

        /// <summary>
        /// Loot is only flagged CanDestroy; unknown handles are ignored.
        /// </summary>
        [PacketHandler((int)Client.SP_REMOVE_LOOT)]
        public void SP_REMOVE_LOOT(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var loot = EntityRenderer.GetSprite(handle, Const.EntityType.Loot);
            if (loot != null)
                loot.CanDestroy = true;
        }

        /// <summary>
        /// Adds an item to the local inventory. The layout is as in SP_ADD_LOOT, but with an int
        /// world id first and a canUpgradeTier bool after the runes, which is read for every item.
        /// </summary>
        [PacketHandler((int)Client.SP_ITEM_ADD)]
        public void SP_ITEM_ADD(FenmevanClient client, Packet packet)
        {
            var id = packet.GetInt();
            var itemId = packet.GetShort();
            var amount = packet.GetInt();
            byte upgrade = 0;
            var data = DbManager.FindItem(itemId);
            var attachRunes = new List<RuneData>();
            if (data.IsUpgradable)
            {
                upgrade = packet.GetByte();
                if (data.IsSlotted)
                {
                    var runeCount = packet.GetByte();
                    for (var i = 0; i < runeCount; i++)
                    {
                        var runeId = packet.GetShort();
                        var runeUpgrade = packet.GetByte();
                        var canUpgrade = packet.GetBool();
                        attachRunes.Add(new RuneData(runeId, runeUpgrade, canUpgrade));
                    }
                }
            }
            var canUpgradeTier = packet.GetBool();

            var newItem = Account.Instance.Player.Inventory.Add(id, itemId, amount, upgrade, attachRunes, canUpgradeTier);
            if (newItem != null)
            {
                var game = (FenmevanGame)Game;
                game.GameControls.RefreshQSItems(newItem, newItem);
                // A weight of 50 or more shows InvFull, and above 46 up to 50 shows InvNearFull.
                // For example, 47 gives the near-full text, and exactly 46 shows nothing.
                if (Account.Instance.Player.Inventory.GetNowWeight() >= 50f)
                    game.GameControls.HudText = DbManager.FindMessage("InvFull");
                else if (Account.Instance.Player.Inventory.GetNowWeight() > 46f)
                    game.GameControls.HudText = DbManager.FindMessage("InvNearFull");

                // An open inventory screen is shown again so it lists the new item.
                if (GuiSystem.ActiveScreen.Name == ScreenIndex.InventoryScreen.ToString())
                    GuiSystem.ActiveScreen.Show();
            }
        }

        /// <summary>
        /// Adds runes to an item, searching the bag first and then the equipped items. Rune records
        /// are read only inside the loop, so they stay unread when the item is unknown or not
        /// equippable.
        /// </summary>
        [PacketHandler((int)Client.SP_ATTACH_RUNE)]
        public void SP_ATTACH_RUNE(FenmevanClient client, Packet packet)
        {
            var itemId = packet.GetInt();
            var runeCount = packet.GetByte();

            var item = Account.Instance.Player.Inventory.GetItem(itemId) ?? Account.Instance.Player.Inventory.GetEquipItem(itemId);
            if (item != null && item.IsEquippable)
            {
                for (var i = 0; i < runeCount; i++)
                {
                    var runeId = packet.GetShort();
                    var runeUpgarde = packet.GetByte();
                    var canUpgrade = packet.GetBool();
                    var rune = new RuneData(runeId, runeUpgarde, canUpgrade);
                    item.AttachedRunes.Add(rune);
                }
                // For an equipped item, OnEquipChanged runs so its effects are recalculated.
                if (Account.Instance.Player.Inventory.GetEquipItem(itemId) != null)
                    Account.Instance.Player.Inventory.OnEquipChanged();
            }
            if (GuiSystem.ActiveScreen.Name == ScreenIndex.InventoryScreen.ToString())
                GuiSystem.ActiveScreen.Show();
        }

        [PacketHandler((int)Client.SP_EQUIP_ITEM)]
        public void SP_EQUIP_ITEM(FenmevanClient client, Packet packet)
        {
            var id = packet.GetInt();
            var slot = packet.GetByte();
            // The slot's previous item is captured before Equip, so the quick slots can swap the
            // old item for the new one.
            var oldItem = Account.Instance.Player.Inventory.GetItem((Const.EquipSlot)slot);
            Account.Instance.Player.Inventory.Equip((Const.EquipSlot)slot, id, true);
            var newItem = Account.Instance.Player.Inventory.GetItem((Const.EquipSlot)slot);
            var screen = (InventoryScreen)GuiSystem.Screens.GetScreen(ScreenIndex.InventoryScreen.ToString());
            if (screen != null)
                screen.Refresh();
            var game = (FenmevanGame)Game;
            game.GameControls.RefreshQSItems(newItem, oldItem);
        }

        /// <summary>
        /// Unequips the slot given by the byte and refreshes the inventory screen if it is
        /// registered.
        /// </summary>
        [PacketHandler((int)Client.SP_UNEQUIP_ITEM)]
        public void SP_UNEQUIP_ITEM(FenmevanClient client, Packet packet)
        {
            var type = packet.GetByte();
            Account.Instance.Player.Inventory.Unequip((Const.EquipSlot)type);
            var screen = (InventoryScreen)GuiSystem.Screens.GetScreen(ScreenIndex.InventoryScreen.ToString());
            if (screen != null)
                screen.Refresh();
        }

        [PacketHandler((int)Client.SP_DESTROY_ITEM)]
        public void SP_DESTROY_ITEM(FenmevanClient client, Packet packet)
        {
            var id = packet.GetInt();
            var amount = packet.GetInt();
            // The item is fetched before Remove, so the reference is still there for the
            // quick-slot refresh and for Purchases.RemoveItem.
            var item = Account.Instance.Player.Inventory.GetItem(id);
            Account.Instance.Player.Inventory.Remove(id, amount);
            var screen = (InventoryScreen)GuiSystem.Screens.GetScreen(ScreenIndex.InventoryScreen.ToString());
            if (screen != null)
                screen.Refresh();
            var game = (FenmevanGame)Game;
            game.GameControls.RefreshQSItems(item, item);
            Account.Instance.Purchases.RemoveItem(item);
        }

        /// <summary>
        /// Sets one stat by StatIndex. Unlike the exp handlers, this refreshes the stats screen
        /// whenever it is registered, active or not.
        /// </summary>
        [PacketHandler((int)Client.SP_STAT_UPDATE)]
        public void SP_STAT_UPDATE(FenmevanClient client, Packet packet)
        {
            var stat = (StatIndex)packet.GetByte();
            var update = packet.GetShort();
            Account.Instance.Player.Stats.SetStat(stat, update);
            var screen = (StatsScreen)GuiSystem.Screens.GetScreen(ScreenIndex.StatsScreen.ToString());
            if (screen != null)
                screen.Refresh();
        }

        [PacketHandler((int)Client.SP_DIST_STAT)]
        public void SP_DIST_STAT(FenmevanClient client, Packet packet)
        {
            // A leading bool chooses whether the count is stored as vitality points or as stat
            // points.
            var isVitality = packet.GetBool();
            var count = packet.GetShort();

            if (isVitality)
                Account.Instance.Player.Stats.VitalityPoints = count;
            else
                Account.Instance.Player.Stats.StatPoints = count;
            var screen = (StatsScreen)GuiSystem.Screens.GetScreen(ScreenIndex.StatsScreen.ToString());
            if (screen != null)
                screen.Refresh();
        }

        /// <summary>
        /// Teleports a character to a cell under the shared lock. Position and Z are set, Idle
        /// plays, the tile resets to Empty, queued moves are drained, and Transform2 follows the
        /// new position.
        /// </summary>
        [PacketHandler((int)Client.SP_SET_POS)]
        public void SP_SET_POS(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var x = packet.GetByte();
            var y = packet.GetByte();
            var z = packet.GetByte();

            var character = EntityRenderer.GetCharacter(handle);
            if (character != null)
            {
                lock (_lock)
                {
                    character.Position = new Vector2(x * GameConfig.PixelSize, y * GameConfig.PixelSize);
                    character.Z = z;
                    character.SetAnimation(AnimationComponent.AnimationState.Idle);
                    character.SetTile(Const.TileTypes.Empty);
                    foreach (var move in character.Movements)
                        character.Movements.TryDequeue(out Movement temp);
                    var transform = character.Entity.Get<Transform2>();
                    transform.Position = character.Position;
                    // For the local player, matched by name, the active screen is hidden. The
                    // animation state is then set to Appearing, and a PlayerComponent's character
                    // gets the new AbsolutePosition.
                    if (Account.Instance.Player.Name == character.Name)
                        GuiSystem.ActiveScreen.Hide();
                    var animation = character.Entity.Get<AnimationComponent>();
                    if (animation != null)
                        animation.SetState(AnimationComponent.AnimationState.Appearing);
                    var playerComponent = character.Entity.Get<PlayerComponent>();
                    if (playerComponent != null)
                        playerComponent.Character.AbsolutePosition = character.Position;
                }
            }
        }

        /// <summary>
        /// Starts a zone change for the local player. Movement is disabled and the active screen is
        /// force-closed before the mirror id, target cell, Z and facing are read.
        /// </summary>
        [PacketHandler((int)Client.SP_MOVE_ZONE)]
        public void SP_MOVE_ZONE(FenmevanClient client, Packet packet)
        {
            var player = Account.Instance.Player;
            player.CanMove = false;
            GuiSystem.ActiveScreen.ForceClose();
            var mirrorId = packet.GetInt();
            var targetX = packet.GetByte();
            var targetY = packet.GetByte();
            var targetZ = packet.GetByte();
            var direction = (Direction)packet.GetByte();

            // CP_WARP_OK is sent, and the target pixel position and facing are kept on the player
            // for SP_MOVE_ZONE_OK. CP_CHANGE_ROOM receives the mirror id and the current map id,
            // both negated. The fade-out begins last.
            CharacterSend.CP_WARP_OK();
            var currentMap = Account.Instance.Player.MapId;
            player.WarpPosition = new Vector2(targetX * GameConfig.PixelSize, targetY * GameConfig.PixelSize);
            player.WarpDirection = direction;
            Send.CP_CHANGE_ROOM(-mirrorId, -currentMap);
            foreach (var move in Account.Instance.Player.Movements)
                Account.Instance.Player.Movements.TryDequeue(out Movement temp);
            GuiSystemExt.Fade = GuiSystemExt.Transition.Out;
        }

        [PacketHandler((int)Client.SP_MOVE_ZONE_OK)]
        public void SP_MOVE_ZONE_OK(FenmevanClient client, Packet packet)
        {
            Account.Instance.Player.IsMoving = false;
            // The active screen is force-closed unless it is a DialogueDialog showing dialog id
            // 5126 or 5128, which stays open.
            var ignoreClose = true;
            if (GuiSystem.ActiveScreen is DialogueDialog)
            {
                var diag = (DialogueDialog)GuiSystem.ActiveScreen;
                if (diag.DialogData.dialogId == 5126 || diag.DialogData.dialogId == 5128)
                    ignoreClose = false;
            }

            if (ignoreClose)
                GuiSystem.ActiveScreen.ForceClose();
            var newIp = packet.GetInt().ToIpAddress();
            var newPort = packet.GetShort();
            var newMap = packet.GetInt();
            var newSeamless = packet.GetBool();
            var seamlessClose = packet.GetBool();
            // Nothing more happens when the map id equals the current one. On a new map, the
            // player warps to the kept WarpPosition, the renderer is initialized, the warp call
            // runs again after that, and the tile under the player is applied.
            if (Account.Instance.Player.MapId != newMap)
            {
                Account.Instance.Player.Warp(newMap, Account.Instance.Player.WarpPosition, newSeamless, seamlessClose);
                EntityRenderer.Initialize();
                Account.Instance.Player.Warp(newMap, Account.Instance.Player.WarpPosition, newSeamless, seamlessClose);
                var tileType = (Const.TileTypes)EntityRenderer.CollisionGrid.CollisionWorld.GetTileData(Account.Instance.Player.Position).Flag;
                Account.Instance.Player.SetTile(tileType);
                // On a different port, the channel disconnects and reconnects to
                // GameConfig.IPAddress on a thread-pool task, so this handler goes on to fade in
                // and re-enable movement without waiting for the connection.
                if (FenmevanClient.Channel.Port != newPort)
                {
                    FenmevanClient.Channel.Disconnect();
                    Task.Run(() =>
                    {
                        FenmevanClient.Channel.Connect(GameConfig.IPAddress, newPort);
                    });
                }
                GuiSystemExt.Alpha = 1f;
                GuiSystemExt.Fade = GuiSystemExt.Transition.In;
                Account.Instance.Player.CanMove = true;
            }
        }

        [PacketHandler((int)Client.SP_ADD_SPLAT)]
        public void SP_ADD_SPLAT(FenmevanClient client, Packet packet)
        {
            var id = packet.GetInt();
            var level = packet.GetByte();
            var x = packet.GetByte();
            var y = packet.GetByte();
            // The id, level and grid cell go to Splat unscaled.
            var splat = new Splat(id, level, x, y, Game);
            EntityRenderer.CreateInteresting(splat);
        }

        [PacketHandler((int)Client.SP_ADD_TEMPORARY)]
        public void SP_ADD_TEMPORARY(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var x = packet.GetByte();
            var y = packet.GetByte();
            var type = (Const.EntityType)packet.GetByte();
            var level = packet.GetByte();
            // TempObjectHandler.CreateObject builds the object for the entity type at the scaled
            // position; a null result adds nothing.
            var test = TempObjectHandler.CreateObject(Game, handle, x * GameConfig.PixelSize, y * GameConfig.PixelSize, level, type);
            if (test != null)
                EntityRenderer.CreateInteresting(test);
        }

        [PacketHandler((int)Client.SP_UPDATE_TEMPORARY)]
        public void SP_UPDATE_TEMPORARY(FenmevanClient client, Packet packet)
        {
            //update op
            var handle = packet.GetInt();
            // Moves a temporary sprite found by handle and type. The grid vector is scaled by
            // GameConfig.PixelSize, and its Transform2, when it has an entity, is kept in step.
            var x = packet.GetByte();
            var y = packet.GetByte();
            var type = (Const.EntityType)packet.GetByte();

            var item = EntityRenderer.GetSprite(handle, type);
            if (item != null)
            {
                item.Position = new Vector2(x, y) * GameConfig.PixelSize;
                var transform = item.Entity?.Get<Transform2>();
                if (transform != null)
                    transform.Position = item.Position;
            }
        }

        [PacketHandler((int)Client.SP_REMOVE_TEMPORARY)]
        public void SP_REMOVE_TEMPORARY(FenmevanClient client, Packet packet)
        {
            //destroy
            var id = packet.GetInt();
            // Flags a temporary sprite for destruction by id and type.
            var type = (Const.EntityType)packet.GetByte();
            var item = EntityRenderer.GetSprite(id, type);
            if (item != null)
                item.CanDestroy = true;
        }

        [PacketHandler((int)Client.SP_UPGRADE_SPLAT)]
        public void SP_UPGRADE_SPLAT(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var level = packet.GetByte();
            var c = packet.GetByte();

            // Hands the new level and a second byte to the splat's Update; the null-conditional
            // skips unknown handles.
            var entity = EntityRenderer.GetSprite(handle, Const.EntityType.Splat);
            entity?.Update(level, c);
        }

        [PacketHandler((int)Client.SP_REVIVE_OK)]
        public void SP_REVIVE_OK(FenmevanClient client, Packet packet)
        {
            // Ends the dead state. The screen named PlayerDiedDialog is hidden and removed if
            // present, HP fills to the maximum, MP is set to 0, Idle plays and queued moves are
            // drained.
            var reviveScreen = GuiSystem.Screens.Where(f => f.Name == "PlayerDiedDialog").FirstOrDefault();
            if (reviveScreen != null)
            {
                reviveScreen.Hide();
                GuiSystem.Screens.Remove(reviveScreen);
            }

            Account.Instance.Player.Stats.Hp = Account.Instance.Player.Stats.MaxHp;
            Account.Instance.Player.Stats.Mp = 0;
            Account.Instance.Player.SetAnimation(AnimationComponent.AnimationState.Idle);
            foreach (var move in Account.Instance.Player.Movements)
                Account.Instance.Player.Movements.TryDequeue(out Movement temp);
        }

        /// <summary>
        /// HP change for any character under the shared lock. HP and max HP are decoded with the
        /// short.MinValue offset, as in SP_ATTACK_HIT.
        /// </summary>
        [PacketHandler((int)Client.SP_MODIFY_HP)]
        public void SP_MODIFY_HP(FenmevanClient client, Packet packet)
        {
            lock (_lock)
            {
                var handle = packet.GetInt();
                var newHP = packet.GetShort() - short.MinValue;
                var newMaxHP = packet.GetShort() - short.MinValue;
                var showMsg = packet.GetBool();

                var character = EntityRenderer.GetCharacter(handle);

                if (character != null)
                {
                    // This is the change in max HP net of BonusHP. With MaxHp 500, BonusHP 0 and
                    // 550 received, bonusHP is 50, so HP rises by 50 and MaxHp becomes 550.
                    // Receiving 450 gives -50, which lowers MaxHp to 450 and leaves HP alone.
                    var bonusHP = newMaxHP - character.Stats.BonusHP - character.Stats.MaxHp;
                    if (bonusHP > 0)
                        character.Stats.Hp += bonusHP;
                    character.Stats.MaxHp += bonusHP;

                    // The change is measured after that adjustment. In the 550 example, HP 400 has
                    // become 450, so a newHP of 480 gives 30.
                    var currHP = newHP - character.Stats.Hp;
                    character.Modify_HP_MP(newHP, character.Stats.Mp);

                    // The single & evaluates both bools. With showMsg set, the signed change is
                    // drawn as HP text, and a gain also plays animation 0 with SingleFront, using
                    // the first AnimationData returned, and updates a party member's HP.
                    if (currHP != 0 & showMsg)
                    {
                        character.AddText(currHP.ToString(), Const.TextRenderType.HP);
                        if (currHP > 0)
                        {
                            var test = new Const.Animations();
                            var state = Fenmevan.Utils.WorldObject.GetHandle();
                            var anim = test.GetAnimations(0, character, Const.AnimationPatternId.SingleFront);
                            var temp = new SpriteAnimation(state, anim.First(), Game);
                            var entity = EntityRenderer.CreateInteresting(temp);
                            if (character.EntityType == Const.EntityType.Player && Account.Instance.Player.Party.HasMemberByHandle(handle))
                                Account.Instance.Player.Party.UpdateMemberHP(handle, character.Stats);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For party members out of view: HP values are decoded the same way and put into a fresh
        /// Stats that only updates the party entry.
        /// </summary>
        [PacketHandler((int)Client.SP_MODIFY_PARTYMEMBER_HP)]
        public void SP_MODIFY_PARTYMEMBER_HP(FenmevanClient client, Packet packet)
        {
            lock (_lock)
            {
                var handle = packet.GetInt();
                var newHP = packet.GetShort() - short.MinValue;
                var newMaxHP = packet.GetShort() - short.MinValue;

                var stats = new Stats();
                stats.MaxHp = newMaxHP;
                stats.Hp = newHP;

                if (Account.Instance.Player.Party.HasMemberByHandle(handle))
                    Account.Instance.Player.Party.UpdateMemberHP(handle, stats);
            }
        }

        /// <summary>
        /// MP arrives as a plain short with no offset. The shown text is the difference from the
        /// old MP, so it is computed before the new value is stored.
        /// </summary>
        [PacketHandler((int)Client.SP_MODIFY_MP)]
        public void SP_MODIFY_MP(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var newMP = packet.GetShort();
            var showMsg = packet.GetBool();

            var character = EntityRenderer.GetCharacter(handle);
            if (character != null)
            {
                if (showMsg)
                    character.AddText((newMP - character.Stats.Mp).ToString(), Const.TextRenderType.MP);
                character.Stats.Mp = newMP;
            }
        }

        /// <summary>
        /// Friend presence is stored per name, true here and false in SP_FRIEND_DISCONNECTED. Names
        /// use the fixed CharacterMaxNameLength field.
        /// </summary>
        [PacketHandler((int)Client.SP_FRIEND_CONNECTED)]
        public void SP_FRIEND_CONNECTED(FenmevanClient client, Packet packet)
        {
            var name = packet.GetString(Globals.CharacterMaxNameLength);
            Account.Instance.Player.FriendList[name] = true;
        }

        [PacketHandler((int)Client.SP_FRIEND_DISCONNECTED)]
        public void SP_FRIEND_DISCONNECTED(FenmevanClient client, Packet packet)
        {
            var name = packet.GetString(Globals.CharacterMaxNameLength);
            Account.Instance.Player.FriendList[name] = false;
        }

        /// <summary>
        /// Only while the right emote is Trade and a partner is set, a cancel-only dialog names the
        /// partner. If it comes back Cancel, the emote is cleared, the partner is dropped and
        /// CP_REQ_TRADE_CANCEL is sent; any other result does nothing here.
        /// </summary>
        [PacketHandler((int)Client.SP_REQ_TRADE)]
        public async void SP_REQ_TRADE(FenmevanClient client, Packet packet)
        {
            if (Account.Instance.Player.EmoteRight == Const.EmoteType.Trade)
            {
                if (Account.Instance.Player.Trade.TradeBuddy != null)
                    if (await GuiSystem.ShowDialog($"{DbManager.FindMessage("RequestTrade")}{Account.Instance.Player.Trade.TradeBuddy.Name}", DialogType.Cancel) == DialogResult.Cancel)
                    {
                        Account.Instance.Player.SetEmote(Const.EmoteType.None, true, true);
                        Account.Instance.Player.Trade.TradeBuddy = null;
                        CharacterSend.CP_REQ_TRADE_CANCEL();
                    }
            }
        }

        /// <summary>
        /// Opens the local offer dialog. It returns early if a TradeDialog1 already exists. A
        /// GeneralDialog on top is marked OK and hidden, and any other active screen is just
        /// hidden. The main screen becomes active before the offer dialog is added.
        /// </summary>
        [PacketHandler((int)Client.SP_REQ_TRADE_OK)]
        public async void SP_REQ_TRADE_OK(FenmevanClient client, Packet packet)
        {
            var prevScreen = GuiSystem.Screens.GetScreen("TradeDialog1");
            if (prevScreen != null) return;

            var dlg = new OfferTradeDialog(Game);
            if (GuiSystem.ActiveScreen.GetType() == typeof(GeneralDialog))
            {
                var genDlg = (GeneralDialog)GuiSystem.ActiveScreen;
                genDlg.DialogResult = DialogResult.OK;
                genDlg.Hide();
            }
            else GuiSystem.ActiveScreen.Hide();
            GuiSystem.ActiveScreen = GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());

            GuiSystem.Screens.Add(dlg);
            var result = await dlg.ShowDialog();
            // OK sends the chosen items with CP_OFFER, Cancel sends CP_REQ_TRADE_CANCEL, and any
            // other result sends nothing.
            if (result == DialogResult.OK)
                CharacterSend.CP_OFFER(dlg.Items);
            else if (result == DialogResult.Cancel)
                CharacterSend.CP_REQ_TRADE_CANCEL();
        }

        /// <summary>
        /// Reads the partner's offer, with the count as a short. Here the canUpgrade bool comes
        /// right after the upgrade byte and is read only for upgradable items; otherwise it stays
        /// true.
        /// </summary>
        [PacketHandler((int)Client.SP_OTHER_OFFER)]
        public void SP_OTHER_OFFER(FenmevanClient client, Packet packet)
        {
            var count = packet.GetShort();
            var items = new List<Item>();
            for (var i = 0; i < count; i++)
            {
                var id = packet.GetInt();
                var itemId = packet.GetShort();
                var amount = packet.GetInt();
                byte upgrade = 0;
                var canUpgrade = true;
                var data = DbManager.FindItem(itemId);
                var attachedRunes = new List<RuneData>();
                if (data.IsUpgradable)
                {
                    upgrade = packet.GetByte();
                    canUpgrade = packet.GetBool();
                    if (data.IsSlotted)
                    {
                        var runeCount = packet.GetByte();
                        for (var j = 0; j < runeCount; j++)
                        {
                            var runeId = packet.GetShort();
                            var runeUpgrade = packet.GetByte();
                            var runeCanUpgrade = packet.GetBool();
                            attachedRunes.Add(new RuneData(runeId, runeUpgrade, runeCanUpgrade));
                        }
                    }
                }
                var item = new Item(Game, id, itemId, amount, upgrade, attachedRunes);
                item.CanUpgradeTier = canUpgrade;
                items.Add(item);
            }

            // The packet is fully parsed before the open-dialog check, so a second offer is read
            // and then dropped. The dialog is only added here, not awaited; SP_OFFERS_COMPLETE
            // shows it.
            var prevScreen = GuiSystem.Screens.GetScreen("TradeDialog2");
            if (prevScreen != null) return;

            var dlg = new OfferTradeDialog2(Game);
            dlg.SetItems2(items);
            GuiSystem.Screens.Add(dlg);
        }

        [PacketHandler((int)Client.SP_OFFERS_COMPLETE)]
        public async void SP_OFFERS_COMPLETE(FenmevanClient client, Packet packet)
        {
            // Both offers are in. The partner dialog receives the local items from TradeDialog1,
            // which is then removed, and it is shown for final confirmation. If either dialog is
            // absent, the trade is cancelled instead.
            var tradeDlg1 = (OfferTradeDialog)GuiSystem.Screens.GetScreen("TradeDialog1");
            var tradeDlg2 = (OfferTradeDialog2)GuiSystem.Screens.GetScreen("TradeDialog2");
            if (tradeDlg1 == null || tradeDlg2 == null)
            {
                SP_CANCEL_TRADE(null, null);
                return;
            }
            tradeDlg2.SetItems1(tradeDlg1.Items);
            GuiSystem.Screens.Remove(tradeDlg1);
            var result = await tradeDlg2.ShowDialog();
            // OK sends CP_COMPLETE_TRADE, and Cancel sends CP_REQ_TRADE_CANCEL.
            if (result == DialogResult.OK)
                CharacterSend.CP_COMPLETE_TRADE();
            else if (result == DialogResult.Cancel)
                CharacterSend.CP_REQ_TRADE_CANCEL();
        }

        [PacketHandler((int)Client.SP_TRADE_OK)]
        public async void SP_TRADE_OK(FenmevanClient client, Packet packet)
        {
            // Applies a completed trade from TradeDialog2, which must be registered. Items1,
            // filled from the local offer, are removed by their amounts, and Items2, the partner's
            // items, are added. Each quick slot refreshes with whatever remains under that item
            // id.
            var tradeDlg2 = (OfferTradeDialog2)GuiSystem.Screens.GetScreen("TradeDialog2");
            var game = (FenmevanGame)Game;
            foreach (var item in tradeDlg2.Items1)
            {
                Account.Instance.Player.Inventory.Remove(item, item.Amount);
                var newItem = Account.Instance.Player.Inventory.GetItemById(item.Id);
                game.GameControls.RefreshQSItems(item, newItem);
            }
            foreach (var item in tradeDlg2.Items2)
            {
                Account.Instance.Player.Inventory.Add(item);
                var newItem = Account.Instance.Player.Inventory.GetItemById(item.Id);
                game.GameControls.RefreshQSItems(item, newItem);
            }
            // The dialog is hidden and removed before the success message. Emote and trade state
            // reset only after that message closes.
            tradeDlg2.Hide();
            GuiSystem.Screens.Remove(tradeDlg2);
            await GuiSystem.ShowDialog(DbManager.FindMessage("TradeSuccessfull"));
            Account.Instance.Player.SetEmote(Const.EmoteType.None, true, false);
            Account.Instance.Player.Trade.Reset();
        }

        /// <summary>
        /// Tears down a trade from any step. Both dialogs are aborted between Suspend and Resume,
        /// and then every visible screen is hidden, iterating over a ToList snapshot.
        /// </summary>
        [PacketHandler((int)Client.SP_CANCEL_TRADE)]
        public async void SP_CANCEL_TRADE(FenmevanClient client, Packet packet)
        {
            GuiSystem.Suspend();
            var tradeDlg1 = (OfferTradeDialog)GuiSystem.Screens.GetScreen("TradeDialog1");
            var tradeDlg2 = (OfferTradeDialog2)GuiSystem.Screens.GetScreen("TradeDialog2");
            if (tradeDlg1 != null)
                tradeDlg1.Abort();
            if (tradeDlg2 != null)
                tradeDlg2.Abort();

            GuiSystem.Resume();
            foreach (var scrn in GuiSystem.Screens.ToList())
                if (scrn.IsVisible) scrn.Hide();
            // The cancel message appears only if a trade dialog existed. Emote and trade state
            // reset in every case.
            if (tradeDlg1 != null || tradeDlg2 != null)
                await GuiSystem.ShowDialog("Trade cancelled!");
            Account.Instance.Player.SetEmote(Const.EmoteType.None, true, false);
            Account.Instance.Player.Trade.Reset();
        }

        [PacketHandler((int)Client.SP_PROMOTE_OK)]
        public async void SP_PROMOTE_OK(FenmevanClient client, Packet packet)
        {
            // Stores the new authority byte on the account; the text tells the player it takes
            // full effect after logging in again.
            var promotion = packet.GetByte();
            Account.Instance.Authority = promotion;
            await GuiSystem.ShowDialog($"You have been promoted! Log off and back on for this promotion to fully take place.");
        }

        /// <summary>
        /// Adds a learned ability at a level. An active SpellDialog or SpellBuyDialog is shown
        /// again, and quick slots for that id refresh.
        /// </summary>
        [PacketHandler((int)Client.SP_ABILITY)]
        public void SP_ABILITY(FenmevanClient client, Packet packet)
        {
            var abilityId = packet.GetShort();
            var level = packet.GetShort();
            Account.Instance.Player.Abilities.Add(new Ability(Game, abilityId, level));
            if (GuiSystem.ActiveScreen is SpellDialog || GuiSystem.ActiveScreen is SpellBuyDialog)
                GuiSystem.ActiveScreen.Show();
            var game = (FenmevanGame)Game;
            game.GameControls.RefreshQSAbilities(abilityId);
        }

        /// <summary>
        /// Same as SP_ABILITY, but the level is a byte widened to short and the new spell-point
        /// total follows. The abilities screen is shown again only when it is active.
        /// </summary>
        [PacketHandler((int)Client.SP_SPELL)]
        public void SP_SPELL(FenmevanClient client, Packet packet)
        {
            var abilityId = packet.GetShort();
            var level = (short)packet.GetByte();
            var spellPoints = packet.GetShort();
            var ability = new Ability(Game, abilityId, level);
            Account.Instance.Player.Abilities.Add(ability);
            Account.Instance.Player.Stats.SpellPoints = spellPoints;
            var game = (FenmevanGame)Game;
            game.GameControls.RefreshQSAbilities(abilityId);
            if (GuiSystem.ActiveScreen.Name == ScreenIndex.AbilitiesScreen.ToString())
            {
                var spell = (SpellsScreen)GuiSystem.ActiveScreen;
                spell.Show();
            }
        }

        [PacketHandler((int)Client.SP_SPELL_LEVEL_UP)]
        public void SP_SPELL_LEVEL_UP(FenmevanClient client, Packet packet)
        {
            var abilityId = packet.GetShort();
            var level = (short)packet.GetByte();
            // The ability must already be known, because its level is set on the looked-up object.
            // An active SpellDialog reloads.
            var ability = Account.Instance.Player.Abilities.Get(abilityId);
            ability.Level = level;
            if (GuiSystem.ActiveScreen.Name == "SpellDialog")
            {
                var screen = (SpellDialog)GuiSystem.ActiveScreen;
                screen.LoadDialog();
            }
        }

        [PacketHandler((int)Client.SP_MAX_WEIGHT)]
        public void SP_MAX_WEIGHT(FenmevanClient client, Packet packet)
        {
            var max = packet.GetShort();
            Account.Instance.Player.Inventory.MaxWeight = max;
        }

        [PacketHandler((int)Client.SP_REVIVE_TIME)]
        public void SP_REVIVE_TIME(FenmevanClient client, Packet packet)
        {
            var time = packet.GetByte();
            // The died dialog is found by name among all screens, not only the active one, and its
            // countdown is set from the byte.
            var test = GuiSystem.Screens.Where(f => f.Name == "PlayerDiedDialog").FirstOrDefault();
            var screen = (PlayerDiedDialog)test;
            if (screen != null)
                screen.SetTime(time);
        }

        [PacketHandler((int)Client.SP_APPLY_CONDITION)]
        public void SP_APPLY_CONDITION(FenmevanClient client, Packet packet)
        {
            // ConditionHelper reads the packet and may return null, in which case nothing is
            // added.
            var entity = ConditionHelper.CreateAnimation(packet, Game, EntityRenderer);
            if (entity != null)
                EntityRenderer.CreateInteresting(entity);
        }

        [PacketHandler((int)Client.SP_ADD_CONDITION)]
        public void SP_ADD_CONDITION(FenmevanClient client, Packet packet)
        {
            // The local player gets a Condition with the intensity. A party member's entry gets
            // only the condition data, without the intensity. Unknown condition ids, or handles
            // that are neither, are ignored.
            var handle = packet.GetInt();
            var conditionId = packet.GetShort();
            var intensity = packet.GetByte();
            var player = Account.Instance.Player;
            var condition = DbManager.FindCondition(conditionId);
            if (condition != null)
            {
                if (handle == Account.Instance.Player.Handle)
                    player.Conditions.Add(new Condition(condition, intensity));
                else if (player.Party.HasMemberByHandle(handle))
                {
                    player.Party.UpdateMemberCondition(handle, condition);
                }
            }
        }

        //if you are in a group, you can see the group member conditions
        [PacketHandler((int)Client.SP_REMOVE_CONDITION)]
        public void SP_REMOVE_CONDITION(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var conditionId = packet.GetShort();
            var player = Account.Instance.Player;
            // A party member loses a condition only when its id is known to DbManager.
            var condition = DbManager.FindCondition(conditionId);
            if (condition != null)
            {
                if (handle == Account.Instance.Player.Handle)
                    player.Conditions.Remove(conditionId);
                else if (player.Party.HasMemberByHandle(handle))
                    player.Party.RemoveMemberCondition(handle, conditionId);
            }

            // The id is removed from the local player when its own handle came in, even if the condition is unknown.
            if (handle == Account.Instance.Player.Handle)
                Account.Instance.Player.Conditions.Remove(conditionId);
        }

        [PacketHandler((int)Client.SP_DIALOG)]
        public async void SP_DIALOG(FenmevanClient client, Packet packet)
        {
            //check for open screen
            var prevScreen = GuiSystem.Screens.GetScreen("CharacterDialogue");
            // Only one CharacterDialogue may exist, so a second request is dropped before its
            // dialog id is read.
            if (prevScreen != null) return;

            var dialogId = packet.GetInt();
            var dialogData = DbManager.FindDialog(dialogId);
            // If the dialog id is unknown, the request is dropped and movement stays enabled.
            if (dialogData == null) return;
            Account.Instance.Player.CanMove = false;
            Account.Instance.Player.SetAnimation(AnimationComponent.AnimationState.Idle);

            var prevActive = GuiSystem.ActiveScreen;
            // Screens are hidden until the active one is named MainScreen, and the emote is
            // cleared before the dialogue opens.
            while (GuiSystem.ActiveScreen.Name != ScreenIndex.MainScreen.ToString())
                GuiSystem.ActiveScreen.Hide();
            Account.Instance.Player.SetEmote(Const.EmoteType.None, true, true);

            var dlg = new DialogueDialog(Game, dialogData);
            GuiSystem.Screens.Add(dlg);
            var dlgResult = await dlg.ShowDialog();
            GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString()).Show();
            Account.Instance.Player.CanMove = true;
            // The CP_DIALOG reply carries the dialog id and then one option byte, with Option0 to
            // Option3 mapping to 0 to 3. Cancel returns with no reply, and any other result sends
            // the id alone. Movement is re-enabled before either.
            var returnPacket = new Packet((short)PacketOp.CP_DIALOG);
            returnPacket.PutInt(dlg.DialogData.dialogId);
            if (dlgResult == DialogResult.Cancel)
                return;
            else if (dlgResult == DialogResult.Option0)
                returnPacket.PutByte((byte)0);

            if (dlgResult == DialogResult.Option1)
                returnPacket.PutByte(1);
            else if (dlgResult == DialogResult.Option2)
                returnPacket.PutByte(2);
            else if (dlgResult == DialogResult.Option3)
                returnPacket.PutByte(3);
            FenmevanClient.Channel.SendPacket(returnPacket);
        }

        [PacketHandler((int)Client.SP_QUEST_PASS)]
        public async void SP_QUEST_PASS(FenmevanClient client, Packet packet)
        {
            // Marks a quest done, then may show a closing dialogue and a reward.
            var dialogId = packet.GetInt();
            var completedQuestId = packet.GetShort();
            var reward = packet.GetShort();
            var rewardAmount = packet.GetInt();
            Account.Instance.Player.Quests.CompletedQuests.Add(completedQuestId);

            Packet returnPacket = null;
            var dialogData = DbManager.FindDialog(dialogId);
            if (dialogData != null)
            {
                Account.Instance.Player.CanMove = false;
                var prevActive = GuiSystem.ActiveScreen;
                while (GuiSystem.ActiveScreen.Name != ScreenIndex.MainScreen.ToString())
                    GuiSystem.ActiveScreen.Hide();
                Account.Instance.Player.SetEmote(Const.EmoteType.None, true, true);

                var dlg = new DialogueDialog(Game, dialogData);
                GuiSystem.Screens.Add(dlg);
                var dlgResult = await dlg.ShowDialog();

                // A Cancel with reward 0 returns here, before the main screen is shown again.
                if (dlgResult == DialogResult.Cancel && reward == 0)
                    return;

                // This reply carries 1 to 3 for Option1 to Option3 and is sent only after any
                // reward dialog has closed. With no dialog data, only the reward part runs.
                returnPacket = new Packet((short)PacketOp.CP_DIALOG);
                returnPacket.PutInt(dlg.DialogData.dialogId);
                if (dlgResult == DialogResult.Option1)
                    returnPacket.PutByte(1);
                if (dlgResult == DialogResult.Option2)
                    returnPacket.PutByte(2);
                if (dlgResult == DialogResult.Option3)
                    returnPacket.PutByte(3);
            }

            if (reward > 0)
            {
                var rewardDlg = new RewardDialog(Game, reward, rewardAmount);
                GuiSystem.Screens.Add(rewardDlg);
                await rewardDlg.ShowDialog();
            }

            if (returnPacket != null)
                FenmevanClient.Channel.SendPacket(returnPacket);

            GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString()).Show();
        }

        [PacketHandler((int)Client.SP_QUEST_PASS2)]
        public async void SP_QUEST_PASS2(FenmevanClient client, Packet packet)
        {
            // Quest completion without a dialogue. The reward dialog depends on rewardAmount being
            // above 0, whereas SP_QUEST_PASS checks the reward id.
            var completedQuestId = packet.GetShort();
            var reward = packet.GetShort();
            var rewardAmount = packet.GetInt();
            Account.Instance.Player.Quests.CompletedQuests.Add(completedQuestId);

            if (rewardAmount > 0)
            {
                var rewardDlg = new RewardDialog(Game, reward, rewardAmount);
                GuiSystem.Screens.Add(rewardDlg);
                await rewardDlg.ShowDialog();
            }

            GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString()).Show();
        }

        [PacketHandler((int)Client.SP_CUSTOMS_DIALOG)]
        public void SP_CUSTOMS_DIALOG(FenmevanClient client, Packet packet)
        {
            // Shows the quest view through ChatCommandHelper.ShowQuest; the packet is not read.
            ChatCommandHelper.ShowQuest();
        }

        [PacketHandler((int)Client.SP_BOSS_DIALOG)]
        public async void SP_BOSS_DIALOG(FenmevanClient client, Packet packet)
        {
            // Only when the local target is a Boss are the boss levels read and the dialog opened
            // for that target, cast to Monster. Otherwise the packet is ignored. Screens are
            // hidden down to the main screen first.
            if (Account.Instance.Player.Target?.EntityType == Const.EntityType.Boss)
            {
                var bossCount = packet.GetByte();
                var levels = new List<short>();
                for (var i = 0; i < bossCount; i++)
                    levels.Add(packet.GetShort());

                var guiSystem = Game.Services.GetService<GuiSystem>();

                while (guiSystem.ActiveScreen.Name != ScreenIndex.MainScreen.ToString())
                    guiSystem.ActiveScreen.Hide();

                var bossDlg = new BossDialog(Game, (Monster)Account.Instance.Player.Target, levels);
                guiSystem.Screens.Add(bossDlg);
                await bossDlg.ShowDialog();
            }
        }

        [PacketHandler((int)Client.SP_RETURN_BOSS_READY)]
        public void SP_RETURN_BOSS_READY(FenmevanClient client, Packet packet)
        {
            //update who is ready for bossDlg
            var handle = packet.GetLong();
            // Here the member handle is a long. An active BossDialog is told about that handle
            // through SetReady.
            var isReady = packet.GetBool();

            var member = Account.Instance.Player.Party.GetMember(handle);
            if (member != null)
            {
                member.IsReady = isReady;
                if (GuiSystem.ActiveScreen.Name == "BossDialog")
                {
                    var screen = (BossDialog)GuiSystem.ActiveScreen;
                    screen.SetReady(handle);
                }
            }
        }

        [PacketHandler((int)Client.SP_SELL_DIALOG)]
        public async void SP_SELL_DIALOG(FenmevanClient client, Packet packet)
        {
            //check for open screen
            var prevScreen = GuiSystem.Screens.GetScreen("SellItemsDialog");
            // Only one sell dialog at a time. On OK, the reply lists a short count, then each
            // item's world id and amount, and the dialog is removed; on any other result it stays
            // in the screen list.
            if (prevScreen != null) return;

            var sellDlg = new SellItemsDialog(Game);
            GuiSystem.Screens.Add(sellDlg);
            if (await sellDlg.ShowDialog() == DialogResult.OK)
            {
                var returnPacket = new Packet((short)PacketOp.CP_SELL_ITEMS);
                returnPacket.PutShort(sellDlg.Items.Count);
                foreach (var item in sellDlg.Items)
                {
                    returnPacket.PutInt(item.WorldId);
                    returnPacket.PutInt(item.Amount);
                }
                FenmevanClient.Channel.SendPacket(returnPacket);
                GuiSystem.Screens.Remove(sellDlg);
            }
        }

        [PacketHandler((int)Client.SP_BUY_DIALOG)]
        public async void SP_BUY_DIALOG(FenmevanClient client, Packet packet)
        {
            //check for open screen
            var prevScreen = GuiSystem.Screens.GetScreen("BuyItemsDialog");
            if (prevScreen != null) return;

            // The shop name is a fixed 32-character field. Each offer carries an item id, a float
            // price multiplier and a product id.
            var shopName = packet.GetString(32);
            var itemCount = packet.GetShort();
            var items = new Item[itemCount];
            for (var i = 0; i < itemCount; i++)
            {
                var itemId = packet.GetShort();
                var multiplier = packet.GetFloat();
                var productId = packet.GetShort();
                var item = DbManager.FindItem(itemId).Clone();
                items[i] = new Item(Game, i, item.itemId, 1);
                // The price is multiplied in place, so 100 with a multiplier of 1.5 becomes 150.
                items[i].Data.price *= multiplier;
                items[i].ProductId = productId;
            }

            var buyDlg = new BuyItemsDialog(Game, items, shopName);
            GuiSystem.Screens.Add(buyDlg);
            // OK sends the chosen item's id, amount and product id.
            if (await buyDlg.ShowDialog() == DialogResult.OK)
            {
                var returnPacket = new Packet((short)PacketOp.CP_BUY_ITEM);
                returnPacket.PutInt(buyDlg.Item.Id);
                returnPacket.PutShort(buyDlg.Item.Amount);
                returnPacket.PutShort(buyDlg.Item.ProductId);
                FenmevanClient.Channel.SendPacket(returnPacket);
            }
        }

        [PacketHandler((int)Client.SP_SKIN_DIALOG)]
        public async void SP_SKIN_DIALOG(FenmevanClient client, Packet packet)
        {
            // The shop byte is read before the open-dialog check. The dialog edits
            // appearance.Clone(), and CP_CHANGE_APPEARANCE is sent only on OK.
            var skinShop = (Const.SkinShop)packet.GetByte();
            //check for open screen
            var prevScreen = GuiSystem.Screens.GetScreen("HeroAppearanceDialog");
            if (prevScreen != null) return;

            var appearance = (HeroAppearance)Account.Instance.Player.Appearance;
            var genDlg = new HeroAppearanceDialog(Game, appearance.Gender, true, skinShop);
            genDlg.Appearance = (HeroAppearance)appearance.Clone();

            GuiSystem.Screens.Add(genDlg);
            if (await genDlg.ShowDialog() == DialogResult.OK)
                Send.CP_CHANGE_APPEARANCE(genDlg.Appearance);
        }

        [PacketHandler((int)Client.SP_UPDATE_SPEED)]
        public void SP_UPDATE_SPEED(FenmevanClient client, Packet packet)
        {
            // Stores the new float speed and resets the sprite so it matches.
            var handle = packet.GetInt();
            var speed = packet.GetFloat();
            var character = EntityRenderer.GetCharacter(handle);
            if (character != null)
            {
                character.Speed = speed;
                var animator = character.Entity.Get<AnimationComponent>();
                if (animator != null)
                    animator.ResetSprite();
            }
        }

        [PacketHandler((int)Client.SP_RETURN_ONLINE)]
        public void SP_RETURN_ONLINE(FenmevanClient client, Packet packet)
        {
            // Writes the online count into the Online text's [x] and posts it to the chat's active
            // room, so the chat screen must be registered.
            var ccu = packet.GetShort();
            var chatScreen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            var text = DbManager.FindMessage("Online").Replace("[x]", ccu.ToString());
            var message = new ChatMessage(text, MessageType.Command, chatScreen.ActiveRoom);
            chatScreen.OnMessageReceived("", message);
        }

        [PacketHandler((int)Client.SP_LOGOUT)]
        public void SP_LOGOUT(FenmevanClient client, Packet packet)
        {
            var errorNo = packet.GetByte();
            // Code 2 means inactivity: the connection drops only when the last chat message is
            // more than 420 seconds (7 minutes) old; otherwise the packet is ignored. Any other
            // code disconnects login, channel and chat.
            if (errorNo == 2)
            {
                var chatScreen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
                if (DateTime.Now.Subtract(chatScreen.LastMessage).TotalSeconds > 420)
                {
                    FenmevanClient.Channel.Disconnect();
                    FenmevanClient.Chat.Disconnect();
                    FenmevanClient.PacketManager.Inactivity(client);
                }
            }
            else
            {
                FenmevanClient.Login.Disconnect();
                FenmevanClient.Channel.Disconnect();
                FenmevanClient.Chat.Disconnect();
            }
        }

        [PacketHandler((int)Client.SP_LB)]
        public void SP_LB(FenmevanClient client, Packet packet)
        {
            // Each leaderboard entry is a name, a level short and a long value. The list goes to
            // the registered LeaderBoardDialog.
            var count = packet.GetByte();
            var players = new List<LeaderBoardPlayer>();
            for (var i = 0; i < count; i++)
            {
                var player = new LeaderBoardPlayer();
                player.Name = packet.GetString(Globals.CharacterMaxNameLength);
                player.Level = packet.GetShort();
                player.Value = packet.GetLong();
                players.Add(player);
            }
            var dlg = (LeaderBoardDialog)GuiSystem.Screens.GetScreen("LeaderBoardDialog");
            if (players != null)
                dlg.LoadLeaderBoard(players);
        }

        [PacketHandler((int)Client.SP_RETURN_BESTIARY)]
        public void SP_RETURN_BESTIARY(FenmevanClient client, Packet packet)
        {
            // Builds Monster objects keyed to kill counts for BestiaryDialog from data id, name,
            // level, kills, a type byte and the entity type.
            var count = packet.GetByte();

            var achievements = new Dictionary<Monster, int>();
            for (var i = 0; i < count; i++)
            {
                var monsterData = packet.GetShort();
                var name = packet.GetString(Globals.CharacterMaxNameLength);
                var level = packet.GetShort();
                var kills = packet.GetInt();
                var type = packet.GetByte();
                var entityType = (Const.EntityType)packet.GetByte();
                var monster = new Monster(monsterData, 0, name, type, entityType, Game);
                monster.Level = level;
                achievements[monster] = kills;
            }
            var dlg = (BestiaryDialog)GuiSystem.Screens.GetScreen("BestiaryDialog");
            if (achievements != null)
                dlg.LoadBestiary(achievements);
        }

        [PacketHandler((int)Client.SP_CLOSE)]
        public void SP_CLOSE(FenmevanClient client, Packet packet)
        {
            // Disconnects channel and chat, pauses this thread for one second, then reports
            // inactivity to the packet manager.
            FenmevanClient.Channel.Disconnect();
            FenmevanClient.Chat.Disconnect();
            Thread.Sleep(1000);
            FenmevanClient.PacketManager.Inactivity(client);
        }

        [PacketHandler((int)Client.SP_STAT_RESET)]
        public void SP_STAT_RESET(FenmevanClient client, Packet packet)
        {
            // All stats are read again, and the reset time arrives as DateTime ticks.
            CharacterHelper.GetStats(Account.Instance.Player, packet);
            Account.Instance.Player.Settings.StatResetTime = new DateTime(packet.GetLong());
        }

        [PacketHandler((int)Client.SP_SPELL_RESET)]
        public void SP_SPELL_RESET(FenmevanClient client, Packet packet)
        {
            // Removes every non-passive ability, then sets spell points and the reset time from
            // ticks before clearing spells from the controls.
            foreach (var a in Account.Instance.Player.Abilities.GetList())
                if (!a.Data.passive)
                    Account.Instance.Player.Abilities.Remove(a.Id);
            Account.Instance.Player.Stats.SpellPoints = packet.GetShort();
            Account.Instance.Player.Settings.SpellResetTime = new DateTime(packet.GetLong());

            var game = Game as FenmevanGame;
            game.GameControls.RemoveSpells();
        }

        [PacketHandler((int)Client.SP_SPELLS)]
        public void SP_SPELLS(FenmevanClient client, Packet packet)
        {
            // Replaces the non-passive abilities with the packet's list; the spell-point total
            // follows that list in the packet.
            foreach (var a in Account.Instance.Player.Abilities.GetList())
                if (!a.Data.passive)
                    Account.Instance.Player.Abilities.Remove(a.Id);
            CharacterHelper.GetSpells(Account.Instance.Player, packet);
            Account.Instance.Player.Stats.SpellPoints = packet.GetShort();
            var game = Game as FenmevanGame;
            game.GameControls.UpdateSpells();
        }

        [PacketHandler((int)Client.SP_UPGRADE_ITEM_COMPLETE)]
        public void SP_UPGRADE_ITEM_COMPLETE(FenmevanClient client, Packet packet)
        {
        }

        [PacketHandler((int)Client.SP_RETURN_RAP_SHEET)]
        public void SP_RETURN_RAP_SHEET(FenmevanClient client, Packet packet)
        {
            // Rap sheet list for moderation. Each entry is a name, long id, int date through
            // ToDateTime, duration, punishment, creator and revoked flag. The list has no
            // infraction byte, so entries get Const.Infraction.Swearing and empty notes.
            var offenses = new List<Offense>();

            var accountId = packet.GetLong();
            var count = packet.GetByte();
            for (var i = 0; i < count; i++)
            {
                var name = packet.GetString(Globals.CharacterMaxNameLength);
                var id = packet.GetLong();
                var date = packet.GetInt().ToDateTime();
                var duration = packet.GetInt();
                var punishment = (Const.Punishment)packet.GetByte();
                var createBy = packet.GetString(Globals.CharacterMaxNameLength);
                var isRevoked = packet.GetBool();
                var offense = new Offense(id, accountId, name, punishment, Const.Infraction.Swearing, date, duration, "", createBy, isRevoked, "", "");
                offenses.Add(offense);
            }
            // The screen looked up is named PlayerModDialog and cast to RapSheetDialog.
            var dlg = (RapSheetDialog)GuiSystem.Screens.GetScreen("PlayerModDialog");
            if (dlg != null)
            {
                dlg.Offenses = offenses;
                dlg.Show();
            }
        }

        [PacketHandler((int)Client.SP_RETURN_SINGLE_OFFENSE)]
        public void SP_RETURN_SINGLE_OFFENSE(FenmevanClient client, Packet packet)
        {
            // One full offense record. The note has a byte length prefix. Revoke data follows only
            // when the offense is revoked: its note is read only when its length byte is above 0,
            // with the revoker's name after it. The built record uses account id 0.
            var name = packet.GetString(Globals.CharacterMaxNameLength);
            var id = packet.GetLong();
            var punishment = (Const.Punishment)packet.GetByte();
            var infraction = (Const.Infraction)packet.GetByte();
            var date = packet.GetInt().ToDateTime();
            var duration = packet.GetInt();
            var createBy = packet.GetString(Globals.CharacterMaxNameLength);
            var len = packet.GetByte();
            var note = packet.GetString(len);
            var isRevoked = packet.GetBool();

            var revokeName = "";
            var revokeNote = "";
            if (isRevoked)
            {
                var len2 = packet.GetByte();
                if (len2 > 0)
                    revokeNote = packet.GetString(len2);
                revokeName = packet.GetString(Globals.CharacterMaxNameLength);
            }

            var offense = new Offense(id, 0, name, punishment, infraction, date, duration, note, createBy, isRevoked, revokeNote, revokeName);
            var dlg = (OffenseDialog)GuiSystem.Screens.GetScreen("OffenseDialog");
            if (dlg != null)
            {
                dlg.Offense = offense;
                dlg.Show();
            }
        }

        [PacketHandler((int)Client.SP_RETURN_MOD_LIST)]
        public async void SP_RETURN_MOD_LIST(FenmevanClient client, Packet packet)
        {
            // Moderator list, like the rap sheet except that each entry starts with its own
            // account id. A new RapSheetDialog in mode 2 returns to the main screen, and all
            // screens are hidden between Suspend and Resume before it opens.
            var offenses = new List<Offense>();

            var count = packet.GetByte();
            for (var i = 0; i < count; i++)
            {
                var accountId = packet.GetLong();
                var name = packet.GetString(Globals.CharacterMaxNameLength);
                var id = packet.GetLong();
                var date = packet.GetInt().ToDateTime();
                var duration = packet.GetInt();
                var punishment = (Const.Punishment)packet.GetByte();
                var createBy = packet.GetString(Globals.CharacterMaxNameLength);
                var isRevoked = packet.GetBool();
                offenses.Add(new Offense(id, accountId, name, punishment, Const.Infraction.Swearing, date, duration, "", createBy, isRevoked, "", ""));
            }
            var modDlg = new RapSheetDialog(Game, offenses, 2);
            modDlg.ReturnScreen = GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
            GuiSystem.Suspend();
            foreach (var screen in GuiSystem.Screens) screen.Hide();
            GuiSystem.Screens.Add(modDlg);
            GuiSystem.Resume();
            await modDlg.ShowDialog();
        }

        [PacketHandler((int)Client.SP_PLAYER_MODERATION)]
        public async void SP_PLAYER_MODERATION(FenmevanClient client, Packet packet)
        {
            // Lists characters for moderation: account id, name, level, last played from ticks,
            // and an int turned into an IP address string.
            var characters = new List<Player>();
            var selectedName = packet.GetString(Globals.CharacterMaxNameLength);
            var count = packet.GetByte();
            for (var i = 0; i < count; i++)
            {
                var accountId = packet.GetLong();
                var name = packet.GetString(Globals.CharacterMaxNameLength);
                var level = packet.GetShort();
                var lastPlayed = new DateTime(packet.GetLong());
                var ipAddress = packet.GetInt().ToIpAddress();

                var player = new Player(Game, false);
                player.AccountId = accountId;
                player.Name = name;
                player.Level = level;
                player.LastPlayed = lastPlayed;
                player.IpAddress = ipAddress;
                characters.Add(player);
            }
            var modDlg = new ModerateDialog(Game, selectedName, characters);
            modDlg.ReturnScreen = GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
            GuiSystem.Suspend();
            foreach (var screen in GuiSystem.Screens) screen.Hide();
            GuiSystem.Screens.Add(modDlg);
            GuiSystem.Resume();
            await modDlg.ShowDialog();
        }

        [PacketHandler((int)Client.SP_NO_COMBAT)]
        public void SP_NO_COMBAT(FenmevanClient client, Packet packet)
        {
            // Leaves combat with one attacker, and removes Combat once no attackers remain.
            var handle = packet.GetInt();
            Account.Instance.Player.Attackers.Remove(handle);
            if (Account.Instance.Player.Attackers.Count == 0)
                Account.Instance.Player.Conditions.Remove(Const.ConditionIds.Combat);
        }

        [PacketHandler((int)Client.SP_RECEIVE_PARTY_INVITE)]
        public void SP_RECEIVE_PARTY_INVITE(FenmevanClient client, Packet packet)
        {
            var partyId = packet.GetInt();
            var senderName = packet.GetString(Globals.CharacterMaxNameLength);
            Account.Instance.Player.Party.ReceiveInvite(partyId, senderName);
        }

        [PacketHandler((int)Client.SP_RESCIND_PARTY_INVITE)]
        public void SP_RESCIND_PARTY_INVITE(FenmevanClient client, Packet packet)
        {
            // Invites are keyed by handle: rescinded ones leave the received list, and rejected
            // ones leave the sent list.
            var handle = packet.GetInt();
            Account.Instance.Player.Party.RemoveReceivedInvite(handle);
        }

        [PacketHandler((int)Client.SP_PARTY_INVITE_REJECTED)]
        public void SP_PARTY_INVITE_REJECTED(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            Account.Instance.Player.Party.RemoveFromSentInvites(handle);
        }

        [PacketHandler((int)Client.SP_PARTY_FULL)]
        public async void SP_PARTY_FULL(FenmevanClient client, Packet packet)
        {
            // The invite under that handle is taken out of ReceivedInvites before the party-full
            // message shows.
            var handle = packet.GetInt();
            PartyInvite temp;
            Account.Instance.Player.Party.ReceivedInvites.TryRemove(handle, out temp);
            await GuiSystem.ShowDialog(DbManager.FindMessage("OtherPartyFull"));
        }

        [PacketHandler((int)Client.SP_PARTY_MEMBERS)]
        public void SP_PARTY_MEMBERS(FenmevanClient client, Packet packet)
        {
            // Rebuilds the party from scratch. The count includes the local player, so count - 1
            // records follow: handle, name, long character id, connected flag, captain flag and
            // appearance. A count of 0 or 1 reads none.
            var count = packet.GetByte();

            var player = Account.Instance.Player;
            player.Party.ClearMembers();
            //add the captain manually cause server never sends the captain name back to client
            player.Party.AddMember(player.Handle, player.Name, player.Id, false, (HeroAppearance)player.Appearance, true);

            for (var i = 0; i < count -1; i++)
            {
                var handle = packet.GetInt();
                var name = packet.GetString(Globals.CharacterMaxNameLength);
                var charId = packet.GetLong();
                var connected = packet.GetBool();
                var captain = packet.GetBool();
                var appearance = CharacterHelper.GetCharacterAppearances(packet);
                Account.Instance.Player.Party.AddMember(handle, name, charId, connected, appearance, captain);
            }
            // An active BossDialog or PartyDialog is shown again with the new list.
            if (GuiSystem.ActiveScreen.Name == "BossDialog" || GuiSystem.ActiveScreen.Name == "PartyDialog")
                GuiSystem.ActiveScreen.Show();
        }

        [PacketHandler((int)Client.SP_KICK_PLAYER_PARTY)]
        public void SP_KICK_PLAYER_PARTY(FenmevanClient client, Packet packet)
        {
            // Kicks go by long account id, and the party is flagged dirty.
            var accountId = packet.GetLong();
            Account.Instance.Player.Party.RemoveMember(accountId);
            Account.Instance.Player.Party.IsDirty = true;
        }

        [PacketHandler((int)Client.SP_ACCEPT_PARTY_OK)]
        public void SP_ACCEPT_PARTY_OK(FenmevanClient client, Packet packet)
        {
            // The long between the party id and the captain's name is read to reach the name,
            // which is used to join the party chat for the new party id.
            var partyId = packet.GetInt();
            var melder = packet.GetLong();
            var captain = packet.GetString(Globals.CharacterMaxNameLength);
            Account.Instance.Player.Party.PartyId = partyId;
            Send.CP_JOIN_PARTY_CHAT(partyId, captain);
        }

        [PacketHandler((int)Client.SP_PARTY_CONN_CHANGED)]
        public void SP_PARTY_CONN_CHANGED(FenmevanClient client, Packet packet)
        {
            // Updates a member's connection and appearance by handle and account id, then shows
            // party views again.
            var handle = packet.GetInt();
            var accountId = packet.GetLong();
            var isConnected = packet.GetBool();
            var appearance = CharacterHelper.GetCharacterAppearances(packet);
            Account.Instance.Player.Party.UpdateMember(handle, accountId, isConnected, appearance);
            if (GuiSystem.ActiveScreen.Name == "BossDialog" || GuiSystem.ActiveScreen.Name == "PartyDialog")
                GuiSystem.ActiveScreen.Show();
        }

        [PacketHandler((int)Client.SP_REQUEST_CAPTAIN)]
        public async void SP_REQUEST_CAPTAIN(FenmevanClient client, Packet packet)
        {
            // Handles a captain handover request. On yes, the response is sent and the party chat
            // is reassigned from the current captain, found in the member list, to the local
            // player's name. On no, only the refusal is sent.
            if (await GuiSystem.ShowDialog(DbManager.FindMessage("CaptainRequest"), DialogType.Yes_No) == DialogResult.OK)
            {
                Send.CP_REQUEST_CAPTAIN_RESPONSE(true);
                var members = Account.Instance.Player.Party.GetMembers();
                if (members.Count > 0)
                {
                    var captain = members.Where(f => f.IsCaptain).FirstOrDefault();
                    if (captain != null)
                    {
                        var captainName = captain.Player.Name;
                        Send.CP_REASSIGN_PARTY_CHAT(Account.Instance.Player.Party.PartyId, Account.Instance.Player.Name, captainName);
                    }
                }
            }
            else
                Send.CP_REQUEST_CAPTAIN_RESPONSE(false);
        }

        [PacketHandler((int)Client.SP_WORLDFILE_UPDATED)]
        public void SP_WORLDFILE_UPDATED(FenmevanClient client, Packet packet)
        {
            // Announces a rate event. expireTime is in minutes, so 1500 becomes 1d 1h 0m, 90
            // becomes 1h 30m and 5 becomes 5m. Under one minute the time text stays empty.
            var eventType = (EventType)packet.GetByte();
            var rate = packet.GetByte();
            var expireTime = packet.GetInt();

            var expireText = "";
            var expire = TimeSpan.FromMinutes(expireTime);
            if (expire.TotalDays >= 1)
                expireText = expire.ToString("d\\d\\ h\\h\\ m\\m");
            else if (expire.TotalHours >= 1)
                expireText = expire.ToString("h\\h\\ m\\m");
            else if (expire.TotalMinutes >= 1)
                expireText = expire.ToString("m\\m");

            string text = "";
            // Realm and player XP share the PlusExp text. NormExp appears only when the other XP
            // event's stored rate is 0; a null entry makes ?.Rate null, which does not equal 0, so
            // nothing is added.
            if (eventType == EventType.RealmXP)
            {
                if (expireTime > 0)
                    text += DbManager.FindMessage("PlusExp").Replace("[x]", rate.ToString()).Replace("[y]", expireText);
                else if (Account.Instance.RealmEvents[EventType.PlayerXP]?.Rate == 0)
                    text += DbManager.FindMessage("NormExp");
                Account.Instance.RealmEvents[EventType.RealmXP] = new RealmEvent(rate, expireTime);
            }
            if (eventType == EventType.RealmNormalLoot)
            {
                if (expireTime > 0)
                    text += DbManager.FindMessage("PlusNLoot").Replace("[x]", rate.ToString()).Replace("[y]", expireText);
                else
                    text += DbManager.FindMessage("NormNLoot");
                Account.Instance.RealmEvents[EventType.RealmNormalLoot] = new RealmEvent(rate, expireTime);
            }
            if (eventType == EventType.RealmLegendaryLoot)
            {
                if (expireTime > 0)
                    text += DbManager.FindMessage("PlusLLoot").Replace("[x]", rate.ToString()).Replace("[y]", expireText);
                else
                    text += DbManager.FindMessage("NormLLoot");
                Account.Instance.RealmEvents[EventType.RealmLegendaryLoot] = new RealmEvent(rate, expireTime);
            }
            if (eventType == EventType.PlayerXP)
            {
                if (expireTime > 0)
                    text += DbManager.FindMessage("PlusExp").Replace("[x]", rate.ToString()).Replace("[y]", expireText);
                else if (Account.Instance.RealmEvents[EventType.RealmXP]?.Rate == 0)
                    text += DbManager.FindMessage("NormExp");
                Account.Instance.RealmEvents[EventType.PlayerXP] = new RealmEvent(rate, expireTime);
            }

            // The text goes to the chat room numbered by the negated map id, only while chat is
            // connected, and may be empty.
            if (Account.Instance.ChatConnected)
            {
                var chatScreen = (ChatScreen)GuiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
                var chatMessage = new ChatMessage(text, MessageType.Info, -Account.Instance.Player.MapId);
                if (chatScreen != null)
                    chatScreen.OnMessageReceived("", chatMessage);
            }
        }

        [PacketHandler((int)Client.SP_RETURN_REVIVETIME)]
        public void SP_RETURN_REVIVETIME(FenmevanClient client, Packet packet)
        {
            // Revive time in seconds becomes milliseconds minus one, so 5 gives 4999, and only
            // while the local player is reviving that target.
            var handle = packet.GetInt();
            var time = packet.GetByte();
            var target = Account.Instance.Player.Target;
            if (target != null && target.Handle == handle && Account.Instance.Player.IsRevivingPlayer)
                target.ReviveTime = (time * 1000) - 1;
        }

        [PacketHandler((int)Client.SP_BOSS_ESCAPE)]
        public void SP_BOSS_ESCAPE(FenmevanClient client, Packet packet)
        {
            // The escape timer is set to 9 when an escape starts and to -1 when it is cancelled.
            var isEscaping = packet.GetBool();
            if (isEscaping)
                Account.Instance.Player.EscapeTime = 9f;
            else //cancel escape
                Account.Instance.Player.EscapeTime = -1f;
        }

        [PacketHandler((int)Client.SP_NO_REVIVE)]
        public void SP_NO_REVIVE(FenmevanClient client, Packet packet)
        {
            // Marks the died dialog as unable to revive, then waits on this thread in 50 ms sleeps
            // until its layout is done before showing it again.
            if (GuiSystem.ActiveScreen.Name == "PlayerDiedDialog")
            {
                var diedDlg = (PlayerDiedDialog)GuiSystem.ActiveScreen;
                diedDlg.CanRevive = false;
                while (diedDlg.Content.IsLayoutRequired)
                    Thread.Sleep(50);
                diedDlg.Show();
            }
        }

        [PacketHandler((int)Client.SP_RETURN_BOSS_INFO)]
        public async void SP_RETURN_BOSS_INFO(FenmevanClient client, Packet packet)
        {
            // BossInfoDialog must be registered; the remaining packet is handed to it whole.
            var dlg = (BossInfoDialog)GuiSystem.Screens.GetScreen("BossInfoDialog");
            if (GuiSystem.ActiveScreen.Name != ScreenIndex.MainScreen.ToString())
                GuiSystem.ActiveScreen.Hide();

            dlg.LoadPacket(packet);
            await dlg.ShowDialog();
        }

        /// <summary>
        /// If an achievement dialog is on top, this thread sleeps one second and the end dialog
        /// opens over it; otherwise screens are force-closed down to the main screen. OK sends
        /// CP_BOSS_FIGHTEND_OK, and the weight warnings then use the same 50 and 46 thresholds as
        /// SP_ITEM_ADD.
        /// </summary>
        [PacketHandler((int)Client.SP_BOSS_FIGHTEND)]
        public async void SP_BOSS_FIGHTEND(FenmevanClient client, Packet packet)
        {
            //if achievement dialog, wait, otherwise show main screen
            var dlg = new EndBossFightDialog(Game);
            if (GuiSystem.ActiveScreen.Name == "AchievementDialog")
            {
                Thread.Sleep(1000);
            }
            else if (GuiSystem.ActiveScreen.Name != ScreenIndex.MainScreen.ToString())
            {
                while (GuiSystem.ActiveScreen.Name != ScreenIndex.MainScreen.ToString())
                    GuiSystem.ActiveScreen.ForceClose();
            }
            GuiSystem.Screens.Add(dlg);
            dlg.LoadPacket(packet);
            if (await dlg.ShowDialog() == DialogResult.OK)
                CharacterSend.CP_BOSS_FIGHTEND_OK();

            //show InvFull or NearFull message after the boss fight
            var pGame = Game as FenmevanGame;
            if (Account.Instance.Player.Inventory.GetNowWeight() >= 50f)
                pGame.GameControls.HudText = DbManager.FindMessage("InvFull");
            else if (Account.Instance.Player.Inventory.GetNowWeight() > 46f)
                pGame.GameControls.HudText = DbManager.FindMessage("InvNearFull");
        }

        [PacketHandler((int)Client.SP_BOSS_DIFFICULTY)]
        public void SP_BOSS_DIFFICULTY(FenmevanClient client, Packet packet)
        {
            // Stores the difficulty byte; an active BossDialog reads it again through
            // SetDifficulty.
            Account.Instance.Player.Settings.BossDifficulty = packet.GetByte();
            if (GuiSystem.ActiveScreen.Name == "BossDialog")
            {
                var bossDlg = (BossDialog)GuiSystem.ActiveScreen;
                bossDlg.SetDifficulty();
            }
        }

        [PacketHandler((int)Client.SP_ACHIEVEMENT)]
        public async void SP_ACHIEVEMENT(FenmevanClient client, Packet packet)
        {
            var id = packet.GetShort();

            // Unknown achievement ids are ignored. The current screen becomes the dialog's
            // ReturnScreen, and whenever it is not the main screen it is made invisible.
            var achievementData = DbManager.FindAchievement(id);
            if (achievementData == null) return;
            var dlg = new AchievementDetailDialog(Game, achievementData);
            dlg.ReturnScreen = GuiSystem.ActiveScreen;
            foreach (var screen in GuiSystem.Screens)
                if (GuiSystem.ActiveScreen.Name != ScreenIndex.MainScreen.ToString())
                    GuiSystem.ActiveScreen.IsVisible = false;
            GuiSystem.Screens.Add(dlg);
            // The nummus reward and the achievement are recorded only when the dialog returns OK.
            if (await dlg.ShowDialog() == DialogResult.OK)
            {
                Account.Instance.Nummus += achievementData.GetReward();
                Account.Instance.Achievements.Achieve(id);
            }
        }

        [PacketHandler((int)Client.SP_RETURN_ACHIEVEMENTS)]
        public void SP_RETURN_ACHIEVEMENTS(FenmevanClient client, Packet packet)
        {
            // The achievements dialog parses the packet itself, if registered.
            var dlg = (AchievementsDialog)GuiSystem.Screens.GetScreen("AchievementsDialog");
            if (dlg != null)
                dlg.LoadPacket(packet);
        }

        [PacketHandler((int)Client.SP_UPDATE_NUMMUS)]
        public void SP_UPDATE_NUMMUS(FenmevanClient client, Packet packet)
        {
            Account.Instance.Nummus = packet.GetShort();
        }

        [PacketHandler((int)Client.SP_PURCHASE_OK)]
        public async void SP_PURCHASE_OK(FenmevanClient client, Packet packet)
        {
            // Confirms a purchase. The product id is a 12-character field and the token follows.
            // For "skin", screens are force-closed down to the main screen with 50 ms pauses, the
            // skin whose id matches num is marked purchased, and a reward is shown.
            var num = packet.GetShort();
            var productId = packet.GetString(12);
            var token = packet.GetString();
            if (productId == "skin")
            {
                while (GuiSystem.ActiveScreen.Name != ScreenIndex.MainScreen.ToString())
                {
                    GuiSystem.ActiveScreen.ForceClose();
                    Thread.Sleep(50);
                }
                var skin = Account.Instance.Purchases.Skins.Where(f => (int)f.Id == num).FirstOrDefault();
                if (skin != null)
                {
                    skin.Purchased = true;
                    var rewardDlg = new RewardDialog(Game, skin, token);
                    GuiSystem.Screens.Add(rewardDlg);
                    await rewardDlg.ShowDialog();
                    GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString()).Show();
                }
            }
            else
            {
                // For other products, this thread waits in 50 ms sleeps until the main screen is
                // active and does not close screens itself. Local files whose names start with
                // Purchase are then loaded as PurchaseData and deleted when their token matches.
                while (GuiSystem.ActiveScreen.Name != ScreenIndex.MainScreen.ToString())
                {
                    Thread.Sleep(50);
                }
                var localFolder = GameConfig.LocalFolder;
                foreach (var file in Directory.EnumerateFiles(localFolder))
                {
                    if (Path.GetFileName(file).StartsWith("Purchase"))
                    {
                        var json = new JsonManager<PurchaseData>();
                        var data = json.Load(file);
                        if (data.Token == token)
                            File.Delete(file);
                    }
                }
                // For a known item id, nummus becomes num, one more byte is read, and the item is
                // shown as a reward.
                var item = DbManager.FindItem(productId);
                if (item != null)
                {
                    Account.Instance.Nummus = num;
                    var reward = packet.GetByte();
                    var rewardDlg = new RewardDialog(Game, item.itemId, 1);
                    GuiSystem.Screens.Add(rewardDlg);
                    await rewardDlg.ShowDialog();
                    GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString()).Show();
                }
            }
        }

        [PacketHandler((int)Client.SP_PURCHASES)]
        public void SP_PURCHASES(FenmevanClient client, Packet packet)
        {
            // For the account's own id, the list replaces Account.Purchases. Another account's
            // list, with its refund count, goes into PurchaseListDialog after screens are closed
            // down to the main screen.
            var accountId = packet.GetLong();
            var refunds = packet.GetByte();
            var purchases = new List<Purchase>();
            var count = packet.GetShort();
            for (var i = 0; i < count; i++)
            {
                var purchaseId = packet.GetLong();
                var itemId = packet.GetLong();
                var type = (PurchaseIndex)packet.GetShort();
                var num = packet.GetShort();
                var price = packet.GetShort();
                var isActive = packet.GetBool();
                var isExpired = packet.GetBool();
                purchases.Add(new Purchase(purchaseId, itemId, type, num, price, isActive, isExpired));
            }

            if (accountId == Account.Instance.Id)
                Account.Instance.Purchases.SetPurchases(purchases.ToArray());
            else
            {
                while (GuiSystem.ActiveScreen.Name != ScreenIndex.MainScreen.ToString())
                    GuiSystem.ActiveScreen.ForceClose();
                var dlg = (PurchaseListDialog)GuiSystem.Screens.GetScreen("PurchaseListDialog");
                if (dlg != null)
                {
                    dlg.Purchases = purchases;
                    dlg.RefundCount = refunds;
                    dlg.Show();
                }
            }
        }

        [PacketHandler((int)Client.SP_RETURN_BANK)]
        public async void SP_RETURN_BANK(FenmevanClient client, Packet packet)
        {
            // Bank contents: a weight byte and then the bank type. Only type 1 carries items, each
            // with world id, item id, amount, a canUpgrade bool before the upgrade byte, and runes
            // for slotted items.
            var bankWeigth = packet.GetByte();
            var items = new List<Item>();
            var bankType = packet.GetByte();
            if (bankType == 1) //item bank
            {
                var itemCount = packet.GetByte();
                for (var i = 0; i < itemCount; i++)
                {
                    var worldId = packet.GetInt();
                    var itemId = packet.GetShort();
                    var amount = packet.GetInt();
                    var itemCanUpgrade = packet.GetBool();
                    byte upgrade = 0;
                    var data = DbManager.FindItem(itemId);
                    var attachedRunes = new List<RuneData>();
                    if (data.IsUpgradable)
                    {
                        upgrade = packet.GetByte();
                        if (data.IsSlotted)
                        {
                            var runeCount = packet.GetByte();
                            for (var j = 0; j < runeCount; j++)
                            {
                                var runeId = packet.GetShort();
                                var runeUpgrade = packet.GetByte();
                                var canUpgrade = packet.GetBool();
                                attachedRunes.Add(new RuneData(runeId, runeUpgrade, canUpgrade));
                            }
                        }
                    }
                    var item = new Item(Game, worldId, itemId, amount, upgrade, attachedRunes);
                    item.CanUpgradeTier = itemCanUpgrade;
                    items.Add(item);
                }
            }

            // Convert.ToBoolean turns any nonzero bank type into true for the dialog.
            var dlg = new BankDialog(Game, Convert.ToBoolean(bankType), bankWeigth, items);
            GuiSystem.Screens.Add(dlg);
            await dlg.ShowDialog();
        }

        [PacketHandler((int)Client.SP_CHANGE_VISIBILITY)]
        public void SP_CHANGE_VISIBILITY(FenmevanClient client, Packet packet)
        {
            var handle = packet.GetInt();
            var visible = packet.GetBool();
            var target = EntityRenderer.GetCharacter(handle);
            if (target != null)
            {
                target.SetHidden(visible);
            }
        }

        [PacketHandler((int)Client.SP_DISCORD_KICK)]
        public async void SP_DISCORD_KICK(FenmevanClient client, Packet packet)
        {
            // Shows the kick text, and disconnects login, channel and chat only after the dialog
            // closes.
            var discordDlg = new DiscordDialog(Game, DbManager.FindMessage("DiscordKick"));
            GuiSystem.Screens.Add(discordDlg);
            await discordDlg.ShowDialog();

            FenmevanClient.Login.Disconnect();
            FenmevanClient.Channel.Disconnect();
            FenmevanClient.Chat.Disconnect();
        }

        [PacketHandler((int)Client.SP_UNLOCK)]
        public void SP_UNLOCK(FenmevanClient client, Packet packet)
        {
            // Refreshes the dynamic map layer named dialogues for the given handle.
            var mapRenderer = Game.Services.GetService<MapRenderer>();
            var handle = packet.GetInt();
            mapRenderer.UpdateDynamic("dialogues", handle);
        }

        [PacketHandler((int)Client.SP_UPDATE_QS)]
        public void SP_UPDATE_QS(FenmevanClient client, Packet packet)
        {
            var abilityId = packet.GetInt();
            var qsSlot = packet.GetByte();

            // Puts an ability into a quick slot: slot type 3 with the ability's id, and its image
            // into the controls. The ability must be known and the slot byte must be a valid index
            // into Settings.Slots.
            var ability = Account.Instance.Player.Abilities.Get(abilityId);
            Account.Instance.Player.Settings.Slots[qsSlot].SlotType = 3;
            Account.Instance.Player.Settings.Slots[qsSlot].ObjId = ability.Id;

            var game = (FenmevanGame)Game;
            game.GameControls.SetQuickSlot(qsSlot, ability.GetImage(), ability);
        }

        [PacketHandler((int)Client.SP_BOTTERS)]
        public async void SP_BOTTERS(FenmevanClient client, Packet packet)
        {
            while (GuiSystem.ActiveScreen.Name != ScreenIndex.MainScreen.ToString()) GuiSystem.ActiveScreen.Hide();

            // ListDialog reads the rest of the packet itself, after screens are hidden down to the
            // main screen.
            var dlg = new ListDialog(Game, packet);
            GuiSystem.Screens.Add(dlg);
            GuiSystem.Resume();
            await dlg.ShowDialog();
        }

        [PacketHandler((int)Client.SP_GET_PACKETS)]
        public void SP_GET_PACKETS(FenmevanClient client, Packet packet)
        {
            // Answers a request for the packet history. The request's long is echoed, then the
            // number of sent packets as a byte, then each packet's opcode and int time.
            Packet returnPacket = new Packet((short)PacketOp.CP_RETURN_PACKETS);
            returnPacket.PutLong(packet.GetLong());
            // The count is cast to a byte, so 300 stored packets give 44 and only the first 44 are
            // listed.
            var count = (byte)FenmevanClient.Channel.SentPackets.Count;
            returnPacket.PutByte(count);
            for (var i = 0; i < count; i++)
            {
                var spacket = FenmevanClient.Channel.SentPackets[i];
                returnPacket.PutShort(spacket.OpCode);
                returnPacket.PutInt(spacket.Time);
            }
            FenmevanClient.Channel.SendPacket(returnPacket);
        }

        [PacketHandler((int)Client.SP_RETURN_TIME)]
        public void SP_RETURN_TIME(FenmevanClient client, Packet packet)
        {
            // Updates the lighting time of day on the main screen from a float, as
            // SP_CHANNEL_CONNECT_OK does at login.
            var screen = (MainScreen)GuiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
            screen.Lighting.TimeOfDay = packet.GetFloat();
        }
    }
}
