/*
 * Chat rooms are numbered 1 to 12, so no room has value 0, which is the enum's default.
 */
namespace Fenmevan.Network.Chat
{
    public enum ChatRooms
    {
        Local = 1,
        Private = 2,
        CM = 3,
        Audit = 4,
        Trade = 5,
        Help = 6,
        Party = 7,
        Global = 8,
        EN = 9,
        POR = 10,
        Admin = 11,
        GeneralGM = 12
    }
}
