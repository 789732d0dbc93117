namespace Fenmevan.Network
{
    /// <summary>
    /// One leaderboard row from SP_LB: the hero, its level and the ranked value.
    /// </summary>
    public class LeaderBoardPlayer
    {
        public string Name { get; set; }
        public short Level { get; set; }
        public long Value { get; set; }
    }
}
