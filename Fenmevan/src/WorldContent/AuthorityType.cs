namespace Fenmevan.WorldContent
{
    /// <summary>
    /// Account.Authority levels the code names; lower is more staff power (0 and 1 are shown as
    /// DEV and GM, 10 is a player). The code also tests these levels as plain numbers, for example
    /// Authority &lt; 2 for the GM powers and Authority &lt; 3 || Authority == 4 for moderation.
    /// </summary>
    public static class AuthorityType
    {
        /// <summary>
        /// Promoting others stays with the levels below it, the same &lt; 2 as the other GM powers.
        /// </summary>
        public const byte BuildMaster = 2;
        public const byte Moderator = 3;
        public const byte Bot = 4;
    }
}
