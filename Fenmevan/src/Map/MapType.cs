/*
 * Four map kinds; normal comes first and is the default value.
 */
namespace Fenmevan.Map
{
    public enum MapType
    {
        normal,
        pvp,
        boss,
        pvpArena
    }
}
