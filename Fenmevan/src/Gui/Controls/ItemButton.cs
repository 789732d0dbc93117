/*
 * Toggle button, 50 by 50, that shows either an inventory item or a character skin, with an amount
 * or price label, an optional corner icon and a row of rune slot icons. The item constructors tag
 * the button with the item and name it by WorldId, which InventoryControl uses to find and tell
 * apart buttons. The skin constructor cuts a frame from one of three character sheets and tags the
 * button with the skin instead. SetSlots works out how many slot icons to draw and which are
 * filled; Draw paints the normal button and then overlays those icons.
 */
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
using System;

namespace Fenmevan.Gui.Controls
{
    public class ItemButton : ToggleButton
    {
        private delegate void CheckEventDelegate(ItemButton btn);

        /// <summary>
        /// Number of rune slots in the item's current tier of five, from 0 to 5.
        /// </summary>
        private int _upgrade;
        private int _filledRuneCount;
        private TextureRegion2D _emptySlotIcon;
        private TextureRegion2D[] _slotIcons;
        private Item _item;
        /// <summary>
        /// Called on every checked state change of a button built with the named constructor; its
        /// return value is ignored.
        /// </summary>
        private Func<ToggleButton, bool> _onSlotchecked;

        public ItemButton()
        {
            Skin.GetStyle("toggle-button").Apply(this);
            Size = new Size(50, 50);
            Font = GameConfig.Fonts["smallFont"];
            ImageSize = new Size2(32, 32);
            TextOffset = new Vector2(15, 15);
            VerticalAlignment = VerticalAlignment.Top;
            Margin = new Thickness(4);
            TextClipping = false;
            HotIconOffset = new Point(-12, -12);
        }

        public ItemButton(SkinTypes skin, TextureRegion2D purchaseIcon)
        {
            int offset = 0;
            TextureAtlas texAtlas = null;
            // The skin location picks the sheet: below 102 the first, 102 to 203 the second with
            // 1224 frames subtracted, 204 and above the third with 2448 subtracted. Each location
            // takes 12 frames, so location 102 maps to frame 0 of the second sheet.
            if (skin.Location < 102)
            {
                texAtlas = TextureAtlas.Create("Animations/character", GameConfig.Textures["characters"], 20, 20);
            }
            if (skin.Location >= 102 && skin.Location < 204)
            {
                offset = 1224;
                texAtlas = TextureAtlas.Create("Animations/character2", GameConfig.Textures["characters2"], 20, 20);
            }
            else if (skin.Location >= 204)
            {
                offset = 2448;
                texAtlas = TextureAtlas.Create("Animations/character3", GameConfig.Textures["characters3"], 20, 20);
            }
            var region = new TextureRegion2D(skin.Id.ToString(), texAtlas.Texture, texAtlas.GetRegion((short)skin.Location * 12 - offset).Bounds);

            Image = region;
            Skin.GetStyle("toggle-button").Apply(this);
            Size = new Size(50, 50);
            Font = GameConfig.Fonts["smallFont"];
            ImageSize = new Size2(40, 40);
            VerticalAlignment = VerticalAlignment.Top;
            Margin = new Thickness(4);
            TextClipping = false;
            // A purchased skin shows no price and no purchase icon.
            Text = skin.Purchased ? "" : skin.Price.ToString();
            TextOffset = new Vector2(0, 25);
            HotIconOffset = new Point(-18, 22);
            ClipPadding = new Thickness(-10, -10);
            HotIcon = skin.Purchased ? null : purchaseIcon;
            Tag = skin;
        }
        public ItemButton(Item item)
        {
            _item = item;
            Skin.GetStyle("toggle-button").Apply(this);
            Name = item.WorldId.ToString();
            Tag = item;
            Size = new Size(50, 50);
            Text = item.Amount > 1 ? item.Amount.ToString() : "";
            Font = GameConfig.Fonts["smallFont"];
            Image = item.GetImage();
            ImageSize = new Size2(32, 32);
            // Centres the label around x = 20; a label 10 pixels wide gets an x offset of 15.
            var textSize = Font.MeasureString(Text, new Vector2(1, 1));
            TextOffset = new Vector2(-textSize.Width / 2 + 20, 15);
            VerticalAlignment = VerticalAlignment.Top;
            Margin = new Thickness(4);
            TextClipping = false;
            HotIcon = !item.IsTradable ? GameConfig.Atlas.GetRegion("non-tradable") : null;
            HotIconOffset = new Point(-12, -12);
            // A non-upgradable item shows this icon instead of the non-tradable one, moved down to
            // the lower corner.
            if (!item.CanUpgradeTier)
            {
                HotIcon = GameConfig.Atlas.GetRegion("non-upgradable");
                HotIconOffset = new Point(-12, 12);
            }
            // Loaded before SetSlots, which uses it to fill every slot first.
            _emptySlotIcon = GameConfig.Atlas.GetRegion("rune-empty");
            SetSlots(item);
        }

