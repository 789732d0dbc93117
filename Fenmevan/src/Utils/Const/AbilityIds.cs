/*
 * Holds integer ability identifiers as compile-time constants grouped in numeric bands:
 * 10001–10061, 12001–12013, 8001–8009 plus 9025, and 5001–5026 under the monster heading. No value
 * repeats across the bands, so each number maps to at most one name. Because these are const
 * fields, every referencing assembly copies the number in when it is compiled, so changing a value
 * here only reaches consumers after they are rebuilt. The class is static, so it holds only these
 * constants and cannot be instantiated.
 */
namespace Fenmevan.Utils.Const
{
    public static class AbilityIds
    {
        /// <summary>
        /// The first band starts at 10001 and has holes: 10003, 10011 to 10015 and 10032 have no
        /// constant here, so a cast or lookup with those numbers finds no name.
        /// </summary>
        public const int HandCombat = 10001;
        public const int WandCaster = 10002;
        public const int LightArmor = 10004;
        public const int HeavyArmor = 10005;
        public const int Daggers = 10006;
        public const int Turbo = 10007;
        public const int TakeAim = 10008;
        public const int CleanupHitter = 10009;
        public const int Dodge = 10010;
        public const int MoreCrits = 10016;
        public const int BetterCrits = 10017;
        public const int LuckyDog = 10018;
        public const int Nerd = 10019;
        public const int Scavenger = 10020;
        public const int Detritivore = 10021;
        public const int BetterBows = 10022;
        public const int KeenEye = 10023;
        public const int HpMpRegen = 10024;
        public const int HpRegen = 10025;
        public const int Ranger = 10026;
        public const int ArbalistExpert = 10027;
        public const int AxeWielder = 10028;
        public const int DualWielding = 10029;
        public const int SwordAndShield = 10030;
        public const int Paramedic = 10031;
        public const int CloseRange = 10033;
        public const int ResistBleeding = 10034;
        public const int ResistPoisoning = 10035;
        public const int ResistWeakness = 10036;
        public const int ResistConfusion = 10037;
        public const int ResistConcussion = 10038;
        public const int ResistRage = 10039;
        public const int ResistFreeze = 10040;
        public const int ResistBurn = 10041;
        public const int ResistEarth = 10042;
        public const int ResistWind = 10043;
        public const int ResistEnergy = 10044;
        public const int FasterTraps = 10045;
        public const int EnhanceFire = 10046;
        public const int EnhanceIce = 10047;
        public const int EnhanceWind = 10048;
        public const int EnhanceEarth = 10049;
        public const int EnhanceEnergy = 10050;
        public const int BetterHpPots = 10051;
        public const int BetterMpPots = 10052;
        public const int ReduceCooldown = 10053;
        public const int Gatherer = 10054;
        public const int MoreHp = 10055;
        public const int MoreMp = 10056;
        public const int ResistMelee = 10057;
        public const int ResistDistance = 10058;
        public const int ResistMagic = 10059;
        public const int Support = 10060;
        public const int UnitedShield = 10061;

        /// <summary>
        /// The second band runs without gaps from 12001 to 12013.
        /// </summary>
        public const int Fireball = 12001;
        public const int Tornado = 12002;
        public const int IceSpike = 12003;
        public const int Avalanche = 12004;
        public const int ShieldBash = 12005;
        public const int DoubleShot = 12006;
        public const int BearTrap = 12007;
        public const int Backstab = 12008;
        public const int Chameleon = 12009;
        public const int WhirlWind = 12010;
        public const int Berserker = 12011;
        public const int PowerPunch = 12012;
        public const int PowerBolt = 12013;

        /// <summary>
        /// This band covers 8001 to 8009 consecutively; LavaBurn alone sits at 9025, outside that
        /// run, so a range test for 8001–8009 would not include it.
        /// </summary>
        public const int Bleeding = 8001;
        public const int Fracture = 8002;
        public const int KnockOut = 8003;
        public const int Taunt = 8004;
        public const int LifeSteal = 8005;
        public const int ManaSteal = 8006;
        public const int Poison = 8007;
        public const int Burn = 8008;
        public const int Freeze = 8009;
        public const int LavaBurn = 9025;

        //Monster skills
        public const int RockGolem = 5001;
        /// <summary>
        /// Together with RockGolem at 5001, the monster band runs to 5026 with no gaps, one number
        /// per constant.
        /// </summary>
        public const int VoltaBolt = 5002;
        public const int MagicAOE = 5003;
        public const int PearlAOE = 5004;
        public const int WolfBite = 5005;
        public const int WolfHowl = 5006;
        public const int WolfImpact = 5007;
        public const int WolfCharge = 5008;
        public const int OctoWhirlpool = 5009;
        public const int OctoTidalWave = 5010;
        public const int OctoInk = 5011;
        public const int SilvaWisp = 5012;
        public const int SilvaWispAOE = 5013;
        public const int EntLeafCut = 5014;
        public const int EntRootGrab = 5015;
        public const int EntPunch = 5016;
        public const int VibroChainLightning = 5017;
        public const int VibroEarthQuake = 5018;
        public const int VibroLightningStrike = 5019;
        public const int BellatorBlackHole = 5020;
        public const int BellHop = 5021;
        public const int BellatorNuke = 5022;
        public const int LifeForce = 5023;
        public const int FireballAOE = 5024;
        public const int SlimeBurst = 5025;
        public const int RockSpike = 5026;

    }
}
