/*
 * Declares the contracts shared by objects placed in the world and the enumerations they use.
 * IHandle is the common base, giving a read-only Handle, an EntityType, a Position with byte Z,
 * and GetBounds. ICharacter extends it with movement, combat, targeting, chat, emote and animation
 * members. IInteresting extends it together with IAppearance and adds color, depth, rotation,
 * click handling and per-frame Update. The enumerations cover facing, event kinds, hero part and
 * stat indices, PcNames and PurchaseIndex, several with explicit numbers that include gaps.
 */
using System.Collections.Concurrent;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Entities;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;

namespace Fenmevan.WorldContent
{
    // Defines the different directions a character can face
    public enum Direction
    {
        /// <summary>
        /// Idle is 0 and the default; the four facings are 1 to 4, and opposite facings differ by 2
        /// (South 1 and North 3, East 2 and West 4).
        /// </summary>
        Idle = 0,
        South = 1,
        East = 2,
        North = 3,
        West = 4
    }

    public enum EventType
    {
        /// <summary>
        /// The player kinds mirror the realm kinds in the same order, four higher: PlayerXP 4 is
        /// RealmXP 0 plus 4, and PlayerLegendaryLoot 6 is RealmLegendaryLoot 2 plus 4.
        /// </summary>
        RealmXP = 0,
        RealmNormalLoot = 1,
        RealmLegendaryLoot = 2,
        RealmSpellTraining = 3,
        PlayerXP = 4,
        PlayerNormalLoot = 5,
        PlayerLegendaryLoot = 6,
        PlayerSpellTraining = 7
    }

    public enum HeroPartIndex : int
    {
        /// <summary>
        /// Seven consecutive values from 0 to 6 with int as the underlying type, so an array of
        /// length 7 has exactly one slot per part.
        /// </summary>
        Body = 0,
        Hair = 1,
        Torso = 2,
        Legs = 3,
        Back = 4,
        Accessory = 5,
        Mount = 6
    }

    /// <summary>
    /// An appearance exposes indexed texture regions, a single image and a read-only Vector2 scale.
    /// IInteresting inherits these members directly, while ICharacter instead holds an IAppearance
    /// through its Appearance property.
    /// </summary>
    public interface IAppearance
    {
        public TextureRegion2D GetRegion(int index);
        public TextureRegion2D GetImage();
        public Vector2 Scale { get; }

    }

    /// <summary>
    /// Extends IHandle, so every character also carries Handle, EntityType, Position, Z, CanDestroy
    /// and GetBounds.
    /// </summary>
    public interface ICharacter : IHandle
    {
        public int MapId { get; set; }

        /// <summary>
        /// Typed as Vector2, not as the Direction enum declared in this file.
        /// </summary>
        public Vector2 Direction { get; set; }

        public Vector2 Velocity { get; set; }

        public EmoteType EmoteRight { get; }

        public EmoteType EmoteLeft { get; }

        public float Speed { get; set; }

        public string Name { get; set; }

        public IAppearance Appearance { get; set; }

        public EquipType WeaponType { get; set; }

        public Entity Entity { get; set; }

        public ICharacter Target { get; }

        public short Level { get; set; }

        public Stats Stats { get; set; }

        public Abilities Abilities { get; set; }

        public bool IsMoving { get; set; }

        public bool IsAlive { get; }

        /// <summary>
        /// damage is a short, so it spans -32768 to 32767, while hp and maxHp are passed as int.
        /// </summary>
        public void AddDamage(short damage, int hp, int maxHp);

        public void AddText(string text, TextRenderType type);

        public Vector2 GetSize();

        public void Move(Vector2 position, Vector2 direction, bool processCollision);

        public void SetChat(string sender, string messageText);

        public void SetTarget(ICharacter enemy);

        public void Attack(ICharacter enemy, AttackAnimation[] animations);

        public Entities.Components.AnimationComponent.AnimationState Animation { get; }

        public TileTypes Tile { get; }

