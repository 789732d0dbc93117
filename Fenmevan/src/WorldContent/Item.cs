/*
 * Item wraps one database ItemData record as an inventory item, copying its display, stacking and
 * equip fields at construction and deriving flags such as money, equippable and stackable from the
 * id and that record. Activate is the entry point for using an item: consumables go to Consume and
 * equipment goes to CanEquip, which reads player state from Account.Instance.Player before an
 * equip packet is sent through CharacterSend. Several consumable ids first open dialogs on the
 * game's GuiSystem, hiding its ActiveScreen and restoring it afterwards, so Game must be set
 * before Consume or CanEquip run.
 */
using Newtonsoft.Json;
using Fenmevan.Database;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Map;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.Gui;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Utils.Const;

namespace Fenmevan.WorldContent
{
    public class Item : IAppearance, IEquatable<Item>, IQuickItem
    {
        private int _amount;

        /// <summary>
        /// Looks up the ItemData for Id and keeps its Clone(). An equipType1 string that fails to
        /// parse leaves EquipType at the enum default, because TryParse writes default on failure.
        /// </summary>
        public Item(Game game, int worldId, short id, int amount)
        {
            Game = game;
            Id = id;
            WorldId = worldId;
            Data = DbManager.FindItem(Id).Clone();
            Name = Data.className;
            Description = Data.desc;
            AtlasName = Data.name;
            // A record named "ticket..." is never stackable, so a ticket with maxStack 20 still
            // gives false, and maxStack 1 gives false for any item.
            IsStackable = Data.maxStack > 1 && !Data.name.StartsWith("ticket");
            Category = Data.category;
            Enum.TryParse(Data.equipType1, out EquipType type);
            EquipType = type;
            // MaxStack is assigned before Amount in every constructor because the Amount setter
            // passes MaxStack to Math2.Clamp.
            MaxStack = Data.maxStack;
            Amount = amount;
            IsTradable = true;
            AttachedRunes = new List<RuneData>();
        }

        /// <summary>
        /// A null attachedRunes becomes a fresh empty list, so AttachedRunes is non-null for
        /// HasRune.
        /// </summary>
        public Item(Game game, int worldId, short id, int amount, byte upgrade, List<RuneData> attachedRunes = null)
        {
            Game = game;
            Id = id;
            WorldId = worldId;
            Data = DbManager.FindItem(Id);
            Upgrade = upgrade;
            Name = Data.className;
            Description = Data.desc;
            AtlasName = Data.name;
            IsStackable = Data.maxStack > 1 && !Data.name.StartsWith("ticket");
            Category = Data.category;
            Enum.TryParse(Data.equipType1, out EquipType type);
            EquipType = type;
            MaxStack = Data.maxStack;
            Amount = amount;
            IsTradable = true;
            AttachedRunes = attachedRunes ?? new List<RuneData>();
        }

        /// <summary>
        /// Builds an item with the source's Id, WorldId and Upgrade but a new amount and
        /// tradability; AttachedRunes is the same list reference as the source's, so adding a rune
        /// to one shows on both.
        /// </summary>
        public Item(Item item, int amount, bool tradeable)
        {
            Id = item.Id;
            WorldId = item.WorldId;
            Data = DbManager.FindItem(Id);
            Upgrade = item.Upgrade;
            Name = Data.className;
            Description = Data.desc;
            AtlasName = Data.name;
            IsStackable = Data.maxStack > 1 && !Data.name.StartsWith("ticket");
            Category = Data.category;
            Enum.TryParse(Data.equipType1, out EquipType type);
            EquipType = type;
            MaxStack = Data.maxStack;
            Amount = amount;
            IsTradable = tradeable;
            AttachedRunes = item.AttachedRunes;
        }

        public ItemData Data { get; set; }
        public byte Upgrade { get; internal set; }
        public List<RuneData> AttachedRunes { get; set; }
        public bool CanUpgradeTier { get; set; } = true;
        public string Name { get; set; }
        public string Description { get; set; }
        public string AtlasName { get; set; }
        public int WorldId { get; set; }
        public short Id { get; }
        public Texture2D Texture { get; set; }
        public EntityType EntityType { get; set; }

        public int Amount
        {
            get => _amount;
            set => _amount = Math2.Clamp(0, MaxStack, value);
        }

