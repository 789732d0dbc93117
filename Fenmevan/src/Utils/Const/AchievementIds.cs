/*
 * Gives each achievement a fixed short identifier, numbered in a gapless sequence from 0 to 39.
 * The groups are separated only by blank lines. Because the members are const, any code that uses
 * one compiles the number itself into its own output.
 */
namespace Fenmevan.Utils.Const
{
  public class AchievementIds
  {
    public const short BabySteps = 0;
    public const short KnowTheRopes = 1;
    public const short ExpertPlayer = 2;
    public const short SeasonedPro = 3;
    public const short CrowKiller = 4;
    public const short AurumHoarder = 5;
    public const short BossSlayer = 6;
    public const short MonsterSlayer = 7;
    public const short DeathIsYourFriend = 8;
    public const short CrossfireDuel = 9;
    public const short SoulEater = 10;
    public const short JailBird = 11;
    public const short ManaBinge = 12;
    public const short MedicBinge = 13;
    public const short GoodyTwoShoes = 14;
    public const short HideAndSeek = 15;
    public const short EMTCertificate = 16;
    public const short FishLungs = 17;
    public const short RegularCustomer = 18;
    public const short HealthyDiet = 19;
    public const short FenmevanForever = 20;
    public const short FriendlyParty = 21;
    public const short Explorer = 22;
    public const short RoadToCivilization = 23;
    public const short GlobalMerchant = 24;
    public const short GlobeTrotter = 25;
    public const short FriendlyGuy = 26;
    public const short HeroOfTheDay = 27;
    public const short WitnessTheCataclysm = 28;
    public const short DiscoverTheCommunity = 29;
    public const short LegendaryHero = 30;

    /// <summary>
    /// The second group carries on the same sequence at 31 rather than starting a new range, so
    /// every id stays unique across the whole class.
    /// </summary>
    public const short UltimateBattle = 31;
    public const short NarrowEscape = 32;
    public const short ConditionKill = 33;
    public const short RiseAgain = 34;
    public const short DefyYourMaker = 35;

    /// <summary>
    /// The last group, 36 to 39, ends the sequence; a new achievement would take the next free
    /// number, 40.
    /// </summary>
    public const short RealmHero = 36;
    public const short RealmTanker = 37;
    public const short RealmDPS = 38;
    public const short RealmSupport = 39;

  }
}
