/*
 * Builds a fixed catalog of SkinTypes entries in the constructor, then takes an array of Purchase
 * records through SetPurchases. That call marks matching catalog entries as purchased and keeps
 * the array for later queries. Records are split by the short value of their Index: below 2000
 * they are looked up in the catalog, and above 2000 they are what GetConsumables returns and what
 * RemoveItem can mark. GetSkins filters the catalog, Reset clears Purchased on entries with a
 * positive Price, and GetData copies the stored records. SetPurchases must run before GetData,
 * GetConsumables or RemoveItem, because until then the stored array is null and their LINQ calls
 * throw ArgumentNullException.
 */
using Fenmevan.Utils.Const;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Fenmevan.WorldContent
{
    /// <summary>
    /// One instance owns one catalog and one stored purchase array. The catalog's Purchased flags
    /// are the only state that SetPurchases and Reset change on the catalog side, and the Purchase
    /// objects' Consumed flag is the only thing RemoveItem changes on the record side.
    /// </summary>
    public class Purchases
    {
        /// <summary>
        /// SetPurchases, GetSkins and Reset all walk this same list, so adding, removing or
        /// replacing entries through the public setter changes what they find. A purchase whose
        /// Index has no entry here is not marked; it only prints "Skin not found!".
        /// </summary>
        public List<SkinTypes> Skins { get; set; }
        /// <summary>
        /// Holds the very array passed to SetPurchases, not a copy, so later changes the caller
        /// makes to that array's elements show up in GetData, GetConsumables and RemoveItem. It
        /// stays null until SetPurchases has run.
        /// </summary>
        private Purchase[] _purchaseIndices;

        /// <summary>
        /// A byte, so its range is 0 to 255. It can be set only from inside this assembly, and
        /// nothing in this class reads or writes it.
        /// </summary>
        public byte RefundCount { get; internal set; }

        /// <summary>
        /// Each instance builds its own list of new SkinTypes objects, so Purchased flags set on
        /// one Purchases object do not affect another. The order of the Add calls matters, because
        /// SetPurchases picks the first entry whose Id matches.
        /// </summary>
        public Purchases()
        {
            Skins = new List<SkinTypes>();
            // The second argument rises by one down the list, from 0 up to 228. The exception is
            // the four PurchaseIndex.Empty entries, which all use 8, after which counting resumes
            // at 9 with BeachHair. Every entry in this opening group passes 0 as the fifth
            // argument and true as a sixth; the later ones pass a nonzero fifth argument and omit
            // the sixth.
            Skins.Add(new SkinTypes(PurchaseIndex.NormalBody, 0, Gender.Both, HeroPartIndex.Body, 0, true));
            Skins.Add(new SkinTypes(PurchaseIndex.NormalShirt, 1, Gender.Both, HeroPartIndex.Torso, 0, true));
            Skins.Add(new SkinTypes(PurchaseIndex.NormalPants, 2, Gender.Both, HeroPartIndex.Legs, 0, true));
            // Helmet is filed under HeroPartIndex.Hair, like the hair styles, so any filter on the
            // part treats it as hair.
            Skins.Add(new SkinTypes(PurchaseIndex.Helmet, 3, Gender.Both, HeroPartIndex.Hair, 0, true));

            Skins.Add(new SkinTypes(PurchaseIndex.NormalHair, 4, Gender.Both, HeroPartIndex.Hair, 0, true));
            Skins.Add(new SkinTypes(PurchaseIndex.HairWithBeard, 5, Gender.Male, HeroPartIndex.Hair, 0, true));
            Skins.Add(new SkinTypes(PurchaseIndex.PrincessHair, 6, Gender.Female, HeroPartIndex.Hair, 0, true));
            Skins.Add(new SkinTypes(PurchaseIndex.StraightHair, 7, Gender.Female, HeroPartIndex.Hair, 0, true));
            // Empty is added four times with different gender and part values. SetPurchases
            // matches by Id with FirstOrDefault, so a purchase record for Empty would mark only
            // this first one (Male, Hair) and never the three that follow.
            Skins.Add(new SkinTypes(PurchaseIndex.Empty, 8, Gender.Male, HeroPartIndex.Hair, 0, true));

            Skins.Add(new SkinTypes(PurchaseIndex.Empty, 8, Gender.Both, HeroPartIndex.Back, 0, true));
            Skins.Add(new SkinTypes(PurchaseIndex.Empty, 8, Gender.Male, HeroPartIndex.Torso, 0, true));
            Skins.Add(new SkinTypes(PurchaseIndex.Empty, 8, Gender.Both, HeroPartIndex.Accessory, 0, true));

            // From here the fifth argument is a positive value, and across the list it is always
            // one of 10, 15, 20 or 25, with no sixth argument. The exceptions are PonyTail, Beard
            // and Mohawk further down.
            Skins.Add(new SkinTypes(PurchaseIndex.BeachHair, 9, Gender.Male, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.DarkHood, 10, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.PlagueMask, 11, Gender.Both, HeroPartIndex.Hair, 20));
            // The object initializer runs after the constructor, so UnderHair set here overrides
            // whatever value the constructor gave the property. Entries without an initializer
            // keep the constructor's value.
            Skins.Add(new SkinTypes(PurchaseIndex.Cape, 12, Gender.Both, HeroPartIndex.Back, 20) { UnderHair = true });
            Skins.Add(new SkinTypes(PurchaseIndex.BlueTipWand, 13, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Apron, 14, Gender.Both, HeroPartIndex.Torso, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Beret, 15, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.Mallet, 16, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Shovel, 17, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Shield, 18, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Wings, 19, Gender.Both, HeroPartIndex.Back, 25));
            Skins.Add(new SkinTypes(PurchaseIndex.Bun, 20, Gender.Female, HeroPartIndex.Hair, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Dress, 21, Gender.Female, HeroPartIndex.Torso, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.Cane, 22, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Beanie, 23, Gender.Both, HeroPartIndex.Hair, 20));
            // Coat is one of the Back entries that set both OverFront and UnderHair. Robe, Scarf
            // and Tunic do the same.
            Skins.Add(new SkinTypes(PurchaseIndex.Coat, 24, Gender.Both, HeroPartIndex.Back, 25) { OverFront = true, UnderHair = true });
            Skins.Add(new SkinTypes(PurchaseIndex.BlueBow, 25, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.Coolie, 26, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.Robe, 27, Gender.Both, HeroPartIndex.Back, 25) { OverFront = true, UnderHair = true });
            Skins.Add(new SkinTypes(PurchaseIndex.Hood2, 28, Gender.Both, HeroPartIndex.Hair, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.BeanieCap, 29, Gender.Both, HeroPartIndex.Hair, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Crown, 30, Gender.Both, HeroPartIndex.Hair, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.GoldSceptar, 31, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.Armor, 32, Gender.Both, HeroPartIndex.Torso, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.DarkHelmetWithEyes, 33, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.AngelWings, 34, Gender.Both, HeroPartIndex.Back, 25));
            Skins.Add(new SkinTypes(PurchaseIndex.ButterflyWings, 35, Gender.Both, HeroPartIndex.Back, 25));
            Skins.Add(new SkinTypes(PurchaseIndex.LongHair, 36, Gender.Female, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.HippyPants, 37, Gender.Both, HeroPartIndex.Legs, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Spear, 38, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.SmurfHat, 39, Gender.Both, HeroPartIndex.Hair, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.GoldStaff, 40, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.BigHair, 41, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.LabCoat, 42, Gender.Both, HeroPartIndex.Torso, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.StripePants, 43, Gender.Both, HeroPartIndex.Legs, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Flask, 44, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.NeonWand, 45, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.RabbitHead, 46, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.Carrot, 47, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.PaddedArmor, 48, Gender.Both, HeroPartIndex.Torso, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.HornHelmet, 49, Gender.Both, HeroPartIndex.Hair, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.HotDogStick, 50, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.MongolianHat, 51, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.GrayWand, 52, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.GoldBow, 53, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.ClosedHornHelmet, 54, Gender.Both, HeroPartIndex.Hair, 25));
            Skins.Add(new SkinTypes(PurchaseIndex.WizardHat, 55, Gender.Both, HeroPartIndex.Hair, 25));
            // CanColor = false first appears here. Many later entries carry it, mostly those on
            // HeroPartIndex.Back, while entries that leave it out keep the constructor's value.
            Skins.Add(new SkinTypes(PurchaseIndex.Quiver, 56, Gender.Both, HeroPartIndex.Back, 10) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.Dreds, 57, Gender.Both, HeroPartIndex.Hair, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.BullHead, 58, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.PaddedArmor2, 59, Gender.Both, HeroPartIndex.Torso, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.BearHead, 60, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.SpikedWand, 61, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Sword, 62, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.KnightHelmet, 63, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.FullBodyArmor, 64, Gender.Both, HeroPartIndex.Torso, 25));
            Skins.Add(new SkinTypes(PurchaseIndex.MageHat, 65, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.MageRobe, 66, Gender.Both, HeroPartIndex.Torso, 25));
            Skins.Add(new SkinTypes(PurchaseIndex.DragonWings, 67, Gender.Both, HeroPartIndex.Back, 25));
            Skins.Add(new SkinTypes(PurchaseIndex.BodySuit, 68, Gender.Both, HeroPartIndex.Torso, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.DragonHead, 69, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.FaceMask, 70, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.GoldHandleSword, 71, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.HornedMask, 72, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.StrawHat, 73, Gender.Both, HeroPartIndex.Hair, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.TankTop, 74, Gender.Both, HeroPartIndex.Torso, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Capris, 75, Gender.Both, HeroPartIndex.Legs, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.RedBow, 76, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.SailorHat, 77, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.GreenBow, 78, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.DarkHelmet, 79, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.WingArmor, 80, Gender.Both, HeroPartIndex.Torso, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.FuschiaBow, 81, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.RainbowBow, 82, Gender.Both, HeroPartIndex.Accessory, 25));
            Skins.Add(new SkinTypes(PurchaseIndex.FullMask, 83, Gender.Both, HeroPartIndex.Hair, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.Poncho, 84, Gender.Both, HeroPartIndex.Torso, 25));
            Skins.Add(new SkinTypes(PurchaseIndex.MusketeerHat, 85, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.Scarf, 86, Gender.Both, HeroPartIndex.Back, 20) { OverFront = true, UnderHair = true });
            Skins.Add(new SkinTypes(PurchaseIndex.WoodBow, 87, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.DressTop, 88, Gender.Female, HeroPartIndex.Torso, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Skirt, 89, Gender.Female, HeroPartIndex.Legs, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.JesterHelmet, 90, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.IronShield, 91, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.FullBodyArmor2, 92, Gender.Both, HeroPartIndex.Torso, 25));
            Skins.Add(new SkinTypes(PurchaseIndex.BlueQuiver, 93, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.NavyBlueBow, 94, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.Hatchet, 95, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.LargeWings, 96, Gender.Both, HeroPartIndex.Back, 25));
            Skins.Add(new SkinTypes(PurchaseIndex.BlueTipStaff, 97, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.YellowBow, 98, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.GreenCrossBow, 99, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.StuddedShield, 100, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.RedShield, 101, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.DualSwords, 102, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.BowlerHat, 103, Gender.Both, HeroPartIndex.Hair, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.BlueTipAxe, 104, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.BlueTipSword, 105, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.PinkBow, 106, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.BlueSwordAndShield, 107, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.Mask, 108, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.RainbowSwords, 109, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.RedFeatherWand, 110, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.BlueShield, 111, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.GrayTrident, 112, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.BlueCrossbow, 113, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.ElvisHair, 114, Gender.Male, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.SeagreenAxe, 115, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.GoldBackSceptar, 116, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.GoldHiltBackSword, 117, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.MidnightBackSword, 118, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.EarthWand, 119, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.EarthShield, 120, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.EarthBackSword, 121, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.MidnightSword, 122, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.MarvinMartianHelmet, 123, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.FishingPole, 124, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.PaddedArmor3, 125, Gender.Both, HeroPartIndex.Torso, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.Tunic, 126, Gender.Both, HeroPartIndex.Back, 20) { OverFront = true, UnderHair = true });
            Skins.Add(new SkinTypes(PurchaseIndex.SpikedBackSword, 127, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.LavaBackBattleAxe, 128, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.NormalBackBroadsword, 129, Gender.Male, HeroPartIndex.Back, 15) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.MidnightBackWand, 130, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.MidnightBackBow, 131, Gender.Male, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.SteelShield, 132, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.Katana, 133, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.SamuraiHelmet, 134, Gender.Both, HeroPartIndex.Hair, 25));
            Skins.Add(new SkinTypes(PurchaseIndex.VArmor, 135, Gender.Both, HeroPartIndex.Torso, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.MoltenShield, 136, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.MoltenSword, 137, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.DuskBlade, 138, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.MoltenScaber, 139, Gender.Both, HeroPartIndex.Accessory, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.MidnightBackBattleAxe, 140, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.KidsBow, 141, Gender.Both, HeroPartIndex.Accessory, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.WolfEarHelment, 142, Gender.Both, HeroPartIndex.Hair, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.BroadCape, 143, Gender.Both, HeroPartIndex.Back, 25));
            // PonyTail breaks the run of positive values and passes 0 and true, like the opening
            // group. Any code that treats those entries differently, such as Reset's Price check,
            // applies to it as well.
            Skins.Add(new SkinTypes(PurchaseIndex.PonyTail, 144, Gender.Female, HeroPartIndex.Hair, 0, true));
            Skins.Add(new SkinTypes(PurchaseIndex.SundownBackBroadsword, 145, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.WingedDagger, 146, Gender.Both, HeroPartIndex.Accessory, 15) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.KingMummyHead, 147, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.SeaTrident, 148, Gender.Both, HeroPartIndex.Accessory, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.SeaBackBroadsword, 149, Gender.Both, HeroPartIndex.Back, 15) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.SundownBackBow, 150, Gender.Both, HeroPartIndex.Back, 15) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.LizardShield, 151, Gender.Both, HeroPartIndex.Accessory, 10) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.SundownWand, 152, Gender.Both, HeroPartIndex.Accessory, 15) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.FootballHelmet, 153, Gender.Male, HeroPartIndex.Hair, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Bonnet, 154, Gender.Both, HeroPartIndex.Hair, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.HeadPhones, 155, Gender.Both, HeroPartIndex.Hair, 10));
            // Beard and Mohawk, on the next line, also pass 0 and true in the middle of the
            // positive-valued entries.
            Skins.Add(new SkinTypes(PurchaseIndex.Beard, 156, Gender.Male, HeroPartIndex.Hair, 0, true));
            Skins.Add(new SkinTypes(PurchaseIndex.Mohawk, 157, Gender.Male, HeroPartIndex.Hair, 0, true));
            Skins.Add(new SkinTypes(PurchaseIndex.Visor, 158, Gender.Both, HeroPartIndex.Hair, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Ballcap, 159, Gender.Both, HeroPartIndex.Hair, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.Glasses, 160, Gender.Both, HeroPartIndex.Accessory, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.FullBeard, 161, Gender.Male, HeroPartIndex.Hair, 10));
            Skins.Add(new SkinTypes(PurchaseIndex.DressRobe, 162, Gender.Both, HeroPartIndex.Torso, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.NinjaBackBroadsword, 163, Gender.Both, HeroPartIndex.Back, 15) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.BloodyAxe, 164, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.BlueBackSythe, 165, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.PoisonBackAxe, 166, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.CrimsonBackMallet, 167, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.CrimsonWand, 168, Gender.Both, HeroPartIndex.Accessory, 15) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.BlueBackBattleAxe, 169, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.CrimsonBackWand, 170, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.CrimsonBackBroadsword, 171, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.PoisonBackBow, 172, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.WoodenBackAxe, 173, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.BrokenGoldenBackSword, 174, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.GemstoneBackSword, 175, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.BlueBroadBackSword, 176, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.CBackSythe, 177, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.FireIceBackBow, 178, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.CrimsonShield, 179, Gender.Both, HeroPartIndex.Accessory, 10) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.HeavyArmor, 180, Gender.Both, HeroPartIndex.Torso, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.FireIceBlades, 181, Gender.Both, HeroPartIndex.Accessory, 15) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.GoldenBacksword, 182, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.CrimsonBackStaff, 183, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.GoldenbackBow, 184, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.PencilBackItem, 185, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.DualBackSwordShield, 186, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.PurpleBackSword, 187, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });

            Skins.Add(new SkinTypes(PurchaseIndex.WoodenMallet, 188, Gender.Both, HeroPartIndex.Accessory, 15) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.SkeletonBackSword, 189, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.SkeletonBackBow, 190, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.FireIceBackSwords, 191, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.CrimsonBackSword, 192, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.GoldTrimmedQuiver, 193, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.IceShield, 194, Gender.Both, HeroPartIndex.Accessory, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.IceBackSword, 195, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.CrossBullHead, 196, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.HotPepper, 197, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.SpecialOpsHead, 198, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.SpecialOpsBody, 199, Gender.Both, HeroPartIndex.Torso, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.Diadem, 200, Gender.Both, HeroPartIndex.Hair, 20));

            Skins.Add(new SkinTypes(PurchaseIndex.CowboyHat, 201, Gender.Both, HeroPartIndex.Hair, 20));
            Skins.Add(new SkinTypes(PurchaseIndex.BlueSpear, 202, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.BlueOrbBook, 203, Gender.Both, HeroPartIndex.Accessory, 15) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.FireWings, 204, Gender.Both, HeroPartIndex.Accessory, 25) { CanColor = false });
            // FireCape sets OverFront and CanColor but not UnderHair, unlike Coat, Robe, Scarf and
            // Tunic, which set both OverFront and UnderHair.
            Skins.Add(new SkinTypes(PurchaseIndex.FireCape, 205, Gender.Both, HeroPartIndex.Back, 25) { CanColor = false, OverFront = true });
            Skins.Add(new SkinTypes(PurchaseIndex.Bag, 206, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.BackwardsBallCap, 207, Gender.Both, HeroPartIndex.Hair, 15));
            Skins.Add(new SkinTypes(PurchaseIndex.SkeletonShield, 208, Gender.Both, HeroPartIndex.Accessory, 20) { CanColor = false });
            Skins.Add(new SkinTypes(PurchaseIndex.GoldenBackStaff, 209, Gender.Both, HeroPartIndex.Back, 20) { CanColor = false });

            #region Halloween 2015
            // The entries in this region set SkinShop to Halloween. Every other entry keeps the
            // constructor's default, so a GetSkins predicate on SkinShop separates the two groups.
            Skins.Add(new SkinTypes(PurchaseIndex.DemonBody, 210, Gender.Both, HeroPartIndex.Torso, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.DraculaBody, 211, Gender.Both, HeroPartIndex.Torso, 20) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.FrankensteinBody, 212, Gender.Both, HeroPartIndex.Torso, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.MummyBody, 213, Gender.Both, HeroPartIndex.Torso, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.PumpkinBody, 214, Gender.Both, HeroPartIndex.Torso, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.SpikeBody, 215, Gender.Both, HeroPartIndex.Torso, 25) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.WolfBody, 216, Gender.Both, HeroPartIndex.Torso, 25) { SkinShop = SkinShop.Halloween });

            Skins.Add(new SkinTypes(PurchaseIndex.Ghost, 217, Gender.Both, HeroPartIndex.Hair, 25) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.BagHead, 218, Gender.Both, HeroPartIndex.Hair, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.DemonHead, 219, Gender.Both, HeroPartIndex.Hair, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.DraculaHead, 220, Gender.Both, HeroPartIndex.Hair, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.FrankensteinHead, 221, Gender.Both, HeroPartIndex.Hair, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.MummyHead, 222, Gender.Both, HeroPartIndex.Hair, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.WitchHat, 223, Gender.Both, HeroPartIndex.Hair, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.PumpkinHead, 224, Gender.Both, HeroPartIndex.Hair, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.SkeletonHead, 225, Gender.Both, HeroPartIndex.Hair, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.SpikeHead, 226, Gender.Both, HeroPartIndex.Hair, 15) { SkinShop = SkinShop.Halloween });
            Skins.Add(new SkinTypes(PurchaseIndex.WolfHead, 227, Gender.Both, HeroPartIndex.Hair, 15) { SkinShop = SkinShop.Halloween });

            //End Halloween!
            #endregion

            #region snack stuff
            Skins.Add(new SkinTypes(PurchaseIndex.BloodyShield, 228, Gender.Both, HeroPartIndex.Accessory, 15));
            #endregion
        }

        /// <summary>
        /// Sets Purchased to true on catalog entries but never back to false. Calling this twice
        /// therefore leaves entries marked from the first call. To re-mark from scratch, call Reset
        /// first, though Reset spares entries whose Price is not positive.
        /// </summary>
        public void SetPurchases(Purchase[] purchases)
        {
            // A null array throws NullReferenceException here, before anything is stored. An empty
            // array marks nothing and is still stored, after which GetData and GetConsumables
            // return empty lists.
            foreach (Purchase purchase in purchases)
            {
                // The Index is cast to short before comparing. For example, a record with value 15
                // that is not refunded is looked up in the catalog. A record with 2001 is skipped
                // here and later appears in GetConsumables. A record with exactly 2000 passes
                // neither test and is never returned by GetConsumables. Refunded records are
                // skipped, but they do not clear a Purchased flag that was already set.
                if ((short)purchase.Index < 2000 && !purchase.Refunded)
                {
                    // This is a linear scan of Skins for each record, and it takes the first entry
                    // whose Id equals the record's Index, in catalog order. The objects in Skins
                    // are shared, so setting Purchased on the result changes the catalog entry
                    // itself.
                    var skinType = Skins.Where(f => f.Id == purchase.Index).FirstOrDefault();
                    // A record with no matching entry is reported on the console and skipped. No
                    // exception is thrown, so the remaining records are still processed.
                    if (skinType != null)
                        skinType.Purchased = true;
                    else
                        Console.WriteLine("Skin not found!");
                }
            }

            // The whole array is stored only after the loop, including refunded records, records
            // that matched nothing and records above 2000. If the loop throws, for example on a
            // null element, the previously stored array stays in place.
            _purchaseIndices = purchases;
        }

        /// <summary>
        /// Returns a new list on each call, holding the matching entries in catalog order. The
        /// entries themselves are the catalog's own objects, so changing one through the result
        /// changes the catalog. A null predicate throws NullReferenceException at Invoke, unless
        /// Skins is empty.
        /// </summary>
        public List<SkinTypes> GetSkins(Func<SkinTypes, bool> predicate)
        {
            var list = new List<SkinTypes>();

            foreach (SkinTypes skin in Skins)
                if (predicate.Invoke(skin))
                    list.Add(skin);

            return list;
        }

        /// <summary>
        /// ToList copies the stored array into a new list, so adding to or removing from the result
        /// does not touch the stored array. The Purchase objects are shared, so a Consumed flag set
        /// later by RemoveItem shows through. Before SetPurchases has run, this throws
        /// ArgumentNullException.
        /// </summary>
        public List<Purchase> GetData()
        {
            return _purchaseIndices.ToList();
        }

        /// <summary>
        /// Uses a strict greater-than, so 2001 is included and 2000 is not. Records are not
        /// filtered on Refunded or Consumed, so callers see those flags and must check them
        /// themselves. Before SetPurchases has run, this throws ArgumentNullException.
        /// </summary>
        public List<Purchase> GetConsumables()
        {
            return _purchaseIndices.Where(f => (short)f.Index > 2000).ToList();
        }

        /// <summary>
        /// Clears Purchased only where Price is above zero. Entries with a Price of zero or less
        /// keep whatever flag they had. The stored purchase array is left untouched, so calling
        /// SetPurchases again will mark the entries anew.
        /// </summary>
        internal void Reset()
        {
            foreach (SkinTypes skin in Skins)
            {
                if (skin.Price > 0)
                    skin.Purchased = false;
            }
        }

        /// <summary>
        /// A null item is ignored. If no record has both the same index and the same quantity,
        /// nothing changes and no error is raised. The index is not range-checked, so a record
        /// below 2000 can be marked as well.
        /// </summary>
        internal void RemoveItem(Item item)
        {
            if (item != null)
            {
                // Both the index and the quantity must match. For example, an item with Id 2003
                // and Amount 5 matches a record with Index 2003 and Quantity 5, but not one with
                // Quantity 3. Consumed is not part of the match, so the first record with equal
                // index and quantity is chosen whether or not it is already marked. Before
                // SetPurchases has run, _purchaseIndices is null and this throws
                // ArgumentNullException.
                var purchase = _purchaseIndices.Where(f => (short)f.Index == item.Id && f.Quantity == item.Amount).FirstOrDefault();
                // The Purchase objects are shared with the stored array, so setting Consumed here
                // changes the record that GetData and GetConsumables will return.
                if (purchase != null)
                    purchase.Consumed = true;
            }
        }
    }
}
