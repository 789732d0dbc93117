/*
 * Turns key presses from an Android view into calls on the game's KeyPressed method and raises
 * HideKeyboard when typing should end. Only key-down events are handled and consumed; every other
 * action goes back to Android unhandled.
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

namespace Fenmevan.Droid
{

    public class KeyListener : Java.Lang.Object, View.IOnKeyListener
    {
        /// <summary>
        /// Raised on Back and after Enter; it is invoked without a null check, so a handler must be
        /// attached before any such key arrives.
        /// </summary>
        public EventHandler HideKeyboard;

        private Game1 _game;

        public KeyListener(Game1 game)
        {
            _game = game;
        }

        public bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            //Needed to handle backspace properly
            if (e.Action == KeyEventActions.Down)
            {
                switch (e.KeyCode)
                {
                    case Keycode.Back:
                        HideKeyboard(this, System.EventArgs.Empty);
                        break;
                    case Keycode.Enter:
                        _game.KeyPressed(e.UnicodeChar);
                        HideKeyboard(this, System.EventArgs.Empty);
                        break;
                    case Keycode.Del:
                    case Keycode.ForwardDel:
                        // Both delete keys send -1, a value no character can have, so the game can
                        // treat it as "erase one character".
                        _game.KeyPressed(-1);
                        break;
                    // Tab is swallowed: it is still consumed below, but nothing reaches the game.
                    case Keycode.Tab:
                        break;
                    default:
                        _game.KeyPressed(e.UnicodeChar);
                        break;
                }

                // Return true because it has been processed by us
                return true;
            }

            // Key-up and multiple-key actions are left for other listeners.
            return false;
        }
    }
}
