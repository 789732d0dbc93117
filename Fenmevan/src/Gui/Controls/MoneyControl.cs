/*
 * Shows a currency amount as an icon plus a number label. The icon comes from the atlas region
 * "nummus" or "halloween-candy", or else from the image of an Item built with 32001. Three
 * constructors build the same two children from a parsed string, an enum, or nothing. Construct
 * later clears and rebuilds them with a float amount. A tap on either child goes to OnPointUp,
 * which opens an info dialog when Clickable is set and then raises Click.
 */
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Controls {
    public class MoneyControl : StackPanel {

        public event EventHandler Click;

        /// <summary>
        /// Stored as float and shown with float ToString, so 12.5 displays as "12.5". The setter
        /// changes only the label text, not the icon.
        /// </summary>
        public float Amount {
            get {
                return _amount;
            }
            set {
                _amount = value;
                _moneylabel.Text = Amount.ToString();
            }
        }

        /// <summary>
        /// Defaults to false, so taps only raise Click until code in this assembly enables the
        /// dialog.
        /// </summary>
        public bool Clickable { get; internal set; }

        private float _amount;
        private Label _moneylabel;
        private Game _game;

        /// <summary>
        /// Enum.TryParse is case-sensitive here and its result is ignored. On failure currency
        /// holds the enum's default value, and the icon follows whichever branch that value
        /// matches.
        /// </summary>
        public MoneyControl(Game game, int amount, string currencyString) {
            _game = game;
            _amount = amount;
            Orientation = Orientation.Horizontal;
            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Left;

            Image goldIcon = null;
            CurrencyType currency;
            Enum.TryParse(currencyString, out currency);

            if (currency == CurrencyType.nummus)
                goldIcon = new Image(GameConfig.Atlas.GetRegion("nummus"));
            else if (currency == CurrencyType.candy)
                goldIcon = new Image(GameConfig.Atlas.GetRegion("halloween-candy"));
            else {
                // Fallback icon for any currency other than nummus or candy: the image of an Item
                // created with 0, 32001, 1.
                var item = new Item(_game, 0, 32001, 1);
                goldIcon = new Image(item.GetImage());
            }


            _moneylabel = new Label() {
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = HorizontalAlignment.Centre,
                VerticalTextAlignment = VerticalAlignment.Top,
                Text = amount.ToString()
            };

            goldIcon.PointerUp += OnPointUp;
            _moneylabel.PointerUp += OnPointUp;

            Items.Add(goldIcon);
            Items.Add(_moneylabel);

        }

        /// <summary>
        /// Builds the same layout as the string overload but skips parsing.
        /// </summary>
        public MoneyControl(Game game, int amount, CurrencyType currency) {
            _game = game;
            _amount = amount;
            Orientation = Orientation.Horizontal;
            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Left;

            Image goldIcon = null;
            

            if (currency == CurrencyType.nummus)
                goldIcon = new Image(GameConfig.Atlas.GetRegion("nummus"));
            else if (currency == CurrencyType.candy)
                goldIcon = new Image(GameConfig.Atlas.GetRegion("halloween-candy"));
            else {
                var item = new Item(_game, 0, 32001, 1);
                goldIcon = new Image(item.GetImage());
            }

            _moneylabel = new Label() {
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = HorizontalAlignment.Centre,
                VerticalTextAlignment = VerticalAlignment.Top,
                Text = amount.ToString()
            };

            goldIcon.PointerUp += OnPointUp;
            _moneylabel.PointerUp += OnPointUp;

            Items.Add(goldIcon);
            Items.Add(_moneylabel);

        }

        /// <summary>
        /// Takes no amount: _amount stays 0, the label reads "0", and the icon is always the Item
        /// image.
        /// </summary>
        public MoneyControl(Game game) {
            _game = game;
            Orientation = Orientation.Horizontal;
            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Left;

            Image goldIcon = null;


            var item = new Item(_game, 0, 32001, 1);
            goldIcon = new Image(item.GetImage());


            _moneylabel = new Label() {
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = HorizontalAlignment.Centre,
                VerticalTextAlignment = VerticalAlignment.Top,
                Text = "0"
            };

            goldIcon.PointerUp += OnPointUp;
            _moneylabel.PointerUp += OnPointUp;

            Items.Add(goldIcon);
            Items.Add(_moneylabel);

        }

        /// <summary>
        /// Only delegates to the base class. The tap handling lives in the child PointerUp
        /// subscriptions.
        /// </summary>
        public override bool OnPointerUp(IGuiContext context, PointerEventArgs args) {
            return base.OnPointerUp(context, args);
        }

        /// <summary>
        /// Same order as the material control: the dialog, if any, starts first, and Click fires
        /// without waiting for it to close.
        /// </summary>
        private void OnPointUp(object sender, PointerEventArgs e) {
            if(Clickable)
                ShowInfo();
            Click?.Invoke(this, EventArgs.Empty);
        }

        private async void ShowInfo() {

            // The suffix is always " aurum", whatever currency icon is shown.
            string message = DbManager.FindMessage("Req2") + Amount.ToString() + " aurum";
            GeneralDialog dlg = new GeneralDialog(Fenmevan.Screens.Dialogs.DialogType.OK, message);

            var gs = _game.Services.GetService<GuiSystem>();
            // The active screen is saved before the dialog is pushed and restored once the
            // dialog's task completes.
            var activeScreen = gs.ActiveScreen;
            gs.Screens.Add(dlg);
            await dlg.ShowDialog();
            gs.ActiveScreen = activeScreen;
        }

        /// <summary>
        /// Rebuilds both children from scratch. Like the constructors it stores the amount; unlike
        /// them it also centres the panel.
        /// </summary>
        internal void Construct(float amount, string currencyString) {

            // The old icon and label are dropped before the new ones are added, so repeated calls
            // keep exactly two items.
            Items.Clear();

            _amount = amount;
            HorizontalAlignment = HorizontalAlignment.Centre;

            Image goldIcon = null;

            CurrencyType currency;
            // Same parsing as the string constructor: a failed parse leaves the enum's default
            // value.
            Enum.TryParse(currencyString, out currency);

            if (currency == CurrencyType.nummus)
                goldIcon = new Image(GameConfig.Atlas.GetRegion("nummus"));
            else if (currency == CurrencyType.candy)
                goldIcon = new Image(GameConfig.Atlas.GetRegion("halloween-candy"));
            else {
                var item = new Item(_game, 0, 32001, 1);
                goldIcon = new Image(item.GetImage());
            }


            // No VerticalTextAlignment is set here, unlike in the constructors, so the rebuilt
            // label uses Label's default.
            _moneylabel = new Label() {
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = HorizontalAlignment.Centre,
                Text = amount.ToString()
            };

            goldIcon.PointerUp += OnPointUp;
            _moneylabel.PointerUp += OnPointUp;

            Items.Add(goldIcon);
            Items.Add(_moneylabel);
        }
    }
}
