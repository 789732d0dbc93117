// Replacement of MonoGame.Extended written for this project: a key event, with the character the
// key types (US layout).
using System;
using Microsoft.Xna.Framework.Input;

namespace MonoGame.Extended.Input.InputListeners
{
    /// <summary>
    /// This stub exposes only Key and Character, unlike MonoGame.Extended's KeyboardEventArgs,
    /// which also has a Modifiers property for Shift, Control and Alt.
    /// </summary>
    public class KeyboardEventArgs : EventArgs
    {
        private const string Digits = "0123456789";
        private const string ShiftedDigits = ")!@#$%^&*(";

        public KeyboardEventArgs(Keys key, KeyboardState keyboardState)
        {
            Key = key;
            var shift = keyboardState.IsKeyDown(Keys.LeftShift) || keyboardState.IsKeyDown(Keys.RightShift);
            Character = ToCharacter(key, shift, keyboardState.CapsLock);
        }

        public Keys Key { get; }

        /// <summary>The character the key types, or null for keys that type none.</summary>
        public char? Character { get; }

        private static char? ToCharacter(Keys key, bool shift, bool capsLock)
        {
            if (key >= Keys.A && key <= Keys.Z)
            {
                var c = (char)('a' + (key - Keys.A));
                return shift != capsLock ? char.ToUpperInvariant(c) : c;
            }
            if (key >= Keys.D0 && key <= Keys.D9)
                return (shift ? ShiftedDigits : Digits)[key - Keys.D0];
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                return Digits[key - Keys.NumPad0];
            switch (key)
            {
                case Keys.Space: return ' ';
                case Keys.OemPeriod: return shift ? '>' : '.';
                case Keys.OemComma: return shift ? '<' : ',';
                case Keys.OemMinus: return shift ? '_' : '-';
                case Keys.OemPlus: return shift ? '+' : '=';
                case Keys.OemQuestion: return shift ? '?' : '/';
                case Keys.OemSemicolon: return shift ? ':' : ';';
                case Keys.OemQuotes: return shift ? '"' : '\'';
                case Keys.OemOpenBrackets: return shift ? '{' : '[';
                case Keys.OemCloseBrackets: return shift ? '}' : ']';
                case Keys.OemPipe: return shift ? '|' : '\\';
                case Keys.OemTilde: return shift ? '~' : '`';
                case Keys.Add: return '+';
                case Keys.Subtract: return '-';
                case Keys.Multiply: return '*';
                case Keys.Divide: return '/';
                case Keys.Decimal: return '.';
                default: return null;
            }
        }
    }
}
