/*
 * Drives a hidden, single-line Android text box whose contents are mirrored into the game. When
 * the game raises ShowKeyboard, ShowInputUI loads the requested text, caret and input kind on the
 * UI thread. Each edit then sends the full text and caret to the game's TextEntered. Done sends
 * the text with "\r" appended, and Back or Done hides both the keyboard and the box. The box sits
 * in its own bottom-aligned layout that is added on top of the activity's content and starts out
 * Gone.
 */
using System;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Content;
using Java.Interop;
using Java.Lang;
using Android.Graphics;
using TextView = Android.Widget.TextView;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using Fenmevan.Utils;

namespace Fenmevan.Droid
{
    public class TextWatcher
    {
        private Game1 _game;
        private Activity1 _activity;
        private InputMethodManager _inputMethodManager;
        private LinearLayout _layout;
        private CustomEditText _input;

        public TextWatcher(Game1 game, Activity1 activity, InputMethodManager inputMethodManager)
        {
            _game = game;
            _activity = activity;
            _inputMethodManager = inputMethodManager;
            _inputMethodManager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.None);

            _game.ShowKeyboard += ShowKeyboard;
            _input = new CustomEditText(Game.Activity)
            {
                ImeOptions = Android.Views.InputMethods.ImeAction.Done,
                InputType = global::Android.Text.InputTypes.ClassText,
                Gravity = GravityFlags.Bottom
            };

            _input.SetSingleLine();
            // Fires on every edit, including the programmatic Text assignment in ShowInputUI, so
            // the game always holds the box's current text.
            _input.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                _game.TextEntered(_input.Text, _input.SelectionStart);
            };
            _input.Click += (object sender, EventArgs e) => 
            {
                _inputMethodManager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
            };
            _input.BackPressed += (object sender, EventArgs e) =>
            {
                HideKeyboard();
            };
            // This handler uses _layout, which is only assigned further down; that works because
            // the event cannot fire before construction finishes.
            _input.EditorAction += (object sender, TextView.EditorActionEventArgs e) =>
            {
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done)
                {
                    HideKeyboard();
                    // The trailing "\r" lets the game tell a committed entry from an ordinary
                    // edit.
                    _game.TextEntered(_input.Text + "\r", _input.SelectionStart);
                    _layout.Visibility = ViewStates.Gone;
                }
            };

            _layout = new LinearLayout(_activity);
            // The same params object serves as both the box's layout params and the params used to
            // add the wrapper layout to the activity.
            LinearLayout.LayoutParams p = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                LinearLayout.LayoutParams.WrapContent);
            p.Gravity = GravityFlags.Bottom;
            _input.LayoutParameters = p;
            _layout.AddView(_input);

            ((Activity)Game.Activity).AddContentView(_layout, p);
            _layout.Visibility = ViewStates.Gone;
        }

        public void ShowKeyboard(object sender, TextboxEventArgs e)
        {
            _inputMethodManager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
            ShowInputUI(e);
        }

        private void HideKeyboard()
        {
            // Hiding needs the game view's window token, so the view is fetched from the game's
            // service container.
            View gameview = (View)_game.Services.GetService(typeof(View));
            _inputMethodManager.HideSoftInputFromWindow(gameview.WindowToken, HideSoftInputFlags.None);
            _layout.Visibility = ViewStates.Gone;
        }

        public void ShowInputUI(TextboxEventArgs args)
        {
            ((Activity)Game.Activity).RunOnUiThread(() =>
            {
                // SetRawInputType changes the keyboard shown, for example digits for numeric
                // fields, without reapplying the other settings made in the constructor.
                if (args.IsNumeric)
                {
                    _input.SetRawInputType(InputTypes.ClassNumber);
                }
                else
                {
                    _input.SetRawInputType(InputTypes.ClassText);
                }
                _input.Text = args.Text;
                _input.SetSelection(args.SelectionStart);
                _game.TextEntered(_input.Text, args.SelectionStart);
                // Invisible keeps the box laid out and focusable while unseen; Gone, used when
                // hiding, removes it from layout.
                _layout.Visibility = ViewStates.Invisible;
                _input.RequestFocus();
            });
        }
    }
}