        public bool IsStackable { get; set; }
        public InventoryCategory Category { get; set; }
        public EquipType EquipType { get; set; }
        public int MaxStack { get; set; }
        public int Weight { get; set; }
        public short ProductId { get; internal set; }

        /// <summary>
        /// Each read asks the atlas for the region named AtlasName; assignments are ignored.
        /// </summary>
        public TextureRegion2D Image
        {
            get => GetImage();
            set { }
        }

        /// <summary>
        /// Scales Data.time by 1000 and truncates, so 2.5 gives 2500; Activate sets Data.time to 5,
        /// which then yields 5000.
        /// </summary>
        public int Time => (int) (Data.time * 1000f);

        public Vector2 Scale => Vector2.One;
        public bool IsTradable { get; internal set; }

        /// <summary>
        /// Both bounds are exclusive: 32001 to 32766 count, 32000 and 32767 do not.
        /// </summary>
        public bool IsMoney => Id > 32000 && Id < 32767;

        public bool IsUpgradable => Data.IsUpgradable;

        /// <summary>
        /// Ids 2001 through 14000 inclusive count as equippable.
        /// </summary>
        public bool IsEquippable => Id > 2000 && Id < 14001;
        public Game Game { get; internal set; }

        public TextureRegion2D GetImage()
        {
            return GameConfig.Atlas.GetRegion(AtlasName);
        }

        public TextureRegion2D GetRegion(int index)
        {
            return GameConfig.Atlas.GetRegion(index);
        }

        /// <summary>
        /// Maps an inventory category to the slot the equip packet targets; Rings always maps to
        /// Ring1, and any unlisted category gives EquipSlot.Null, which Activate treats as nothing
        /// to send.
        /// </summary>
        public EquipSlot GetEquipSlot(InventoryCategory category)
        {
            switch (category)
            {
                case InventoryCategory.Boots: return EquipSlot.Boots;
                case InventoryCategory.Chest: return EquipSlot.Armor;
                case InventoryCategory.Accessory: return EquipSlot.Accessory;
                case InventoryCategory.Helmet: return EquipSlot.Helmet;
                case InventoryCategory.Necklace: return EquipSlot.Necklace;
                case InventoryCategory.Rings: return EquipSlot.Ring1;
                case InventoryCategory.Secondary: return EquipSlot.Secondary;
                case InventoryCategory.Weapon: return EquipSlot.Weapon;
                default: return EquipSlot.Null;
            }
        }

        /// <summary>
        /// Identity is WorldId alone, so two items with the same Id but different WorldId are
        /// unequal.
        /// </summary>
        public bool Equals(Item other)
        {
            return WorldId == other.WorldId;
        }


        /// <summary>
        /// Branches on Id; most branches ask the player through a dialog and send CP_USE_ITEM for
        /// one unit only on confirmation, while the last branch sends it at once. Because the
        /// method is async void, Activate returns before any dialog is answered.
        /// </summary>
        internal async void Consume()
        {
            if (Amount == 0) return;
           // Offers every map's engName, and on OK sends a private warp with the chosen mapId and
           // two zero bytes before using the item.
           if (Id == 18013)
            {
                var maps = DbManager.Maps;
                var mapNames = new List<string>();
                foreach (var map in maps)
                    mapNames.Add(map.engName);

                var gs = Game.Services.GetService<GuiSystem>();
                var warpDlg = new SelectionDialog(mapNames, DbManager.FindMessage("WarpDestination"),
                    DbManager.FindMessage("WarpTo"), null);
                warpDlg.ReturnScreen = gs.ActiveScreen;
                gs.ActiveScreen.Hide();
                gs.Screens.Add(warpDlg);
                var result = await warpDlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    var matchingMap = DbManager.FindMap(warpDlg.ItemName);
                    if (matchingMap != null)
                    {
                        var packet = new Packet((short) CPTypes.CP_PRIVATE_WARP);
                        packet.PutInt(matchingMap.mapId);
                        packet.PutByte(0);
                        packet.PutByte(0);
                        FenmevanClient.Channel.SendPacket(packet);
                        CharacterSend.CP_USE_ITEM(this, 1);
                        
                        // Closes every screen and returns, so the restore of ReturnScreen below is
                        // skipped after a warp; cancel, or a name with no matching map, falls
                        // through to it.
                        foreach (var scn in gs.Screens)
                            scn.ForceClose();
                        return;
                    }
                }

                warpDlg.ReturnScreen.Show();
                gs.Screens.Remove(warpDlg);
            }
            else if (Id == 18014)
            {
                // The item is used only on OK, but the previous screen is restored and the dialog
                // removed either way.
                var gs = Game.Services.GetService<GuiSystem>();
                var spawnDlg = new SpawnEnemyDialog();
                spawnDlg.ReturnScreen = gs.ActiveScreen;
                gs.ActiveScreen.Hide();
                gs.Screens.Add(spawnDlg);
                var result = await spawnDlg.ShowDialog();
                if (result == DialogResult.OK)
                    CharacterSend.CP_USE_ITEM(this, 1);

                spawnDlg.ReturnScreen.Show();
                gs.Screens.Remove(spawnDlg);
            }
            else if (Id == 18023)
            {
                var gs = Game.Services.GetService<GuiSystem>();
                // The order of these names fixes the byte sent: "Str" has index 2, so picking it
                // sends CP_RESET_STAT(2); this branch sends no CP_USE_ITEM.
                var statOptions = new List<string>
                {
                    "Hp",
                    "Mp",
                    "Str",
                    "Mag",
                    "Dex",
                    "Def"
                };

                var dlg = new SelectionDialog(statOptions, DbManager.FindMessage("ResetStat"),
                    DbManager.FindMessage("ResetStatConfirm"), null);
                dlg.ReturnScreen = gs.ActiveScreen;
                gs.ActiveScreen.Hide();
                gs.Screens.Add(dlg);
                var result = await dlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    var index = statOptions.IndexOf(dlg.ItemName);
                    CharacterSend.CP_RESET_STAT((byte)index);
                }