        /// <summary>
        /// ConcurrentQueue allows enqueueing on one thread and dequeueing on another without extra
        /// locking around the queue itself.
        /// </summary>
        public ConcurrentQueue<Movement> Movements { get; set; }

        public int ReviveTime { get; set; }

        /// <summary>
        /// IsHidden, Tile and Target are read-only here and are changed through SetHidden, SetTile
        /// and SetTarget; Speed, by contrast, has both a setter and SetSpeed.
        /// </summary>
        public bool IsHidden { get; }

        public bool HasCollision { get; set; }

        public bool DirectionUpdated { get; set; }

        /// <summary>
        /// AbsolutePosition, OffsetPosition, GetPosition and the inherited Position are separate
        /// members, and the interface leaves how they relate to each implementation.
        /// </summary>
        public Vector2 AbsolutePosition { get; set; }

        public MountIds Mount { get; set; }

        public bool IsJumping { get; set; }

        public Vector2 GetPosition();

        public Vector2 OffsetPosition { get; set; }

        public float GetRotation();

        public void SetAnimation(Entities.Components.AnimationComponent.AnimationState idle);

        public void Modify_HP_MP(int hp, int mp);

        public void SetTile(TileTypes tileType);

        public ICharacter Clone(Game game);

        public void SetHidden(bool v);

        public void SetSpeed(float v);
    }

    public interface IHandle
    {
        /// <summary>
        /// Handle has only a getter, so code holding an IHandle cannot reassign it.
        /// </summary>
        public int Handle { get; }

        public EntityType EntityType { get; set; }

        public Vector2 Position { get; set; }

        /// <summary>
        /// Z axis position
        /// If two entities are in the same float position
        /// But different Z then show the one with larger number in front
        /// </summary>
        public byte Z { get; set; }

        public bool CanDestroy { get; set; }

        /// <summary>
        /// The default of false is bound at each call site from the static type used, so calls made
        /// through IHandle pass false even if an implementing class declares a different default.
        /// </summary>
        Rectangle GetBounds(bool finite = false);
    }

    /// <summary>
    /// Combines IAppearance and IHandle, so an implementer supplies regions, image and scale as
    /// well as handle, position, Z and bounds.
    /// </summary>
    public interface IInteresting : IAppearance, IHandle
    {
        public Color Color { get; set; }

        public float Depth { get; set; }

        public string Name { get; set; }

        public float Rotation { get; set; }

        public Vector2 Offset { get; set; }

        public Entity Entity { get; set; }

        public void HandleClick();

        /// <summary>
        /// There are two Update overloads: this one takes size and color as bytes, each 0 to 255,
        /// and returns nothing, while the GameTime one returns a bool.
        /// </summary>
        public void Update(byte size, byte color);

        public bool Update(GameTime gameTime);

        public bool IsSelectable { get; }

        public int LightRadius { get; set; }

        /// <summary>
        /// Also declared in ICharacter; a class implementing both interfaces can satisfy both with
        /// one public GetPosition method.
        /// </summary>
        Vector2 GetPosition();
    }

    /// <summary>
    /// Repeats the Position and Z members of IHandle but is not a base of it, so an IHandle object
    /// converts to IPosition only if its class also lists IPosition.
    /// </summary>
    public interface IPosition
    {
        public Vector2 Position { get; set; }

        public byte Z { get; set; }
    }

    public enum PcNames
    {
        /// <summary>
        /// Explicit numbers with gaps: 8, 10, 11 and 28 to 37 are unnamed, and Pumpking jumps to
        /// 4019. Because 0 is unnamed, default(PcNames) matches no member.
        /// </summary>
        Crow = 1,
        Badger = 2,
        Manihot = 3,
        Nepetha = 4,
        WolfPup = 5,
        Wolf = 6,
        GiantCrab = 7,
        Scarecrow = 9,
        SilvaWisp = 12,
        PearlClam = 13,
        GrizzlyBear = 14,
        RockGolem = 15,
        Gunter = 16,
        Cabalus = 17,
        Goblin = 18,
        Volta = 19,
        Lacerta = 20,
        EquesLizard = 21,
        MagumLizard = 22,
        ArcumLizard = 23,
        MagmaKnight = 24,
        ScoriaBrute = 25,
        MoltenSlime = 26,
        MiniSlime = 27,
        Aculeo = 38,
        Seitaad = 39,
        Striga = 40,
        Skeletus = 41,
        JackO = 42,
        Pumpkling = 43,
        Pumpking = 4019,
    }

