/*
 * Shows a material amount as a horizontal pair: an icon taken from the atlas region "legendary" or
 * "material", followed by a label with the number. The icon and the label both route pointer-up to
 * OnPointUp. When Clickable is set, OnPointUp first opens an OK dialog describing the amount, then
 * raises Click. ShowInfo remembers the GUI system's active screen, pushes the dialog, awaits it,
 * and then puts the remembered screen back.
 */
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Screens.Dialogs;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Controls {
    public class MatControl : StackPanel {

        public event EventHandler Click;

        /// <summary>
        /// The setter keeps the label text in step with the stored value.
        /// </summary>
        public int Amount {
            get {
                return _amount;
            }
            set {
                _amount = value;
                _matlabel.Text = Amount.ToString();
            }
        }

        /// <summary>
        /// Only this assembly can set it, and it defaults to false. By default a tap raises Click
        /// without opening the dialog.
        /// </summary>
        public bool Clickable { get; internal set; }

        private int _amount;
        private Label _matlabel;
        private Game _game;
        private bool _isLegendary;


        public MatControl(Game game, int amount, bool isLegendary) {
            _game = game;
            _isLegendary = isLegendary;
            Orientation = Orientation.Horizontal;
            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Left;

            Image matIcon = null;
            if (isLegendary)
                matIcon = new Image(GameConfig.Atlas.GetRegion("legendary"));
            else
                matIcon = new Image(GameConfig.Atlas.GetRegion("material"));

            _matlabel = new Label() {
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = HorizontalAlignment.Centre,
                VerticalTextAlignment = VerticalAlignment.Top,
                Text = amount.ToString()
            };

            // Both children share one handler, so a tap on either the icon or the number counts as
            // a click on the whole control.
            matIcon.PointerUp += OnPointUp;
            _matlabel.PointerUp += OnPointUp;

            Items.Add(matIcon);
            Items.Add(_matlabel);
        }

        public override bool OnPointerUp(IGuiContext context, PointerEventArgs args) {
            return base.OnPointerUp(context, args);
        }

        /// <summary>
        /// ShowInfo is async void, so Click fires right away, without waiting for the dialog to
        /// close.
        /// </summary>
        private void OnPointUp(object sender, PointerEventArgs e) {
            if(Clickable)
                ShowInfo();
            Click?.Invoke(this, EventArgs.Empty);
        }

        private async void ShowInfo() {

            string minae = _isLegendary ? " legendary minae" : " minae";
            // The message is the text stored under "Req2", then the amount, then " minae" or "
            // legendary minae".
            string message = DbManager.FindMessage("Req2") + Amount.ToString() + minae;
            GeneralDialog dlg = new GeneralDialog(Fenmevan.Screens.Dialogs.DialogType.OK, message);

            var gs = _game.Services.GetService<GuiSystem>();
            // The active screen is saved before the dialog is added and restored after the
            // dialog's task completes. Focus then returns to whatever screen was showing.
            var activeScreen = gs.ActiveScreen;
            gs.Screens.Add(dlg);
            await dlg.ShowDialog();
            gs.ActiveScreen = activeScreen;
        }
    }
}
