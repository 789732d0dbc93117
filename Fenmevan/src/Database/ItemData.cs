/*
 * Holds one item's definition as JSON-mapped properties and derives game rules from those raw
 * fields. The id range 2001–12000 decides slotting and upgrading, and the single-letter `mat` and
 * `matReq` codes are turned into `MaterialType` values. `GetEquipSlot` maps an equipment kind to
 * the slot it occupies. `Clone` gives a per-use copy that still shares its collections with the
 * source.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Fenmevan.Utils;
using System;
using System.Collections.Generic;
using Fenmevan.Utils.Const;

namespace Fenmevan.Database
{
    public class ItemData
    {
        /// <summary>
        /// Both bounds are exclusive, so id 2000 is not upgradable but 2001 is; items outside the
        /// range still qualify if their category is Runes.
        /// </summary>
        [JsonIgnore] public bool IsUpgradable => (itemId > 2000 && itemId < 12001) || category == InventoryCategory.Runes;
        [JsonIgnore] public MaterialType MaterialType => GetMatType(mat);
        /// <summary>
        /// Uses the same id range as `IsUpgradable` but without the rune clause, and has no
        /// `JsonIgnore`, so it is written out on serialization.
        /// </summary>
        public bool IsSlotted => itemId > 2000 && itemId < 12001;
        public short itemId { get; set; }
        public string className { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
        public InventoryCategory category { get; set; }
        public int maxStack { get; set; }
        public float price { get; set; }
        public int sellPrice { get; set; }
        public string currency { get; set; }
        public string equipType1 { get; set; }
        public string equipType2 { get; set; }
        public byte maxRune { get; set; }
        public Dictionary<string, float> bonus { get; set; } = new Dictionary<string, float>();
        public float time { get; set; }
        public int points { get; set; }
        public string mat { get; set; }
        public string matReq { get; set; }
        public Dictionary<string, float> req { get; set; } = new Dictionary<string, float>();
        public EquipType[] equip { get; set; }
        public short ability { get; set; }
        public List<ItemStats> values { get; set; }

        /// <summary>
        /// Only the codes "b", "l" and "a" are recognised; any other string, including null, yields
        /// `Unknown`.
        /// </summary>
        private MaterialType GetMatType(string matString)
        {
            switch (matString)
            {
                case "b": return MaterialType.Normal;
                case "l": return MaterialType.Legendary;
                case "a": return MaterialType.Aurum;
                default: return MaterialType.Unknown;
            }
        }

        /// <summary>
        /// Parses "code:count" pairs separated by ';', e.g. "b:5;l:2;" gives Normal=5 and
        /// Legendary=2, with the empty trailing segment skipped. A repeated material throws from
        /// `Add`, a pair without ':' throws an index error, and a non-numeric count throws from
        /// `Convert.ToInt32`.
        /// </summary>
        internal Dictionary<MaterialType, int> GetMatRequirements()
        {
            Dictionary<MaterialType, int> req = new Dictionary<MaterialType, int>();
            if (!string.IsNullOrEmpty(matReq))
            {
                string[] reqStrings = matReq.Split(';');
                foreach (string materials in reqStrings)
                {
                    if (!string.IsNullOrEmpty(materials))
                    {
                        string[] matData = materials.Split(':');
                        req.Add(GetMatType(matData[0]), Convert.ToInt32(matData[1]));
                    }
                }
            }
            return req;
        }

        /// <summary>
        /// Uses the enum argument, not the string property of the same name. Every ring maps to
        /// `Ring1`, and unlisted kinds map to `Null`.
        /// </summary>
        public EquipSlot GetEquipSlot(EquipType equipType1)
        {
            switch (equipType1)
            {
                case EquipType.Sword:
                case EquipType.ThrowingKnife:
                case EquipType.Wand:
                case EquipType.Bow:
                case EquipType.Axe:
                case EquipType.Spear:
                case EquipType.SlingShot:
                case EquipType.Crossbow:
                case EquipType.Musical: return EquipSlot.Weapon;
                case EquipType.Quiver:
                case EquipType.Shield:
                case EquipType.Book:
                case EquipType.Orb:
                case EquipType.Vambrace: return EquipSlot.Secondary;
                case EquipType.Helmet:
                case EquipType.Hat: return EquipSlot.Helmet;
                case EquipType.Boots: return EquipSlot.Boots;
                case EquipType.LightArmor:
                case EquipType.HeavyArmor: return EquipSlot.Armor;
                case EquipType.Ring: return EquipSlot.Ring1;
                case EquipType.Necklace: return EquipSlot.Necklace;
                case EquipType.Accessory: return EquipSlot.Accessory;
                default: return EquipSlot.Null;
            }
        }

        internal ItemData Clone()
        {
            // The copy is shallow, so `bonus`, `req`, `equip` and `values` are shared with the
            // original and changes to their contents show in both.
            return (ItemData)MemberwiseClone();
        }
    }
}