    public enum PurchaseIndex
    {
        /// <summary>
        /// 0 to 8 are dense and 9 to 19 are unused; from BeachHair at 20, every number up to
        /// BloodyShield at 239 is assigned. Blank lines split the list into groups without
        /// affecting any value.
        /// </summary>
        NormalBody = 0,
        NormalShirt = 1,
        NormalPants = 2,
        Helmet = 3,
        NormalHair = 4,
        HairWithBeard = 5,
        PrincessHair = 6,
        StraightHair = 7,
        Empty = 8,

        BeachHair = 20,
        DarkHood = 21,
        PlagueMask = 22,

        Cape = 23,
        BlueTipWand = 24,
        Apron = 25,
        Beret = 26,

        Mallet = 27,
        Shovel = 28,
        Shield = 29,
        Wings = 30,
        Bun = 31,

        Dress = 32,
        Cane = 33,
        Beanie = 34,

        Coat = 35,
        BlueBow = 36,
        Coolie = 37,
        Robe = 38,
        Hood2 = 39,

        BeanieCap = 40,
        Crown = 41,
        GoldSceptar = 42,

        Armor = 43,
        DarkHelmetWithEyes = 44,
        AngelWings = 45,
        ButterflyWings = 46,

        LongHair = 47,
        HippyPants = 48,
        Spear = 49,

        SmurfHat = 50,
        GoldStaff = 51,
        BigHair = 52,
        LabCoat = 53,
        StripePants = 54,

        Flask = 55,
        NeonWand = 56,
        RabbitHead = 57,
        Carrot = 58,

        PaddedArmor = 59,
        HornHelmet = 60,
        HotDogStick = 61,
        MongolianHat = 62,
        GrayWand = 63,

        GoldBow = 64,
        ClosedHornHelmet = 65,
        WizardHat = 66,
        Quiver = 67,
        Dreds = 68,

        BullHead = 69,
        PaddedArmor2 = 70,
        BearHead = 71,
        SpikedWand = 72,
        Sword = 73,

        KnightHelmet = 74,
        FullBodyArmor = 75,
        MageHat = 76,
        MageRobe = 77,
        DragonWings = 78,

        BodySuit = 79,
        DragonHead = 80,
        FaceMask = 81,
        GoldHandleSword = 82,
        HornedMask = 83,

        StrawHat = 84,
        TankTop = 85,
        Capris = 86,
        RedBow = 87,
        SailorHat = 88,

        GreenBow = 89,
        DarkHelmet = 90,
        WingArmor = 91,
        FuschiaBow = 92,
        RainbowBow = 93,

        FullMask = 94,
        Poncho = 95,
        MusketeerHat = 96,
        Scarf = 97,
        WoodBow = 98,

        DressTop = 99,
        Skirt = 100,
        JesterHelmet = 101,
        IronShield = 102,
        FullBodyArmor2 = 103,

        BlueQuiver = 104,
        NavyBlueBow = 105,
        Hatchet = 106,
        LargeWings = 107,
        BlueTipStaff = 108,

        YellowBow = 109,
        GreenCrossBow = 110,
        StuddedShield = 111,
        RedShield = 112,
        DualSwords = 113,

        BowlerHat = 114,
        BlueTipAxe = 115,
        BlueTipSword = 116,
        PinkBow = 117,
        BlueSwordAndShield = 118,

        Mask = 119,
        RainbowSwords = 120,
        RedFeatherWand = 121,
        BlueShield = 122,
        GrayTrident = 123,

        BlueCrossbow = 124,
        ElvisHair = 125,
        SeagreenAxe = 126,
        GoldBackSceptar = 127,
        GoldHiltBackSword = 128,

