/*
 * Connects network client events and incoming packets to the game's screens and state. Initialize
 * must run first: it builds the login, channel and chat handlers, registers their methods, gives
 * the game to Send, and stores the game and GUI that every other method uses. Handle passes each
 * packet to the handler for its client's connection type. Connection events such as errors, server
 * loss, inactivity and channel closing show dialogs or change screens, and most of them end in
 * ResetGame. _inactiveStatus links Inactivity and ConnectionStateChanged, so a channel that closes
 * while the inactivity dialog is open does not reset the game a second time.
 */
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Entities;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Map;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System.Linq;
using System.Threading;
using static Fenmevan.Network.FenmevanClient;

namespace Fenmevan.Network
{
    public class PacketManager
    {
        LoginHandler _loginHandler;
        ChannelHandler _channelHandler;
        ChatHandler _chatHandler;
        /// <summary>
        /// True while the inactivity dialog is waiting. It stops Inactivity from running again and
        /// stops the channel-close reset.
        /// </summary>
        bool _inactiveStatus;
        public GuiSystem GuiSystem { get; set; }
        public Microsoft.Xna.Framework.Game Game { get; set; }

        /// <summary>
        /// Serializes the screen and renderer changes made by Inactivity and by the channel-open
        /// path.
        /// </summary>
        private readonly object _lock = new object();

        public PacketManager()
        {

        }


        /// <summary>
        /// The handlers are registered before Game and GuiSystem are set. Until this runs,
        /// GuiSystem is null and ResetGame returns at once.
        /// </summary>
        public void Initialize(Microsoft.Xna.Framework.Game game, GuiSystem guiSystem)
        {
            _loginHandler = new LoginHandler(game, guiSystem);
            _channelHandler = new ChannelHandler(game, guiSystem);
            _chatHandler = new ChatHandler(game, guiSystem);

            Send.Game = game;

            _loginHandler.RegisterMethods();
            _channelHandler.RegisterMethods();
            _chatHandler.RegisterMethods();

            Game = game;
            GuiSystem = guiSystem;
        }

        /// <summary>
        /// Disconnects first. Only login and channel clients, and only when the sign-in screen is
        /// not already active, show the message or reset. Any exception raised here is swallowed.
        /// Because this is async void, callers cannot await it.
        /// </summary>
        public async void Exception(FenmevanClient client, System.Exception ex, bool show)
        {
            client.Disconnect();

            try
            {
                if ((client.ConnectionType == ClientType.Channel || client.ConnectionType == ClientType.Login) && GuiSystem.ActiveScreen.Name != ScreenIndex.SignInScreen.ToString())
                {
                    if (show)
                    {
                        var result = await GuiSystem.ShowDialog(ex.Message, DialogType.OK);

                        if (result == DialogResult.OK)
                            ResetGame();
                    }
                    else
                    {
                        ResetGame();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Shows the cannot-connect message and then returns to sign-in. It does not reset the
        /// game, account or renderers.
        /// </summary>
        public async void ServerDown(FenmevanClient client)
        {
            if (client.ConnectionType == ClientType.Login || client.ConnectionType == ClientType.Channel)
            {
                var result = await GuiSystem.ShowDialog(DbManager.FindMessage("CannotConnect"), DialogType.OK);

                if (result == DialogResult.OK)
                {
                    var signIn = (LoginScreen)GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());

                    signIn.Show();
                }
            }
        }

        public async void Inactivity(FenmevanClient client)
        {
            // An inactivity event that arrives while the dialog is open is dropped.
            if (_inactiveStatus) return;


            if (client.ConnectionType == ClientType.Channel || client.ConnectionType == ClientType.Login)
            {
                _inactiveStatus = true;
                var result = await GuiSystem.ShowDialog(DbManager.FindMessage("Inactivity"), DialogType.OK);

                if (result == DialogResult.OK)
                {
                    lock (_lock)
                    {
                        var signIn = (LoginScreen)GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
                        signIn.Show();

                        var mapRenderer = Game.Services.GetService<MapRenderer>();
                        // Does the same teardown as ResetGame, but inside the lock. Unlike
                        // ResetGame, it leaves the Account reset and the channel ResetSeet call
                        // out.
                        mapRenderer.LoadContent(13, Game);

                        var entityRenderer = Game.Services.GetService<EntityRenderer>();
                        entityRenderer.DestroyAll();

                        Account.Instance.Player = null;

                        var game = (FenmevanGame)Game;
                        game.Reset();
                    }
                }

                // Cleared whether the dialog returned OK or not.
                _inactiveStatus = false;
            }
        }

        public void ConnectionStateChanged(FenmevanClient client, bool isOpen)
        {
            if (client.ConnectionType == ClientType.Login)
            {
                if (isOpen)
                {
                    var screen = (LoginScreen)GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());
                    screen.ConnectionOpened();
                }
                else
                {
                    var screen = (LoginScreen)GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());

                    // Every screen is force-closed before sign-in is shown again.
                    foreach (Screen control in GuiSystem.Screens)
                        control.ForceClose();

                    screen.Show();
                }
            }
            else if (client.ConnectionType == ClientType.Chat)
            {
                if (isOpen) Send.CP_CHAT_CONNECT();
            }
            else if (client.ConnectionType == ClientType.Channel)
            {
                // An open channel with an empty account name falls through to the else branch, so
                // it resets the game just as a close would.
                if (isOpen && !string.IsNullOrEmpty(Account.Instance.Name))
                {
                    lock (_lock)
                    {
                        // Loops over a ToList copy, hiding every visible screen except the main
                        // screen, and then sends the channel connect packet.
                        foreach (Screen control in GuiSystem.Screens.ToList())
                            if (control.IsVisible && control.Name != ScreenIndex.MainScreen.ToString())
                                control.Hide();

                        Send.CP_CHANNEL_CONNECT();
                    }
                }
                else
                {
                    // A close that happens during the inactivity dialog is left to Inactivity to
                    // handle.
                    if (_inactiveStatus) return;

                    ResetGame();
                }
            }
        }

        /// <summary>
        /// Order matters. SwitchCharacter is read before Account.Instance.Reset runs. When
        /// SwitchCharacter is set, the sign-in screen stays hidden, while the screens, map,
        /// entities, game and account are still cleared.
        /// </summary>
        public void ResetGame()
        {
            if (GuiSystem == null) return;

            var signIn = (LoginScreen)GuiSystem.Screens.GetScreen(ScreenIndex.SignInScreen.ToString());

            foreach (Screen control in GuiSystem.Screens)
                control.ForceClose();

            var mapRenderer = Game.Services.GetService<MapRenderer>();
            mapRenderer.LoadContent(13, Game);

            var entityRenderer = Game.Services.GetService<EntityRenderer>();
            entityRenderer.DestroyAll();
            // Blocks the calling thread for 50 ms.
            Thread.Sleep(50);

            Account.Instance.Player = null;
            if(!Account.Instance.SwitchCharacter)
                signIn.Show();

            var game = (FenmevanGame)Game;
            game.Reset();

            Account.Instance.Reset();


            FenmevanClient.Channel.ResetSeet();
        }

        /// <summary>
        /// Packets from a connection type that is not listed are ignored.
        /// </summary>
        internal void Handle(FenmevanClient client, Packet packet)
        {
            switch (client.ConnectionType)
            {
                case ClientType.Login:
                    _loginHandler.Handle(client, packet);
                    break;
                case ClientType.Chat:
                    _chatHandler.Handle(client, packet);
                    break;
                case ClientType.Channel:
                    _channelHandler.Handle(client, packet);
                    break;
            }
        }
    }
}
