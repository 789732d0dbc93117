/*
 * A plain record for one chat command: its text, display text, description, opcode and required
 * authority.
 */
namespace Fenmevan.WorldContent
{
    public class ChatCommands
    {
        public string command { get; set; }
        public string display { get; set; }
        public string description { get; set; }
        public short Op { get; set; }
        public int authority { get; set; }
    }
}
