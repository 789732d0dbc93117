namespace Fenmevan
{
    public static class Globals
    {
        /// <summary>
        /// Hero names travel as fixed 12-byte strings (GetString(12) / PutString(name, 12)).
        /// </summary>
        public const int CharacterMaxNameLength = 12;
    }
}
