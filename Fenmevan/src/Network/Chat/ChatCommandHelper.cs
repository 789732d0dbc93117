/*
 * Turns slash commands typed into chat into network packets or local UI actions. ParseChatMessage
 * looks the first word up in the database command table and checks the account's authority against
 * it. It then either writes a command-specific payload into a packet with the command's opcode or,
 * when no arguments follow, runs a local action or sends the bare opcode. Most commands go to the
 * channel connection, broadcast and time go to the chat connection, and hide goes to both. The
 * help, quest, unknown-command and abuse dialogs reach the GUI through the static Game's GuiSystem
 * service, so Game must be set before any of them run.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using Fenmevan.Database;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.Linq;
using Fenmevan.Utils.Const;

namespace Fenmevan.Network.Chat
{
    public class ChatCommandHelper
    {
        /// <summary>
        /// Must be set before parsing, because every GUI helper here reads the GuiSystem service
        /// from it.
        /// </summary>
        public static Game Game { get; set; }

        public static void ParseChatMessage(ChatMessage message, string name)
        {
            // Splits on single spaces, so two spaces in a row yield an empty argument. The first
            // word, including its slash, is the command key.
            string[] parm = message.MessageText.Split(' ');
            string cmd = parm[0];
            string playerName = "";
            ChatCommands c = DbManager.ChatCommands.Where(f => f.command == cmd).FirstOrDefault();
            // Lower authority numbers carry more rights: an account passes when its authority is
            // at or below the command's. Unknown commands and denied ones get the same
            // unknown-command message.
            if (c != null && Account.Instance.Authority <= c.authority)
            {
                // Any argument routes to the switch below, and a command without arguments falls
                // to the local actions after it, so /help with an argument counts as unknown.
                if (parm.Length > 1)
                {
                    Packet p = new Packet(c.Op);
                    switch (cmd)
                    {
                        case ("/broadcast"):
                            p.PutString(name, 12);
                            p.PutInt(0);
                            p.PutByte((byte)message.MessageType);
                            if (message.MessageText.Length > 255)//Chat packet needs to be curtailed.
                                message.MessageText = message.MessageText.Substring(0, 255);
                            // The length byte is the only size marker, which is why the text is
                            // cut to 255 first. The text sent still starts with the /broadcast
                            // word, and the cut also changes the caller's message object.
                            p.PutByte((byte)message.MessageText.Length);
                            p.PutString(message.MessageText);
                            FenmevanClient.Chat.SendPacket(p);
                            break;
                        case ("/find"):
                        case ("/abuse"):
                        case ("/warptome"):
                        case ("/warpmeto"):
                        case ("/kick"):
                            // Everything after the command is the name, so names with spaces work:
                            // /kick Ann Lee sends Ann Lee. Replace removes every copy of the
                            // command text, not just the leading one.
                            playerName = message.MessageText.Replace(cmd, "").Trim();
                            p.PutString(playerName, 12);
                            FenmevanClient.Channel.SendPacket(p);
                            break;
                        case ("/dkick"):
                            playerName = message.MessageText.Replace(cmd, "").Trim();
                            p.PutString(playerName, 12);
                            FenmevanClient.Channel.SendPacket(p);
                            break;
                        case ("/warp"):
                            string rest = message.MessageText.Replace("/warp", "").Trim();
                            int mapId = -1;
                            string[] x = rest.Split(' ');
                            if (x.Length >= 1)
                            {
                                byte xPos = 0;
                                byte yPos = 0;
                                // Coordinates are read only when there are three or more words. A
                                // coordinate that is not a byte stays 0, so /warp 12 sends map 12
                                // at 0,0.
                                if (x.Length > 2)
                                {
                                    byte.TryParse(x[1], out xPos);
                                    byte.TryParse(x[2], out yPos);
                                }
                                if (int.TryParse(x[0], out mapId))
                                {
                                    p.PutInt(mapId);
                                    p.PutByte(xPos);
                                    p.PutByte(yPos);
                                    FenmevanClient.Channel.SendPacket(p);
                                }
                                else
                                {
                                    // A first word that is not a number switches to warping by
                                    // name, with a new packet and opcode. With one or two words
                                    // the whole rest is the name, e.g. /warp old town.
                                    p = new Packet((short)ClientPackets.CP_CHANNEL_WARP_VIA_NAME);
                                    // When coordinates are given, only the first word is sent as
                                    // the name, so "/warp town 5 6" sends the name "town" with
                                    // x=5 and y=6.
                                    p.PutString(x.Length > 2 ? x[0] : rest, 12);
                                    p.PutByte(xPos);
                                    p.PutByte(yPos);
                                    FenmevanClient.Channel.SendPacket(p);
                                }
                            }
                            break;
                        case ("/spawn"):
                            // The whole rest is the mob name, spaces included.
                            string mobName = message.MessageText.Replace("/spawn", "").Trim();
                            p.PutString(mobName, 12);
                            FenmevanClient.Channel.SendPacket(p);
                            break;
                        case ("/promote"):
                            if (parm.Length == 3)
                            {
                                // A non-numeric value or one outside 0-255 shows the
                                // unknown-command message.
                                byte rank;
                                if (!byte.TryParse(parm[2], out rank))
                                {
                                    UnknownCommand(); return;
                                }
                                // Names arrive as one word with @ standing for a space, so Ann@Lee
                                // becomes Ann Lee. Any other word count sends nothing and shows no
                                // message.
                                p.PutString(parm[1].Replace("@", " "), 12);
                                p.PutByte(rank);
                                FenmevanClient.Channel.SendPacket(p);
                            }
                            break;
                        case ("/bot"):
                            // Needs exactly one argument, otherwise nothing is sent and no message
                            // is shown.
                            if (parm.Length == 2)
                            {
                                p.PutString(parm[1].Replace("@", " "), 12);
                                FenmevanClient.Channel.SendPacket(p);
                            }
                            break;
                        case ("/give"):
                            if (parm.Length >= 3)
                            {
                                string[] s = message.MessageText.Replace("/give", "").Trim().Split(' ');
                                playerName = s[0].Replace("@", " ");
                                short itemId;
                                // An id that does not parse becomes 0.
                                short.TryParse(s[1], out itemId);
                                ItemData data = DbManager.FindItem(itemId);
                                // Only ids above 2000 must exist in the item table. Lower ids are
                                // sent even when the lookup fails.
                                if (data == null && itemId > 2000)
                                {
                                    UnknownCommand(); return;
                                }
                                int quantity = 1;
                                if (s.Length > 2)
                                    int.TryParse(s[2], out quantity);
                                p.PutString(playerName, 12);
                                p.PutShort(itemId);
                                p.PutInt(quantity);
                                FenmevanClient.Channel.SendPacket(p);
                            }
                            break;
                        case ("/level"):
                            if (parm.Length >= 3)
                            {
                                string[] s = message.MessageText.Replace("/level", "").Trim().Split(' ');
                                // Here _ stands for a space in the name, not @, as in /level
                                // Ann_Lee 50.
                                playerName = s[0].Replace("_", " ");
                                string levelS = s[1].Trim();
                                short level;
                                if (short.TryParse(levelS, out level))
                                {
                                    p.PutString(playerName, 12);
                                    p.PutShort(level);
                                    FenmevanClient.Channel.SendPacket(p);
                                }
                                else
                                    UnknownCommand();
                            }
                            else
                            {
                                // With one argument the level applies to the player's own
                                // character, as in /level 50.
                                string levelS = message.MessageText.Replace("/level", "").Trim();
                                short level;
                                if (short.TryParse(levelS, out level))
                                {
                                    p.PutString(Account.Instance.Player.Name, 12);
                                    p.PutShort(level);
                                    FenmevanClient.Channel.SendPacket(p);
                                }
                                else
                                    UnknownCommand();
                            }
                            break;
                        case ("/hide"):
                            string hide = message.MessageText.Replace("/hide", "").Trim().ToLower();
                            // Accepts t or f in any case and sends the same packet on both
                            // connections.
                            if (hide == "t")
                            {
                                p.PutByte(true);
                                FenmevanClient.Channel.SendPacket(p);
                                FenmevanClient.Chat.SendPacket(p);
                            }
                            else if (hide == "f")
                            {
                                p.PutByte(false);
                                FenmevanClient.Channel.SendPacket(p);
                                FenmevanClient.Chat.SendPacket(p);
                            }
                            else
                                UnknownCommand();

                            break;
                        case ("/buynum"):
                            string number = message.MessageText.Replace("/buynum", "").Trim().ToLower();
                            // Written lowercased and without a fixed length.
                            p.PutString(number);
                            FenmevanClient.Channel.SendPacket(p);
                            break;
                        case ("/pvp"):
                            if (parm.Length == 3)
                            {
                                // Needs exactly two arguments. A pvp id that does not parse
                                // becomes 0.
                                string[] s = message.MessageText.Replace("/pvp", "").Trim().Split(' ');
                                playerName = s[0].Replace("@", " ");
                                int pvpId;
                                int.TryParse(s[1], out pvpId);
                                p.PutString(playerName, 12);
                                p.PutShort(pvpId);
                                FenmevanClient.Channel.SendPacket(p);
                            }
                            break;
                        default:
                            UnknownCommand();
                            break;
                    }
                }
                else if (c.command == "/help") ShowHelp();
                else if (c.command == "/quest") ShowQuest();
                else if (c.command == "/time")
                {
                    // /time without arguments sends the chat screen's active room on the chat
                    // connection.
                    GuiSystem guiSystem = Game.Services.GetService<GuiSystem>();
                    ChatScreen cs = (ChatScreen)guiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
                    Packet p = new Packet(c.Op);
                    p.PutInt(cs.ActiveRoom);
                    FenmevanClient.Chat.SendPacket(p);
                }
                else
                {
                    // Any other argument-free command sends just its opcode on the channel
                    // connection.
                    Packet p = new Packet(c.Op);
                    FenmevanClient.Channel.SendPacket(p);
                }
            }
            else
                UnknownCommand();
        }

        private static void ShowHelp()
        {
            GuiSystem guiSystem = Game.Services.GetService<GuiSystem>();
            ChatScreen cs = (ChatScreen)guiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            // Lists commands whose authority equals the account's exactly, plus the level-10 ones
            // for accounts below 10. Each line goes into the chat screen as a Command message with
            // room -1.
            var commands = DbManager.ChatCommands.ToList().Where(f => f.authority == Account.Instance.Authority).ToList();
            if (Account.Instance.Authority < 10)
                commands.AddRange(DbManager.ChatCommands.ToList().Where(f => f.authority == 10));
            foreach (ChatCommands com in commands)
                cs.OnMessageReceived("", new ChatMessage(com.display + "  :  " + com.description, MessageType.Command, -1));
        }

        /// <summary>
        /// Offers the Hero quest line: a player already on it gets a notice, anyone else gets a
        /// confirm dialog, and only OK sends the assignment. Because it is async void, the caller
        /// returns before the dialog closes.
        /// </summary>
        public async static void ShowQuest()
        {
            GuiSystem guiSystem = Game.Services.GetService<GuiSystem>();
            if (Account.Instance.Player.QuestLine == Const.QuestEnum.Hero)
                await guiSystem.ShowDialog(DbManager.FindMessage("AlreadyHasQuest"), DialogType.OK);
            else
            {
                DialogResult r = await guiSystem.ShowDialog(DbManager.FindMessage("ChangeQuest"), DialogType.OK_Cancel);
                if (r == DialogResult.OK)
                    CharacterSend.CP_ASSIGN_QUEST(Const.QuestEnum.Hero);
            }
        }

        private static void UnknownCommand()
        {
            GuiSystem guiSystem = Game.Services.GetService<GuiSystem>();
            ChatScreen chatScreen = (ChatScreen)guiSystem.Screens.GetScreen(ScreenIndex.ChatScreen.ToString());
            // Shows the database message keyed UnknownCommand in the chat screen as a Command
            // line.
            chatScreen.OnMessageReceived("", new ChatMessage(DbManager.FindMessage("UnknownCommand"), MessageType.Command, -1));
        }

        private async static System.Threading.Tasks.Task<Infraction> GetOffense(string player)
        {
            GuiSystem guiSystem = Game.Services.GetService<GuiSystem>();
            AbuseDialog offenseDlg = new AbuseDialog(Game, player);
            // The current screen is hidden and stored in the dialog's ReturnScreen.
            offenseDlg.ReturnScreen = guiSystem.ActiveScreen;
            guiSystem.ActiveScreen.Hide();
            guiSystem.Screens.Add(offenseDlg);
            // Swearing is the result when the dialog is cancelled. Any other result takes the
            // offense chosen in the dialog.
            Infraction offense = Infraction.Swearing;
            DialogResult result = await offenseDlg.ShowDialog();
            if (result != DialogResult.Cancel)
                offense = offenseDlg.Offense;
            return offense;
        }
    }
}
