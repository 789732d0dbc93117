/*
 * Shows an item's atlas image beside a count label and raises Click whenever either one is
 * released under the pointer. When Clickable is set, it also opens an OK dialog that describes the
 * item's tier and level. The one-argument constructor makes a hidden, empty control that SetItem
 * fills later. SetItem rebuilds the image and label and shows the control only when the item's
 * level within its tier is 5, with tier and level taken from Upgrade in groups of five.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Controls
{
    public class RuneControl : StackPanel
    {
        private int _amount;
        public event EventHandler Click;
        Label _matlabel;
        Game _game;
        Item _item;

        public int Amount 
        { 
            get
            {
                return _amount;
            } 
            // The setter writes to the current count label, so a label must already exist. The
            // item constructor, or a SetItem call with an item, provides it.
            set
            {
                _amount = value;
                _matlabel.Text = Amount.ToString();
            } 
        }
        public bool Clickable { get; internal set; }

        public RuneControl(Game game, Item item)
        {
            _game = game;
            _item = item;
            Orientation = Orientation.Horizontal;
            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Left;

            Image img = new Image(GameConfig.Atlas.GetRegion(item.Data.name));
            _matlabel = new Label()
            {
                BackgroundColor = Color.Transparent,              
                HorizontalTextAlignment = HorizontalAlignment.Centre,
                VerticalTextAlignment = VerticalAlignment.Top,
                Text = "1"
            };
            // This constructor adds the image and the count label and hooks their pointer handlers.
            img.PointerUp += OnPointUp;
            _matlabel.PointerUp += OnPointUp;
            Items.Add(img);
            Items.Add(_matlabel);
        }        

        /// <summary>
        /// Starts hidden with no children; a SetItem call with an item adds them.
        /// </summary>
        public RuneControl(Game game)
        {
            _game = game;
            Orientation = Orientation.Horizontal;
            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Left;
            IsVisible = false;
        }

        internal void SetItem(Item item)
        {
            _item = item;
            // A null item only hides the control and leaves the previous children in place.
            if (item == null)
            {
                IsVisible = false;
            }
            else
            {
                // The children are rebuilt, so the label shows 1 again until Amount is set.
                Items.Clear();
                Image img = new Image(GameConfig.Atlas.GetRegion(item.Data.name));
                _matlabel = new Label()
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalTextAlignment = HorizontalAlignment.Centre,
                    VerticalTextAlignment = VerticalAlignment.Top,
                    Text = "1"
                };
                img.PointerUp += OnPointUp;
                _matlabel.PointerUp += OnPointUp;
                Items.Add(img);
                Items.Add(_matlabel);
                // This is the level within a tier of five. Upgrade 7 gives ceil(1.4) = 2, so 7 - 5
                // = 2. Upgrade 10 gives 10 - 5 = 5 and is shown. Upgrade 0 gives 0 - (-1) * 5 = 5
                // and is shown too.
                short upgrade = (short)(item.Upgrade - (Math.Ceiling(item.Upgrade / 5.0f) - 1) * 5);
                if (upgrade == 5)
                    IsVisible = true;
                else
                    IsVisible = false;
            }
        }

        public override bool OnPointerUp(IGuiContext context, PointerEventArgs args)
        {
            return base.OnPointerUp(context, args);
        }

        private void OnPointUp(object sender, PointerEventArgs e)
        {
            // Click is raised on every release; the info dialog opens only when Clickable is set.
            Click?.Invoke(this, EventArgs.Empty);
            if (Clickable)
            ShowInfo();
        }

        private async void ShowInfo()
        {
            // Upgrade 7 gives tier 2 and level 2, so the text holds "1 (T2L2) " and the class name
            // between the Req2 and Rune texts.
            int tier = (int)Math.Ceiling(_item.Upgrade / 5.0f);

            short upgrade = (short)(_item.Upgrade - (Math.Ceiling(_item.Upgrade / 5.0f) - 1) * 5);

            string message = DbManager.FindMessage("Req2") + "1 (T" + tier + "L" + upgrade + ") " + _item.Data.className + DbManager.FindMessage("Rune");

            GeneralDialog dlg = new GeneralDialog(DialogType.OK, message);

            GuiSystem gs = _game.Services.GetService<GuiSystem>();

            // The active screen is saved before the dialog is added and restored after the dialog
            // closes.
            Screen currentScreen = gs.ActiveScreen;

            gs.Screens.Add(dlg);

            await dlg.ShowDialog();

            gs.ActiveScreen = currentScreen;
        }
    }    
}