                dlg.ReturnScreen.Show();
            }
            else if (Id == 18005 || Id == 18025)
            {
                var gs = Game.Services.GetService<GuiSystem>();
                var message = DbManager.FindMessage("ResetStatConfirm");
                var result = await gs.ShowDialog(message, DialogType.Yes_No);
                if (result == DialogResult.OK)
                {
                    // Spells are removed from the game controls before the use packet goes out;
                    // the cast assumes Game is a FenmevanGame.
                    var pGame = Game as FenmevanGame;
                    pGame.GameControls.RemoveSpells();
                    CharacterSend.CP_USE_ITEM(this, 1);
                }
                else return;
            }
            else if (Id == 18024 || Id == 18006 || Id == 18026)
            {
                var gs = Game.Services.GetService<GuiSystem>();
                if (Id == 18024)
                {
                    // Only abilities with Level above 0 that are not passive qualify; with none, a
                    // message is shown and nothing is sent.
                    var abilityOptions = new List<Ability>();
                    foreach (var ability in Account.Instance.Player.Abilities.GetList())
                        if (ability.Level > 0 && !ability.Data.passive)
                            abilityOptions.Add(ability);

                    if (abilityOptions.Count == 0)
                    {
                        await gs.ShowDialog(DbManager.FindMessage("NoSpells"), DialogType.OK);
                        return;
                    }

                    // The confirmation names the last qualifying ability in list order,
                    // substituted for "[x]" in the message text.
                    var lastSpell = abilityOptions.LastOrDefault();
                    var msg = DbManager.FindMessage("SingleSpellReset").Replace("[x]", lastSpell.Data.name);
                    var result = await gs.ShowDialog(msg, DialogType.Yes_No);
                    if (result != DialogResult.OK) return;

                    CharacterSend.CP_USE_ITEM(this, 1);
                }
                else
                {
                    var message = DbManager.FindMessage("ResetSpellsConfirm");
                    var result = await gs.ShowDialog(message, DialogType.Yes_No);
                    if (result == DialogResult.OK)
                    {
                        var pGame = Game as FenmevanGame;
                        pGame.GameControls.RemoveSpells();
                        CharacterSend.CP_USE_ITEM(this, 1);
                    }
                    else return;
                }
            }
            else if (Id == 18034)
            {
                // Opens SpellsScreen over the current screen; no use packet is sent from this
                // branch.
                var gs = Game.Services.GetService<GuiSystem>();
                var abilitiesScreen = new SpellsScreen(Game);
                gs.Screens.Add(abilitiesScreen);
                gs.ActiveScreen.Hide();
                abilitiesScreen.Show();
            }
            else
                CharacterSend.CP_USE_ITEM(this, 1);
        }

        /// <summary>
        /// True when any attached rune has the given AbilityId; an empty list gives false.
        /// </summary>
        internal bool HasRune(short ability)
        {
            return AttachedRunes.Any(f => f.AbilityId == ability);
        }

        /// <summary>
        /// Returns false only when equipment fails CanEquip; consumables and other items give true,
        /// and equipment whose slot is Null gives true without sending anything.
        /// </summary>
        public bool Activate()
        {
            if (Category == InventoryCategory.Consumable) Consume();
            else if (IsEquippable || Data.category == InventoryCategory.Rings ||
                     Data.category == InventoryCategory.Necklace)
            {
                if (CanEquip())
                {
                    // Data.time is set to 5 before the packet, which changes Time to 5000 for this
                    // item's Data.
                    Data.time = 5f;
                    var slot = GetEquipSlot(Category);
                    if (slot != EquipSlot.Null)
                        CharacterSend.CP_EQUIP_ITEM(this, slot);
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks run in order and the first failure returns false: equipment is refused in combat,
        /// while any ability on cooldown lists this EquipType in its equip array, and for a
        /// Secondary-slot item while no weapon type is set.
        /// </summary>
        internal bool CanEquip()
        {
            var secondary = Account.Instance.Player.Inventory.GetItem(EquipSlot.Secondary);
            if (IsEquippable || Data.category == InventoryCategory.Rings ||
                Data.category == InventoryCategory.Necklace)
            {
                if (Account.Instance.Player.Conditions.Has(ConditionIds.Combat, 0))
                {
                    ((FenmevanGame) Game).GameControls.HudText = DbManager.FindMessage("CannotEquipBattle");
                    return false;
                }

                // Cooldown abilities are compared by the integer value of EquipType against each
                // ability's equip list.
                var abilities = Account.Instance.Player.Abilities.GetList().Where(f => f.Cooldown > 0);
                if (abilities.Any(f => f.Data.equip.ToList().Contains((int) EquipType)))
                {
                    ((FenmevanGame) Game).GameControls.HudText = DbManager.FindMessage("CannotEquipCD");
                    return false;
                }

                if (GetEquipSlot(Category) == EquipSlot.Secondary &&
                    Account.Instance.Player.WeaponType == EquipType.None)
                {
                    var gs = Game.Services.GetService<GuiSystem>();
                    // The OK dialog is started but not awaited, so false returns while it is still
                    // showing.
                    var task = gs.ShowDialog(DbManager.FindMessage("EquipSecondary"), DialogType.OK);
                    return false;
                }
            }
            else
            {
                // For items outside the equippable range: a quiver needs a bow or crossbow weapon,
                // and with a bow any other typed Secondary item is refused.
                if (EquipType == EquipType.Quiver && Account.Instance.Player.WeaponType != EquipType.Bow &&
                    !Account.Instance.Player.WeaponType.Equals(EquipType.Crossbow))
                    return false;

                if (Account.Instance.Player.WeaponType.Equals(EquipType.Bow) &&
                    GetEquipSlot(Data.category) == EquipSlot.Secondary &&
                    EquipType != EquipType.None && EquipType != EquipType.Quiver)
                    return false;
            }

            // Accessory rules run after the checks above; id 12003 needs the player on a Track
            // tile and sets the MineCart mount, returning true before the dismount line.
            if (GetEquipSlot(Category) == EquipSlot.Accessory)
            {
                if (Id == 12003)
                {
                    if (Account.Instance.Player.Tile != TileTypes.Track)
                    {
                        var gs = Game.Services.GetService<GuiSystem>();
                        var task = gs.ShowDialog(DbManager.FindMessage("EquipTrack"), DialogType.OK);
                        return false;
                    }

                    Account.Instance.Player.Mount = MountIds.MineCart;
                    return true;
                }

                // Any other accessory dismounts a mounted player before the equip goes ahead.
                if (Account.Instance.Player.IsMounted) Account.Instance.Player.Mount = MountIds.None;
            }

            return true;
        }

        /// <summary>
        /// Clears any mount when an accessory is removed, mirroring the mount changes CanEquip
        /// makes.
        /// </summary>
        internal void Unequip()
        {
            if (GetEquipSlot(Category) == EquipSlot.Accessory && Account.Instance.Player.Mount != MountIds.None)
                Account.Instance.Player.Mount = MountIds.None;
        }
    }
}
