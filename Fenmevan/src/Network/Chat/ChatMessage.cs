/*
 * Holds one chat line with its type, target user and room, and maps each message type to the color
 * it is drawn in. New messages default to the Chat type, and the parameterless constructor also
 * starts with empty text.
 */
using Microsoft.Xna.Framework;

namespace Fenmevan.Network.Chat
{
    public class ChatMessage
    {
        public string MessageText { get; set; }

        public MessageType MessageType { get; set; }

        public string ToUser { get; set; }

        /// <summary>
        /// ChatCommandHelper passes -1 here for lines it shows only locally.
        /// </summary>
        public int ChatRoom { get; set; }

        public ChatMessage()
        {
            MessageType = MessageType.Chat;
            MessageText = "";
        }

        public ChatMessage(string messageText, int room)
        {
            ChatRoom = room;
            MessageType = MessageType.Chat;
            MessageText = messageText;
        }

        public ChatMessage(string messageText, MessageType messageType, int room)
        {
            ChatRoom = room;
            MessageType = messageType;
            MessageText = messageText;
        }
    }

    public class MessageTextColor
    {
        public static Color GetColor(MessageType messageTextStyle)
        {
            switch (messageTextStyle)
            {
                case MessageType.Chat:
                    return Color.Snow;
                case MessageType.Broadcast:
                    return Color.IndianRed;
                case MessageType.Whisper:
                    return Color.Cyan;
                case MessageType.Notice:
                    return Color.Yellow;
                case MessageType.Info:
                    return Color.LimeGreen;
                case MessageType.Warning:
                    return Color.OrangeRed;
                case MessageType.Threat:
                    return Color.Red;
                // Command and any type without its own case are drawn white.
                case MessageType.Command:
                    return Color.White;
                default:
                    return Color.White;
            }
        }
    }
}
