/*
 * Declares many independent enumerations with no behavior. Most number their members implicitly
 * from 0, so the first member is that type's default value. Gender, Infraction, MountIds,
 * OffenseDuration, Punishment, ScalingEnum and TileTypes instead assign explicit numbers, whose
 * gaps and ordering matter to any code that stores, casts or compares them.
 */
namespace Fenmevan.Utils.Const
{
    public enum CurrencyType
    {
        /// <summary>
        /// Member names are lowercase, so ToString yields exactly aurum, nummus or candy.
        /// </summary>
        aurum,
        nummus,
        candy,
    }

    public enum DatabaseFileTypes
    {
        Items,
        Spells,
        Achievements,
        ClientDialogues,
        Conditions,
        Messages,
        PrivacyPolicy,
        Rules,
        Commands,
        Credits,
        Maps,
        Upgrades,
        Abilities,
        Exp
    }

    public enum EmoteType
    {
        None,
        Chat,
        NPC,
        Trade,
        Inventory,
        Disconnected,
        Retreat,
        Bank,
        Skull,
        Menu,
        Shield,
        SkullAbuser,
        Helper
    }

    /// <summary>
    /// Backed by byte; its 18 members occupy 0 to 17.
    /// </summary>
    public enum EntityType : byte
    {
        Player,
        Monster,
        NPC,
        Loot,
        Splat,
        SpriteAnimation,
        FriendlyMonster,
        Boss,
        Tile,
        Condition,
        RealmBoss,
        ChainLightning,
        BearTrap,
        ConstructHammer,
        TileFire,
        Bomb,
        Landmine,
        Pet
    }

    public enum EquipSlot : byte
    {
        /// <summary>
        /// Null is 0, so an unassigned slot reads as Null; Ring1 and Ring2 are separate values, 7
        /// and 8.
        /// </summary>
        Null,
        Accessory,
        Boots,
        Armor,
        Helmet,
        Weapon,
        Secondary,
        Ring1,
        Ring2,
        Necklace
    }

    public enum EquipType
    {
        None,
        Sword,
        ThrowingKnife,
        Quiver,
        Wand,
        Bow,
        Axe,
        Spear,
        Shield,
        Book,
        Gloves,
        Boots,
        LightArmor,
        MediumArmor,
        HeavyArmor,
        Helmet,
        Hat,
        Necklace,
        Ring,
        Lens,
        Wing,
        SlingShot,
        HandMagic,
        Crossbow,
        Orb,
        Accessory,
        Pickaxe,
        Musical,
        Vambrace
    }

    public enum Gender
    {
        /// <summary>
        /// The values are separate bits, yet Both is 4 rather than Male | Female, which would be 3.
        /// </summary>
        Male = 1,
        Female = 2,
        Both = 4,
    }

    public enum Infraction
    {
        /// <summary>
        /// Numbers fall in bands of tens (1–6, 20–21, 30–31, 40–43, 50–52), and 0 has no name.
        /// </summary>
        Swearing = 1,
        Racism = 2,
        Spamming = 3,
        Uncouth_Topics = 4,
        Personal_Data = 5,
        Advertising = 6,
        Namelock = 20,
        Just_Because = 21,
        Harassing = 30,
        Dest_Behavior = 31,
        Botting = 40,
        Hacking = 41,
        Exploiting_Bugs = 42,
        Account_Share = 43,
        Selling_Account = 50,
        Services_Money = 51,
        Services_Other = 52
    }

    public enum InventoryCategory
    {
        None,
        Weapon,
        Chest,
        Secondary,
        Boots,
        Helmet,
        Accessory,
        Rings,
        Necklace,
        Consumable,
        Material,
        Runes,
        Quest,
        Collection,
        PetWeapon,
        PetArmor,
        Money,
        Cube,
        /// <summary>
        /// The recipe categories form one contiguous run from 18 to 22.
        /// </summary>
        RecipeWeapon,
        RecipeArmor,
        RecipeAccessory,
        RecipePremium,
        RecipeOther
    }

    public enum InventoryType
    {
        Equip,
        Quest
    }

    public enum Keyboards
    {
        WSAD,
        ZQSD,
        /// <summary>
        /// None is the last member at value 2, so default(Keyboards) is WSAD, not None.
        /// </summary>
        None
    }

    public enum Languages
    {
        /// <summary>
        /// The lowercase names match two-letter ISO 639-1 codes, which ToString returns unchanged.
        /// </summary>
        en,
        es,
        pt,
        fr,
        ru,
        de
    }

    public enum LightType
    {
        light,
        /// <summary>
        /// lava1 to lava15 take values 1 to 15, so the digit in each name equals its value;
        /// blueCrystal is 16 and mushroom 17.
        /// </summary>
        lava1,
        lava2,
        lava3,
        lava4,
        lava5,
        lava6,
        lava7,
        lava8,
        lava9,
        lava10,
        lava11,
        lava12,
        lava13,
        lava14,
        lava15,
        blueCrystal,
        mushroom
    }

    public enum MapActionType
    {
        Dialogue,
        Unlock,
        Move,
        Switch
    }

    public enum MaterialType
    {
        Unknown,
        Normal,
        Legendary,
        Aurum
    }

    public enum MountIds
    {
        None = 0,
        MineCart = 408
    }

    public enum OffenseDuration
    {
        /// <summary>
        /// Each value counts minutes in one unit: Hours 60, Days 1440, Weeks 10080 and Months
        /// 43200, a 30-day month. Forever is int.MaxValue rather than a multiple of minutes.
        /// </summary>
        Minutes = 1,
        Hours = 60,
        Days = 60 * 24,
        Weeks = 60 * 24 * 7,
        Months = 60 * 24 * 30,
        Forever = int.MaxValue
    }

    public enum Punishment
    {
        Warning = 0,
        Mute = 1,
        Ban = 2,
        Namelock = 3
    }

    public enum PvPModeSetting
    {
        NormalPvP,
        DefendOnly,
        HardcorePvP
    }

    public enum PvpType
    {
        None,
        Pk,
        PK_Defender,
        Defense,
        Abuser
    }

    public enum QuestEnum
    {
        None,
        Hero,
        Villian,
        Student
    }

    public enum ScalingEnum
    {
        /// <summary>
        /// Values do not rise with size: normal is 0 and the default, large 1, xlarge 2, small 3,
        /// xsmall 4, so numeric comparison does not rank sizes.
        /// </summary>
        xsmall = 4,
        small = 3,
        normal = 0,
        large = 1,
        xlarge = 2
    }

    public enum SkinShop
    {
        All = 0,
        Halloween
    }

    public enum TextRenderType
    {
        Attack,
        Critical,
        Miss,
        Block,
        HP,
        MP,
        LevelUp
    }

    public enum TileTypes
    {
        /// <summary>
        /// Each value is a distinct power of two from 1 to 4096, so several can be combined into
        /// one mask and tested with bitwise AND. For example, Safe | Warp gives 256 + 64 = 320.
        /// Because 0 has no name, default(TileTypes) matches no member.
        /// </summary>
        Empty = 1,
        Solid = 2,
        WaterShallow = 4,
        WaterMedium = 8,
        WaterDeep = 16,
        WaterCovered = 32,
        Warp = 64,
        NPC = 128,
        Safe = 256,
        Boss = 512,
        Check = 1024,
        Door = 2048,
        Track = 4096
    }

}
