namespace Fenmevan.WorldContent
{
    /// <summary>
    /// An XP or loot rate event announced by SP_WORLDFILE_UPDATED; Length is its remaining time in
    /// minutes.
    /// </summary>
    public class RealmEvent
    {
        public byte Rate { get; set; }
        public int Length { get; set; }

        public RealmEvent(byte rate, int length)
        {
            Rate = rate;
            Length = length;
        }
    }
}