        public ItemButton(string name, Item item, Func<ToggleButton, bool> checkEvent) : this(item)
        {
            Name = name;
            _onSlotchecked = checkEvent;
            // Passes this button, not the sender, to the callback.
            CheckedStateChanged += (object sender, EventArgs args) => _onSlotchecked(this);
        }

        /// <summary>
        /// The slot array is rebuilt for the new item, so any slot the new item does not fill shows
        /// as empty.
        /// </summary>
        public void SetItem(Item item)
        {
            _item = item;
            Name = item.WorldId.ToString();
            Tag = item;
            Text = item.Amount > 1 ? item.Amount.ToString() : "";
            // Measured with the font set by the constructor, so SetItem suits buttons built from
            // an item.
            var textSize = Font.MeasureString(Text, new Vector2(1, 1));
            TextOffset = new Vector2(-textSize.Width / 2 + 20, 15);
            Image = item.GetImage();
            HotIcon = !item.IsTradable ? GameConfig.Atlas.GetRegion("non-tradable") : null;
            SetSlots(item);
        }

        /// <summary>
        /// Builds the rune slots for the item; a slot it does not fill shows as empty.
        /// </summary>
        private void SetSlots(Item item)
        {
            // Slots are the upgrade level within its group of five: Upgrade 7 gives 7 - (2 - 1) *
            // 5 = 2, Upgrade 10 gives 5, Upgrade 5 gives 5, and a non-upgradable item gives 0.
            _upgrade = item.IsUpgradable && item.Upgrade > 0 ? item.Upgrade - ((int)Math.Ceiling(item.Upgrade / 5f) - 1) * 5 : 0;
            _filledRuneCount = item.AttachedRunes.Count;
            _slotIcons = new TextureRegion2D[_upgrade];
            for (int i = 0; i < _slotIcons.Length; i++)
                _slotIcons[i] = _emptySlotIcon;

            if (item.IsEquippable)
            {
                // Runes fill slots from the left, each with the icon for its own tier: a rune at
                // upgrade 12 uses "rune-fill3".
                for (int i = 0; i < item.AttachedRunes.Count; i++)
                {
                    RuneData rune = item.AttachedRunes[i];
                    int runeLevel = (int)Math.Ceiling(rune.Upgrade / 5f);
                    _slotIcons[i] = GameConfig.Atlas.GetRegion("rune-fill" + runeLevel);
                }
            }
            else if (item.Id > 22000 && item.Id < 24000)
            {
                int runeLevel = (int)Math.Ceiling(item.Upgrade / 5f);
                for (int i = 0; i < _upgrade; i++)
                    _slotIcons[i] = GameConfig.Atlas.GetRegion("rune-fill" + runeLevel);
            }
        }

        public override void Draw(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle? clippingRectange)
        {
            base.Draw(context, renderer, deltaSeconds, clippingRectange);
            // Items without slots draw only the base button.
            if (_upgrade > 0)
                DrawUpgradeIcon(context, renderer, deltaSeconds, clippingRectange);
        }

        protected virtual void DrawUpgradeIcon(IGuiContext context, IGuiRenderer renderer, float deltaSeconds, Rectangle? clippingRectangle)
        {
            // Equippable items draw 10-pixel icons 35 pixels below the top; other items draw
            // 8-pixel icons along the top edge.
            var upgradeSize = _item.IsEquippable ? 10 : 8;
            var offsetY = _item.IsEquippable ? 35 : 0;
            var size = new Size(upgradeSize, upgradeSize);
            var clip = ClippingRectangle.Expand(4);

            var destinationRectangle =
                LayoutHelper.AlignRectangle(HorizontalAlignment.Left, VerticalAlignment.Top, size, BoundingRectangle);

            var pos = new Point(destinationRectangle.Location.X, destinationRectangle.Location.Y);
            for (int i = 0; i < _slotIcons.Length; i++)
            {
                var icon = _slotIcons[i];
                // Icons sit side by side from the top-left corner, so five 10-pixel slots span the
                // full 50-pixel width.
                destinationRectangle.Location = new Point(pos.X + i * upgradeSize, pos.Y + offsetY);
                renderer.DrawRegion(icon, destinationRectangle, Color.White, clip);
            }
        }

    }
}
