/*
 * Makes Const usable by that short name in every file of the project and declares two plain data
 * types: ItemStats, a set of settable float stats, and ItemClickedEventArgs, which pairs an Item
 * with whether it was selected.
 */
global using Const = Fenmevan.Utils.Const;
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;

/// <summary>
/// Each stat is 0 until it is set.
/// </summary>
public class ItemStats {
    public float agi { get; set; }
    public float def { get; set; }
    public float str { get; set; }
    public float mag { get; set; }
    public float dex { get; set; }
    public float acc { get; set; }
    public float hp { get; set; }
    public float mp { get; set; }
    public float speed { get; set; }
    public float critX { get; set; }
    public float critY { get; set; }
    public float atkRate { get; set; }
    public float block { get; set; }
    public float atk { get; set; }
    public float armor { get; set; }
    public float x { get; set; }
    public float val { get; set; }
    public float wpn { get; set; }
    public float dur { get; set; }
}

public class ItemClickedEventArgs {
    public Item Item { get; set; }
    public bool IsSelected { get; set; }
    public ItemClickedEventArgs(Item item, bool isSelected) {
        Item = item;
        IsSelected = isSelected;
    }
}
