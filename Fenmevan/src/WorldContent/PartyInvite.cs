/*
 * Name and remaining milliseconds of a party invite, counted down by Party.
 */
namespace Fenmevan.WorldContent
{
    public class PartyInvite
    {
        public string Name { get; set; }
        public int Time { get; set; }
    }
}
