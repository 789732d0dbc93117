/*
 * Handles login-server packets on the client. Each method marked with PacketHandler is mapped to
 * its opcode by the base class's RegisterMethods, and Handle calls it with the received packet.
 * The handlers read fields in the packet's fixed order, update the shared Account.Instance, and
 * swap GUI screens found by ScreenIndex name. Many also reply through Send. For example,
 * SP_LOGINOK requests the character list that SP_CHARACTER_LIST then turns into the selection or
 * home screen, and SP_SERVER_ENTRY moves from the login connection to the channel and chat
 * connections.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Network.Helpers;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.Text;
using System.Threading.Tasks;

namespace Fenmevan.Network
{
    public class LoginHandler : PacketHandler<FenmevanClient>
    {
        /// <summary>
        /// Keeps the game and GUI system so handlers, which receive only the client and packet, can
        /// create screens and look up existing ones.
        /// </summary>
        public LoginHandler(Game game, GuiSystem guiSystem)
        {
            Game = game;
            GuiSystem = guiSystem;
        }
        public GuiSystem GuiSystem { get; set; }
        public Game Game { get; set; }

        [PacketHandler((int)Opcodes.SP_RETURN_HERO)]
        public void SP_RETURN_HERO(FenmevanClient client, Packet packet)
        {
            // A null packet is ignored, so no character is loaded and the finalize request is not
            // sent.
            if (packet == null)
                return;
            long id = packet.GetLong();
            // The id selects a character already held by the account; the rest of the packet then
            // fills in that character's data before it becomes the active player.
            Player player = Account.Instance.GetCharacterById(id);
            CharacterHelper.LoadCharacter(packet, player);
            Account.Instance.Player = player;
            Send.CP_LOGIN_FINALIZED();

        }
        [PacketHandler((int)Opcodes.SP_MESSAGE)]
        public async void SP_MESSAGE(FenmevanClient client, Packet packet)
        {
            // The first byte is the message kind. Its enum name doubles as the key for the
            // localized text shown in the dialog.
            MsgType sMsg = (MsgType)packet.GetByte();
            switch (sMsg)
            {
                case MsgType.UsernameOrPasswordIncorrect1:
                case MsgType.UsernameOrPasswordIncorrect2:
                    {
                        // Each case awaits the dialog before acting, so the follow-up runs only
                        // after the user closes it. Here the login connection is dropped and the
                        // sign-in screen is shown again for another attempt.
                        await GuiSystem.ShowDialog(DbManager.FindMessage(sMsg.ToString()), DialogType.OK);
                        FenmevanClient.Login.Disconnect();
                        LoginScreen signIn = (LoginScreen)GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
                        signIn.Show();
                        break;
                    }
                case MsgType.AccountAlreadyExists:
                case MsgType.EmailChanged:
                case MsgType.PasswordChanged:
                case MsgType.PasswordChangedFailed:
                    {
                        await GuiSystem.ShowDialog(DbManager.FindMessage(sMsg.ToString()), DialogType.OK);
                        AccountScreen dlg = (AccountScreen)GuiSystem.Screens.GetScreen(ScreenIndex.AccountScreen.ToString());
                        // Only a successful email or password change notifies the account screen
                        // of an update. The other three kinds cancel it, and the null-conditional
                        // skips the call when that screen is not registered.
                        if (sMsg == MsgType.EmailChanged)
                            dlg?.OnEmailUpdated();
                        else if (sMsg == MsgType.PasswordChanged)
                            dlg?.OnPasswordUpdated();
                        else
                            dlg?.OnCancel();
                        break;
                    }
                case MsgType.CannotCreateCharacter:
                case MsgType.CannotDeleteCharacter1:
                    {
                        await GuiSystem.ShowDialog(DbManager.FindMessage(sMsg.ToString()), DialogType.OK);
                        SelectCharacterScreen heroScreen = (SelectCharacterScreen)GuiSystem.Screens.GetScreen(ScreenIndex.CharacterSelectionScreen.ToString());
                        // After a failed create or delete, the user is sent back to hero creation.
                        heroScreen?.CreateHero();
                        break;
                    }
                case MsgType.NameAlreadyExists:
                    {
                        DialogResult result = await GuiSystem.ShowDialog(DbManager.FindMessage(sMsg.ToString()), DialogType.OK);
                        // Hero creation reopens only when the dialog result is OK.
                        if (result == DialogResult.OK)
                        {
                            SelectCharacterScreen selectCharScreen = (SelectCharacterScreen)GuiSystem.Screens.GetScreen(ScreenIndex.CharacterSelectionScreen.ToString());
                            selectCharScreen?.CreateHero();
                        }
                        break;
                    }
                default:
                    {
                        await GuiSystem.ShowDialog(DbManager.FindMessage(sMsg.ToString()), DialogType.OK);
                        break;
                    }
            }
        }
        [PacketHandler((int)Opcodes.SP_VERSION_RESPONSE)]
        public void SP_VERSION_RESPONSE(FenmevanClient client, Packet packet)
        {
            bool ok = packet.GetBool();

            // The server's yes/no answer is passed straight to the sign-in screen, which decides
            // what to do next.
            LoginScreen screen = (LoginScreen)GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
            screen.VersionOk(ok);
        }
        [PacketHandler((int)Opcodes.SP_UPDATE_FILES)]

        public void SP_UPDATE_FILES(FenmevanClient client, Packet packet)
        {
            byte type = packet.GetByte();//0-không cần update, 1-phần cuối, 2-file tiếp theo, 3-file cuối
            // A type of 0 carries no file. The sign-in screen is told updates are done and nothing
            // more is read.
            if (type == 0)
            {
                LoginScreen screen = (LoginScreen)GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
                screen.UpdatesOK();
                return;
            }
            Const.DatabaseFileTypes fileType = (Const.DatabaseFileTypes)packet.GetByte();

            // The file body is zlib-compressed into an inner packet. The leading short is read so
            // the following string read starts after it.
            Packet zipPacket = packet.GetZlib();
            short length = zipPacket.GetShort();
            string content = zipPacket.GetString();

            // Files from this packet are saved under the configured language. Any type other than
            // 0 or 1 just stores the file and waits for the next packet.
            DbManager.WriteFile(fileType, content, GameConfig.Language);
            if (type == 1)
            {
                LoginScreen screen = (LoginScreen)GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
                screen.UpdatesOK();

            }


        }
        [PacketHandler((int)Opcodes.SP_RETURN_LANGUAGE)]
        public void SP_RETURN_LANGUAGE(FenmevanClient client, Packet packet)
        {
            Const.Languages currentLang = (Const.Languages)packet.GetByte();//current language
            byte index = packet.GetByte();//1-last

            // The first packet of a language download opens a progress dialog and hides the active
            // screen, which is kept as the dialog's return screen. Later packets only advance the
            // bar.
            Screen dialog = GuiSystem.Screens.GetScreen("ProgressDialog");
            if (dialog == null)
            {
                ProgressDialog progressDialog = new ProgressDialog(DbManager.FindMessage("DownloadingData"));
                progressDialog.ReturnScreen = GuiSystem.ActiveScreen;
                GuiSystem.ActiveScreen.Hide();
                GuiSystem.Screens.Add(progressDialog);
                progressDialog.Show();
            }
            else
            {
                ProgressDialog progressDialog = dialog as ProgressDialog;
                // The index counts down toward 1, so progress is (9 - index) / 8. For example,
                // index 8 gives 0.125 and index 1 gives 1.0.
                float num = 9 - index;
                progressDialog.UpdateProgress(num / 8);
            }

            Const.DatabaseFileTypes fileType = (Const.DatabaseFileTypes)packet.GetByte();

            Packet zipPacket = packet.GetZlib();
            short length = zipPacket.GetShort();
            string content = zipPacket.GetString();



            // Files are stored under the language named in the packet, not the configured one.
            DbManager.WriteFile(fileType, content, currentLang);
            // The download only finishes when index 1 arrives after the dialog already existed.
            // The dialog is then hidden and the sign-in screen is switched to the new language.
            if (index == 1 && dialog != null)
            {
                dialog.Hide();
                LoginScreen screen = (LoginScreen)GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
                screen.OnChangeLanguage(currentLang);
                screen.Show();

            }


        }
        [PacketHandler((int)Opcodes.SP_LOGINOK)]
        public void SP_LOGINOK(FenmevanClient client, Packet packet)
        {
            // Earlier account state is cleared first, so nothing from a previous login survives.
            // The reads below must follow the packet layout exactly: id, name of up to 64,
            // verified flag, authority, client id, 16-byte key, session key, then a seconds value
            // turned into server time.
            Account.Instance.Reset();

            Account.Instance.Id = packet.GetLong();
            Account.Instance.Name = packet.GetString(64);
            Account.Instance.Verified = packet.GetBool();
            Account.Instance.Authority = packet.GetByte();
            Account.Instance.ClientId = packet.GetInt();
            Account.Instance.PublicKey = packet.GetBin(16);
            Account.Instance.SessionKey = packet.GetLong();
            Account.Instance.ServerTime = ((int)packet.GetInt()).ToDateTime();

            // The remaining bytes are read as the account's record. After that, the character list
            // is requested, which SP_CHARACTER_LIST handles.
            CharacterHelper.GetRapSheet(Account.Instance, packet);

            Send.CP_GET_CHARACTER_LIST();
        }

        [PacketHandler((int)Opcodes.SS_ACCOUNTCREATEOK)]
        public void SS_ACCOUNTCREATEOK(FenmevanClient client, Packet packet)
        {

            LoginScreen signIn = (LoginScreen)GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
            signIn.ConnectionOpened();
        }

        [PacketHandler((int)Opcodes.SP_CHARACTER_LIST)]
        public void SP_CHARACTER_LIST(FenmevanClient client, Packet packet)
        {

            // CharacterHelper needs the game before it can build Player objects from the packet.
            CharacterHelper.Game = Game;
            var characters = CharacterHelper.GetCharacters(packet);
            Account.Instance.ResetCharacters();
            foreach (var c in characters)
                Account.Instance.CreateCharacter(c);

            // With no characters, or when the account is switching characters, a new selection
            // screen is created and shown instead of entering the game.
            if (Account.Instance.CharacterCount == 0 || Account.Instance.SwitchCharacter)
            {
                GuiSystem.ActiveScreen.Hide();
                SelectCharacterScreen selectCharacterScreen = (SelectCharacterScreen)GuiSystem.Screens.GetScreen(ScreenIndex.CharacterSelectionScreen.ToString());
                SelectCharacterScreen screen = new SelectCharacterScreen(Game);
                GuiSystem.Screens.Add(screen);
                screen.Show();
            }
            else
            {
                DateTime latest = DateTime.MinValue;
                Player lastUsed = characters[0];
                // The scan runs from the last character to the first and uses >=, so a tie in
                // LastPlayed goes to the lowest index. For example, equal times at 0 and 2 select
                // character 0.
                for (int i = characters.Length - 1; i >= 0; i--)
                    if (characters[i].LastPlayed >= latest)
                    {
                        latest = characters[i].LastPlayed;
                        lastUsed = characters[i];
                    }
                GuiSystem.ActiveScreen.Hide();
                Account.Instance.Player = lastUsed;
                HomeScreen screen = new HomeScreen((FenmevanGame)Game);
                GuiSystem.Screens.Add(screen);
                screen.Show();
            }
        }
        [PacketHandler((int)Opcodes.SP_NEW_HERO)]
        public void SP_NEW_HERO(FenmevanClient client, Packet packet)
        {
            // Only the appearance data arrives here. The new hero is added to the account, and the
            // full character is requested by its index.
            Player player = new Player(Game, true);
            CharacterHelper.GetCharacterAppearances(packet, player);
            Account.Instance.CreateCharacter(player);
            GuiSystem.ActiveScreen.Hide();

            Send.CP_GET_CHARACTER(player.Index);
        }
        [PacketHandler((int)Opcodes.SP_SERVER_ENTRY)]
        public void SP_SERVER_ENTRY(FenmevanClient client, Packet packet)
        {
            string GatewayIP = ((int)packet.GetInt()).ToIpAddress();
            string ChatIP = ((int)packet.GetInt()).ToIpAddress();
            // The ports are stored on the channel and chat clients before the login connection is
            // closed. Both connections are then opened on a background task, so this handler
            // returns without waiting for them.
            int GatewayPort = packet.GetShort();
            int ChatPort = packet.GetShort();
            FenmevanClient.Channel.Port = GatewayPort;
            FenmevanClient.Chat.Port = ChatPort;
            FenmevanClient.Login.Disconnect();
            Task.Run(() =>
            {
                FenmevanClient.Channel.Connect(GameConfig.IPAddress, FenmevanClient.Channel.Port);
                FenmevanClient.Chat.Connect(GameConfig.IPAddress, FenmevanClient.Chat.Port);
            });


        }


        [PacketHandler((int)Opcodes.SP_NAMELOCK)]
        public async void SP_NAMELOCK(FenmevanClient client, Packet packet)
        {
            byte index = packet.GetByte();
            // The retry flag picks the prompt: a retry shows the name-taken text, otherwise the
            // change-name text.
            bool retry = packet.GetBool();
            string newName = Account.Instance.GetCharacterByIndex(index).Name;
            if (retry)
                newName = await GuiSystem.ShowInputDialog(Game, DbManager.FindMessage("NameAlreadyExists"));
            else
                newName = await GuiSystem.ShowInputDialog(Game, DbManager.FindMessage("ChangeHeroName"));

            Player hero = Account.Instance.GetCharacterByIndex(index);

            // After the user enters a name, the sign-in screen is shown and the rename request is
            // sent for the same character index.
            Screen loginscreen = GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
            loginscreen.Show();
            Send.CP_CHANGE_HERO_NAME(index, newName);

        }

        [PacketHandler((int)Opcodes.SP_LOGOUT)]
        public void SP_LOGOUT(FenmevanClient client, Packet packet)
        {
            // The login connection is closed before the sign-in screen is shown again.
            FenmevanClient.Login.Disconnect();
            Screen loginscreen = GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
            loginscreen.Show();
        }
    }
}
