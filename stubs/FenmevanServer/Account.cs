// Stand-in for the game's servers (not the real servers): account upkeep and languages. It answers password
// recovery, e-mail and password changes and the verification e-mail (it sends no mail: it prints what it would
// send), and sends the language packs the sign-in form downloads.
using Fenmevan.Network;
using Fenmevan.Utils.Const;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        /// <summary>
        /// The data files the client keeps a copy of per language (DbManager.ReloadFileList), with the file
        /// type each is sent as. A pack is these files, as Data/name-language.txt beside the program.
        /// </summary>
        static readonly (string Name, DatabaseFileTypes Type)[] PackFiles =
        {
            ("messages", DatabaseFileTypes.Messages),
            ("items", DatabaseFileTypes.Items),
            ("abilities", DatabaseFileTypes.Abilities),
            ("spells", DatabaseFileTypes.Spells),
            ("achievements", DatabaseFileTypes.Achievements),
            ("dialogues", DatabaseFileTypes.ClientDialogues),
            ("conditions", DatabaseFileTypes.Conditions),
        };

        /// <summary>
        /// Account requests come on the login connection, or in game on the channel one, where the account
        /// is the hero's.
        /// </summary>
        void OnAccount(Session session, Packet packet)
        {
            var account = session.Account ?? _accounts.Values.FirstOrDefault(a => a.Heroes.Contains(session.Hero));
            switch (packet.OpCode)
            {
                case Op.CP_RECOVER_PASSWORD:
                    {
                        string email = packet.GetString(56);
                        if (_accounts.TryGetValue(email, out var known))
                        {
                            Console.WriteLine("Mail to " + known.Email + ": your Fenmevan password is " + known.Password);
                            Message(session, MsgType.PasswordEmailSent);
                        }
                        else
                            Message(session, MsgType.AccountNotFound);
                        break;
                    }
                case Op.CP_UPDATE_EMAIL:
                    {
                        string email = packet.GetString(64);
                        if (_accounts.ContainsKey(email))
                        {
                            Message(session, MsgType.AccountAlreadyExists);
                            break;
                        }
                        _accounts.Remove(account.Email);
                        _accounts[account.Email = email] = account;
                        Message(session, MsgType.EmailChanged);
                        break;
                    }
                case Op.CP_UPDATE_PASSWORD:
                    account.Password = packet.GetString(64);
                    Message(session, MsgType.PasswordChanged);
                    break;
                case Op.CP_VERIFICATION_EMAIL:
                    Console.WriteLine("Mail to " + account.Email + ": a link that verifies your Fenmevan account");
                    Message(session, MsgType.EmailSent);
                    break;
                case Op.CP_GET_LANGUAGE:
                    {
                        // One file a packet, its index counting down to 1 on the last; each file zlib-packed
                        // as its length and its text. A language without a pack here gets the English files.
                        var language = (Languages)packet.GetByte();
                        for (int i = 0; i < PackFiles.Length; i++)
                        {
                            var file = Path.Combine(AppContext.BaseDirectory, "Data", PackFiles[i].Name + "-" + language + ".txt");
                            if (!File.Exists(file))
                                file = Path.Combine(AppContext.BaseDirectory, "Data", PackFiles[i].Name + "-en.txt");
                            var text = Encoding.UTF8.GetBytes(File.ReadAllText(file));
                            var zipped = new MemoryStream();
                            using (var zlib = new ZLibStream(zipped, CompressionLevel.Optimal))
                            {
                                zlib.Write(BitConverter.GetBytes((short)text.Length));
                                zlib.Write(text);
                                zlib.WriteByte(0);
                            }
                            var data = zipped.ToArray();
                            var type = PackFiles[i].Type;
                            int index = PackFiles.Length - i;
                            Send(session, Op.SP_RETURN_LANGUAGE, r =>
                            {
                                r.PutByte((byte)language);
                                r.PutByte((byte)index);
                                r.PutByte((byte)type);
                                r.PutInt(data.Length);
                                r.PutBin(data);
                            });
                        }
                        break;
                    }
            }
        }
    }
}