        MidnightBackSword = 129,
        EarthWand = 130,
        EarthShield = 131,
        EarthBackSword = 132,
        MidnightSword = 133,

        MarvinMartianHelmet = 134,
        FishingPole = 135,
        PaddedArmor3 = 136,
        Tunic = 137,
        SpikedBackSword = 138,

        LavaBackBattleAxe = 139,
        NormalBackBroadsword = 140,
        MidnightBackWand = 141,
        MidnightBackBow = 142,
        SteelShield = 143,

        Katana = 144,
        SamuraiHelmet = 145,
        VArmor = 146,
        MoltenShield = 147,
        MoltenSword = 148,

        DuskBlade = 149,
        MoltenScaber = 150,
        MidnightBackBattleAxe = 151,
        KidsBow = 152,
        WolfEarHelment = 153,

        BroadCape = 154,
        PonyTail = 155,
        SundownBackBroadsword = 156,
        WingedDagger = 157,
        KingMummyHead = 158,

        SeaTrident = 159,
        SeaBackBroadsword = 160,
        SundownBackBow = 161,
        LizardShield = 162,
        SundownWand = 163,

        FootballHelmet = 164,
        Bonnet = 165,
        HeadPhones = 166,
        Beard = 167,
        Mohawk = 168,

        Visor = 169,
        Ballcap = 170,
        Glasses = 171,
        FullBeard = 172,
        DressRobe = 173,

        NinjaBackBroadsword = 174,
        BloodyAxe = 175,
        BlueBackSythe = 176,
        PoisonBackAxe = 177,
        CrimsonBackMallet = 178,

        CrimsonWand = 179,
        BlueBackBattleAxe = 180,
        CrimsonBackWand = 181,
        CrimsonBackBroadsword = 182,
        PoisonBackBow = 183,

        WoodenBackAxe = 184,
        BrokenGoldenBackSword = 185,
        GemstoneBackSword = 186,
        BlueBroadBackSword = 187,
        CBackSythe = 188,

        FireIceBackBow = 189,
        CrimsonShield = 190,
        HeavyArmor = 191,
        FireIceBlades = 192,
        GoldenBacksword = 193,

        CrimsonBackStaff = 194,
        GoldenbackBow = 195,
        PencilBackItem = 196,
        DualBackSwordShield = 197,
        PurpleBackSword = 198,

        WoodenMallet = 199,
        SkeletonBackSword = 200,
        SkeletonBackBow = 201,
        FireIceBackSwords = 202,
        CrimsonBackSword = 203,

        GoldTrimmedQuiver = 204,
        IceShield = 205,
        IceBackSword = 206,
        CrossBullHead = 207,
        HotPepper = 208,

        SpecialOpsHead = 209,
        SpecialOpsBody = 210,
        Diadem = 211,
        CowboyHat = 212,
        BlueSpear = 213,

        BlueOrbBook = 214,
        FireWings = 215,
        FireCape = 216,
        Bag = 217,
        BackwardsBallCap = 218,

        SkeletonShield = 219,
        GoldenBackStaff = 220,
        DemonBody = 221,
        DraculaBody = 222,
        FrankensteinBody = 223,

        MummyBody = 224,
        PumpkinBody = 225,
        SpikeBody = 226,
        WolfBody = 227,
        Ghost = 228,

        BagHead = 229,
        DemonHead = 230,
        DraculaHead = 231,
        FrankensteinHead = 232,
        MummyHead = 233,

        WitchHat = 234,
        PumpkinHead = 235,
        SkeletonHead = 236,
        SpikeHead = 237,
        WolfHead = 238,

        BloodyShield = 239
    }

    public enum StatIndex : int
    {
        /// <summary>
        /// Hp is 0 and the rest count up implicitly to Block at 12, so 13 slots cover every stat.
        /// Inserting a member shifts every later index.
        /// </summary>
        Hp = 0,
        Mp,
        Agility,
        Defense,
        Strength,
        Magic,
        Accuracy,
        Dexterity,
        Speed,
        CritX,
        CritY,
        AtkRate,
        Block,
    }

}
