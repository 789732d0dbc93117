/*
 * Lets the player pick one piece of equipment that still has free rune slots and one rune from the
 * inventory, then embeds the rune into it. The constructor builds the starting lists of equipment
 * and runes. Show calls LoadDialog, which builds the layout and fills the two lists. Checking an
 * entry in either list refilters the other list to compatible entries and clears any selection
 * that drops out of it. OK is enabled only while both sides are selected; it asks for
 * confirmation, sends the embed request, updates the local equipment and closes the dialog.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Gui.Dialogs;

public class EmbedRuneDialog : DialogScreen
{
    /// <summary>
    /// Re-entry guard: ItemChecked unchecks the other buttons, and each change raises
    /// CheckedStateChanged again, so those nested calls return at once.
    /// </summary>
    private bool _isChecking;
    private readonly Game _game;
    private readonly Player _player;
    /// <summary>
    /// Both selections survive repopulation of the lists, so PopulateOffer can re-check their
    /// buttons.
    /// </summary>
    private Item _selectedRune;
    private Item _selectedEquip;
    private ItemDescriptorControl _itemDesc;
    public List<Item> Items { get; private set; }
    public List<Item> Runes { get; private set; }

    public EmbedRuneDialog(Game game)
    {
        _game = game;
        _player = Account.Instance.Player;
        Name = "EmbedRuneDialog";
        // Equipment qualifies when its Upgrade is positive and exceeds its attached rune count:
        // Upgrade 3 with 2 runes qualifies, 3 with 3 does not. Inventory items come from a
        // dictionary's values, and equipped items are appended to them.
        Items = _player.Inventory.GetItems(f => f.IsEquippable && f.Upgrade > 0 && f.AttachedRunes.Count < f.Upgrade).Values.ToList();
        Items.AddRange(_player.Inventory.GetEquip(f => f.IsEquippable && f.Upgrade > 0 && f.AttachedRunes.Count < f.Upgrade));
        Runes = _player.Inventory.GetItems(f => f.Category == InventoryCategory.Runes).Values.ToList();
    }

    private void LoadDialog()
    {
        _itemDesc = new ItemDescriptorControl(_game)
        {
            Size = new Size(Math.Min(GameConfig.GuiWidth, 360), 160)
        };
        // The names ItemsPanel1 and ItemsPanel2 are looked up by SetItems1, SetItems2 and
        // ItemChecked, which uses them to tell which list a click came from, so renaming either
        // panel breaks that logic.
        var itemsPanel = new StackPanel
        {
            Name = "ItemsPanel1",
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Width = (GameConfig.GuiWidth / 2) - 30,
        };
        var scroll = new SliderPanel()
        {
            VerticalAlignment = VerticalAlignment.Top,
            Orientation = Orientation.Vertical,
            Items =
                        {
                            itemsPanel
                        },
            Size = new Size((GameConfig.GuiWidth / 2) - 10, GameConfig.GuiHeight - 270),
        };
        var itemsPanel2 = new StackPanel
        {
            Name = "ItemsPanel2",
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Width = (GameConfig.GuiWidth / 2) - 30,
        };
        var scroll2 = new SliderPanel()
        {
            VerticalAlignment = VerticalAlignment.Top,
            Orientation = Orientation.Vertical,
            Items =
                        {
                            itemsPanel2
                        },
            Size = new Size((GameConfig.GuiWidth / 2) - 10, GameConfig.GuiHeight - 270),
        };

        // The OK button starts disabled and is later found by its name OKbtn in
        // EndableDisableOKButton.
        var btn = Skin.Default.Create<Button>("square-button", c =>
        {
            c.Text = DbManager.FindMessage("OK");
            c.Size = new Size(110, 48);
            c.Clicked += OK;
            c.Name = "OKbtn";
            c.IsEnabled = false;
        });
        var plate = new HeaderControl(DbManager.FindMessage("EmbedRune"));
        var stackPanel = new StackPanel { Orientation = Orientation.Vertical};
        stackPanel.VerticalAlignment = VerticalAlignment.Top;
        stackPanel.Items.Add(plate);
        // mainPanel and later buttons are the same Items collection of stackPanel, so the vertical
        // order is header, the two lists, the item description, then the buttons.
        var mainPanel = stackPanel.Items;
        var itemsStack = new StackPanel { Orientation = Orientation.Horizontal};
        itemsStack.VerticalAlignment = VerticalAlignment.Top;
        var stackPanelItems = itemsStack.Items;
        var equipSrtack = new StackPanel { Orientation = Orientation.Vertical};
        equipSrtack.VerticalAlignment = VerticalAlignment.Top;
        equipSrtack.Items.Add(Skin.Default.Create<StackPanel>("stack-panel", c =>
        {
            c.Items.Add(Skin.Default.Create<Label>("white-label", d =>
            {
                d.Text = DbManager.FindMessage("Equipment");
            }));
            c.Size = new Size((GameConfig.GuiWidth / 2) - 40, 24);
        }));
        equipSrtack.Items.Add(scroll);
        stackPanelItems.Add(equipSrtack);
        var runesSrtack = new StackPanel { Orientation = Orientation.Vertical};
        runesSrtack.VerticalAlignment = VerticalAlignment.Top;
        runesSrtack.Items.Add(Skin.Default.Create<StackPanel>("stack-panel", c =>
        {
            c.Items.Add(Skin.Default.Create<Label>("white-label", d =>
            {
                d.Text = DbManager.FindMessage("Runes");
            }));
            c.Size = new Size((GameConfig.GuiWidth / 2) - 40, 24);
        }));
        runesSrtack.Items.Add(scroll2);
        stackPanelItems.Add(runesSrtack);
        mainPanel.Add(itemsStack);
        stackPanel.Items.Add(_itemDesc);
        var buttons = stackPanel.Items;
        var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal};
        buttonPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
        {
            c.Text = DbManager.FindMessage("Cancel");
            c.Size = new Size(110, 48);
            c.BackgroundColor = Color.Red;
            c.Clicked += (sender, args) => Cancel();
        }));
        // An empty 100-wide label acts as a spacer between Cancel and OK.
        buttonPanel.Items.Add(new Label() { Width = 100 });
        buttonPanel.Items.Add(btn);
        buttons.Add(buttonPanel);

        var border = stackPanel;

        var finalPanel = Skin.Default.Create<StackPanel>("dialog", c =>
        {
            c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight);
        });
        finalPanel.Items.Add(border);

        Content = finalPanel;

        // The lists are filled by looking panels up by name, so this runs only after the layout
        // has been assigned to Content.
        if (Items != null && Items.Count > 0)
            SetItems1(Items.ToList());
        if (Runes != null && Runes.Count > 0)
            SetItems2(Runes.ToList());
    }

    public void SetItems1(List<Item> items)
    {
        var itemsPanel = FindControl<StackPanel>("ItemsPanel1");
        PopulateOffer(items, itemsPanel);
    }
    public void SetItems2(List<Item> items)
    {
        var itemsPanel = FindControl<StackPanel>("ItemsPanel2");
        PopulateOffer(items, itemsPanel);
    }

    /// <summary>
    /// Rebuilds a list with one ItemButton per item and re-checks the button whose item is the
    /// current rune or equipment selection. That match compares references, not WorldId.
    /// </summary>
    private void PopulateOffer(List<Item> items, StackPanel itemsPanel)
    {
        itemsPanel.Items.Clear();
        foreach (var item in items)
        {
            var btn = new ItemButton(item);
            if (item == _selectedRune || item == _selectedEquip)
                btn.IsChecked = true;
            btn.CheckedStateChanged += (sender, args) => ItemChecked(btn, itemsPanel);
            itemsPanel.Items.Add(btn);
        }
        // Treats each button as 50 wide and each row as 50 high. For example, 10 items in a
        // 290-wide panel gives 500 / 290 = 1.72, which rounds up to 2 rows and a height of 100.
        itemsPanel.Height = (int)Math.Ceiling((float)items.Count * 50 / itemsPanel.Width) * 50;
        itemsPanel.InvalidateMeasure();
    }

    private void ItemChecked(ItemButton btn, StackPanel itemsPanel)
    {
        if (_isChecking)
            return;
        _isChecking = true;
        var item = (Item)btn.Tag;
        // Every child is cast to ItemButton. Buttons other than the clicked one are unchecked by
        // Name, and the events this raises are absorbed by _isChecking.
        foreach (ItemButton control in itemsPanel.Items)
            if (btn.Name != control.Name && control.IsChecked) 
                control.IsChecked = false;
        if (itemsPanel.Name == "ItemsPanel1")
        {
            // Clicking the already selected equipment again deselects it and restores the full
            // rune list. Item becomes null, so the description clears.
            if (_selectedEquip?.WorldId == item.WorldId)
            {
                _selectedEquip = null;
                item = null;
                Runes = _player.Inventory.GetItems(f => f.Category == InventoryCategory.Runes).Values.ToList();
                SetItems2(Runes);
            }
            else
            {
                _selectedEquip = item;
                // Keeps runes whose equip list contains this equipment's EquipType, then drops
                // runes already attached to it. It also drops runes whose tier ceil(Upgrade / 5)
                // exceeds maxRune: Upgrade 7 gives tier 2, which needs a maxRune of at least 2.
                Runes = _player.Inventory.GetItems(f => f.Category == InventoryCategory.Runes && f.Data.equip.Contains(item.EquipType)).Values.ToList();
                foreach (var rune in Runes.ToList())
                {
                    if (_selectedEquip.AttachedRunes.Any(f => f.MatchesRune(rune.Id)))
                        Runes.Remove(rune);
                }
                Runes = Runes.Where(f => (int)Math.Ceiling((float)f.Upgrade / 5) <= _selectedEquip.Data.maxRune).ToList();
            }
            SetItems2(Runes);
            // A rune selected earlier that the new filter excluded is forgotten, so OK cannot pair
            // incompatible items.
            if (!Runes.Contains(_selectedRune))
                _selectedRune = null;
        }
        else
        {
            if (_selectedRune?.WorldId == item.WorldId)
            {
                _selectedRune = null;
                item = null;
                Items = _player.Inventory.GetItems(f => f.IsEquippable && f.Upgrade > 0 && f.AttachedRunes.Count < f.Upgrade).Values.ToList();
                Items.AddRange(_player.Inventory.GetEquip(f => f.IsEquippable && f.Upgrade > 0 && f.AttachedRunes.Count < f.Upgrade));
                SetItems1(Items);
            }
            else
            {
                _selectedRune = item;
                // Mirror of the equipment branch: equipment must have its EquipType in the rune's
                // equip list and a maxRune of at least the rune's tier, e.g. Upgrade 11 gives tier
                // 3.
                var tier = (int)Math.Ceiling(_selectedRune.Upgrade / 5f);
                Items = _player.Inventory.GetItems(f => f.IsEquippable && f.Upgrade > 0 && f.AttachedRunes.Count < f.Upgrade
                    && item.Data.equip.Contains(f.EquipType)).Values.ToList();
                Items.AddRange(_player.Inventory.GetEquip(f => f.IsEquippable 
                    && f.Upgrade > 0 && f.AttachedRunes.Count < f.Upgrade 
                    && item.Data.equip.Contains(f.EquipType)));
                Items = Items.Where(f => f.Data.maxRune >= tier).ToList();
                SetItems1(Items);
                if (!Items.Contains(_selectedEquip))
                    _selectedEquip = null;
            }
        }
        // Shows the newly selected item, or nothing after a deselect.
        _itemDesc.Item1 = item;
        // The guard is released before the OK state is recomputed, so later user clicks are
        // handled again.
        _isChecking = false;
        EndableDisableOKButton();
    }

    private void ItemClicked(object sender, EventArgs e)
    {
        Button btn = (Button)sender;
        _itemDesc.Item1 = (Item)btn.Tag;
    }

    private void EndableDisableOKButton()
    {
        var btn = FindControl<Button>("OKbtn");
        if (_selectedEquip != null && _selectedRune != null)
            btn.IsEnabled = true;
        else
            btn.IsEnabled = false;
    }

    /// <summary>
    /// This async void click handler relies on both selections being set, which the enabled state
    /// of OK guarantees. The tier is checked once more against maxRune before asking for
    /// confirmation.
    /// </summary>
    private async void OK(object sender, EventArgs e)
    {
        Button btn = (Button)sender;
        var gs = _game.Services.GetService<GuiSystem>();
        var tier = (int)Math.Ceiling(_selectedRune.Upgrade / 5f);
        if (tier > _selectedEquip.Data.maxRune)
        {
            await gs.ShowDialog(DbManager.FindMessage("MaxRuneViolation"), DialogType.OK);
            return;
        }
        // Only a Yes, reported as DialogResult.OK, proceeds.
        if (await gs.ShowDialog(DbManager.FindMessage("EmbedRuneCheck"), DialogType.Yes_No) == DialogResult.OK)
        {
            // After sending the request, the new rune is added to the local equipment at once,
            // without waiting for a server reply, and OnEquipChanged notifies listeners before the
            // dialog closes itself.
            CharacterSend.CP_EMBED_RUNE(_selectedEquip, _selectedRune);
            _selectedEquip.AttachedRunes.Add(new RuneData(_selectedRune.Id, _selectedRune.Upgrade, _selectedRune.CanUpgradeTier));
            _player.Inventory.OnEquipChanged();
            DialogResult = DialogResult.OK;
            if (Parent != null)
                Parent.Screens.Remove(this);
        }
    }

    /// <summary>
    /// Closes the dialog with a Cancel result and removes it from its parent's screen list when it
    /// has one.
    /// </summary>
    private void Cancel()
    {
        DialogResult = DialogResult.Cancel;
        if (Parent != null)
            Parent.Screens.Remove(this);
    }

    /// <summary>
    /// The layout is built here rather than in the constructor, so it exists before base.Show runs.
    /// </summary>
    public override void Show()
    {
        LoadDialog();
        base.Show();
    }

    public override void OnKeyPressed(KeyboardEventArgs args)
    {
        // Escape cancels the dialog, but the key still passes on to the base handler.
        if (args.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
            Cancel();
        base.OnKeyPressed(args);
    }
}
