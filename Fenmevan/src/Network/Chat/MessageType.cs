/*
 * Message kinds use values 1–5 and 10–12, leaving 0 and 6–9 without names.
 */
namespace Fenmevan.Network.Chat
{
    public enum MessageType
    {
        Warning = 1,
        Threat = 2,
        Broadcast = 3,
        Notice = 4,
        Info = 5,
        Chat = 10,
        Whisper = 11,
        Command = 12
    }
}
