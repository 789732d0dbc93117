// Stand-in for the game's servers (not the real servers): the chat beyond the main flow. It tells a room who
// comes and goes, keeps whisper rooms between two heroes and answers /time.
using Fenmevan.Network;
using System;
using System.Linq;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        /// <summary>
        /// A whisper room takes an id above 2020, which the client reads as private, and keeps it for the
        /// pair while both are in it. /time is answered as a command's answer in the room it was typed in.
        /// </summary>
        void OnChatRooms(Session session, Packet packet)
        {
            switch (packet.OpCode)
            {
                case Op.CP_PRIVATE_ROOM:
                    {
                        string name = packet.GetString(12);
                        var other = _sessions.FirstOrDefault(s => s.Name != null && string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                        if (other == null)
                        {
                            Send(session, Op.SS_MESSAGE, r => r.PutByte((byte)MsgType.PlayerNotOnline));
                            break;
                        }
                        int roomId = _rooms.FirstOrDefault(r => r.Key > 2020 && r.Value.Contains(session) && r.Value.Contains(other)).Key;
                        if (roomId == 0)
                        {
                            roomId = _rooms.Keys.Append(2020).Max() + 1;
                            Room(roomId).AddRange(new[] { session, other });
                            SendPrivateRoom(other, roomId);
                        }
                        SendPrivateRoom(session, roomId);
                        break;
                    }
                case Op.CP_PRIVATE_CHAT:
                    {
                        // Both hear the line: the sender sees its own only from this echo.
                        int roomId = packet.GetInt();
                        byte length = packet.GetByte();
                        string text = packet.GetString();
                        foreach (var member in Room(roomId))
                            Send(member, Op.SP_PRIVATE_CHAT, r =>
                            {
                                r.PutString(session.Name, 12);
                                r.PutInt(roomId);
                                r.PutByte(length);
                                r.PutString(text);
                            });
                        break;
                    }
                case Op.CP_TIME:
                    {
                        int roomId = packet.GetInt();
                        string text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        Send(session, Op.SP_CHAT, r =>
                        {
                            r.PutString("", 12);
                            r.PutInt(roomId);
                            // Type 12: a command's answer.
                            r.PutByte(12);
                            r.PutByte((byte)text.Length);
                            r.PutString(text);
                        });
                        break;
                    }
            }
        }

        void SendPrivateRoom(Session session, int roomId)
        {
            // Room type 2: private.
            Send(session, Op.SP_PRIVATE_ROOM_ID, r =>
            {
                r.PutInt(roomId);
                r.PutByte(2);
            });
        }

        /// <summary>
        /// Tells the others in the room that this chatter joined or left it (SP_PLAYER_JOINED_CHAT,
        /// SP_PLAYER_LEFT_CHAT), with the authority SP_ROOM_LIST gives it.
        /// </summary>
        void TellRoom(Session session, int roomId, short op)
        {
            foreach (var member in Room(roomId).Where(m => m != session))
                Send(member, op, r =>
                {
                    r.PutInt(roomId);
                    r.PutString(session.Name, 12);
                    r.PutByte(session.Authority);
                });
        }

        /// <summary>
        /// A chat connection closing: the others in each of its rooms get the connection change (their
        /// "left the chat" line) and the leave (their user list).
        /// </summary>
        void LeaveChat(Session session)
        {
            foreach (var room in _rooms.Where(r => r.Value.Contains(session)))
            {
                foreach (var member in room.Value.Where(m => m != session))
                    Send(member, Op.SP_PLAYER_CONN_CHANGED, r =>
                    {
                        r.PutInt(room.Key);
                        r.PutString(session.Name, 12);
                        r.PutByte(false);
                    });
                TellRoom(session, room.Key, Op.SP_PLAYER_LEFT_CHAT);
            }
        }
    }
}
