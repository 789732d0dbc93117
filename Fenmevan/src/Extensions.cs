using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan
{
    /// <summary>
    /// Extension methods used across the game, and the tile line of LineBresnham.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Straight-line (Pythagorean) distance under distance.
        /// </summary>
        public static bool WithinPythagDistance(this Vector2 position, Vector2 other, float distance)
        {
            return Vector2.Distance(position, other) < distance;
        }

        /// <summary>
        /// Within distance on each axis, so a square around position: with 28.2 a diagonal
        /// neighbour tile (20, 20) is in range, unlike with WithinPythagDistance.
        /// </summary>
        public static bool WithinDistance(this Vector2 position, Vector2 other, float distance)
        {
            return Math.Abs(position.X - other.X) <= distance && Math.Abs(position.Y - other.Y) <= distance;
        }

        public static float DistanceTo(this Vector2 position, Vector2 other)
        {
            return Vector2.Distance(position, other);
        }

        /// <summary>
        /// Distance of X and Y only.
        /// </summary>
        public static float Distance2DTo(this Vector4 position, Vector4 other)
        {
            return Vector2.Distance(new Vector2(position.X, position.Y), new Vector2(other.X, other.Y));
        }

        /// <summary>
        /// A point at most range away on each axis, whole steps only.
        /// </summary>
        public static Vector2 GetRandom(this Vector2 position, int range)
        {
            var random = RandomProvider.Get();
            return position + new Vector2(random.Next(-range, range + 1), random.Next(-range, range + 1));
        }

        /// <summary>
        /// The direction of the longer axis; a diagonal counts as vertical, and zero as Idle.
        /// </summary>
        public static Direction ToDirection(this Vector2 vector)
        {
            if (vector == Vector2.Zero)
                return Direction.Idle;
            if (Math.Abs(vector.X) > Math.Abs(vector.Y))
                return vector.X > 0 ? Direction.East : Direction.West;
            return vector.Y > 0 ? Direction.South : Direction.North;
        }

        /// <summary>
        /// One step in the direction, Y growing southward; Idle gives zero.
        /// </summary>
        public static Vector2 ToVector(this Direction direction)
        {
            switch (direction)
            {
                case Direction.South:
                    return new Vector2(0, 1);
                case Direction.East:
                    return new Vector2(1, 0);
                case Direction.North:
                    return new Vector2(0, -1);
                case Direction.West:
                    return new Vector2(-1, 0);
                default:
                    return Vector2.Zero;
            }
        }

        /// <summary>
        /// Reads the value as seconds since 1970-01-01 UTC.
        /// </summary>
        public static DateTime ToDateTime(this int seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
        }

        /// <summary>
        /// The last two digits as a small depth offset, 0 to 0.0099, so entities with different
        /// handles get slightly different draw depths.
        /// </summary>
        public static float ToHundredth(this int value)
        {
            return Math.Abs(value % 100) / 10000f;
        }

        /// <summary>
        /// The four bytes of the value, lowest first, as a dotted address.
        /// </summary>
        public static string ToIpAddress(this int value)
        {
            return new IPAddress(BitConverter.GetBytes(value)).ToString();
        }

        public static bool IsValidEmail(this string value)
        {
            return value != null && Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// The rectangle grown by amount on every side.
        /// </summary>
        public static Rectangle Expand(this Rectangle rectangle, int amount)
        {
            return new Rectangle(rectangle.X - amount, rectangle.Y - amount, rectangle.Width + amount * 2, rectangle.Height + amount * 2);
        }

        /// <summary>
        /// Runs action on the context's thread: at once when there is no context or it is the
        /// current one, else synchronously through the context.
        /// </summary>
        public static void InvokeIfRequired(this SynchronizationContext context, Action action)
        {
            if (context == null || context == SynchronizationContext.Current)
                action();
            else
                context.Send(state => action(), null);
        }

        /// <summary>
        /// The tiles of the straight line from (x0, y0) to (x1, y1), both ends included
        /// (Bresenham).
        /// </summary>
        public static List<Position> LineBresnham(int x0, int y0, int x1, int y1)
        {
            var line = new List<Position>();
            int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0);
            int sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1;
            var error = dx + dy;
            while (true)
            {
                line.Add(new Position(x0, y0));
                if (x0 == x1 && y0 == y1)
                    return line;
                var error2 = error * 2;
                if (error2 >= dy)
                {
                    error += dy;
                    x0 += sx;
                }
                if (error2 <= dx)
                {
                    error += dx;
                    y0 += sy;
                }
            }
        }

        /// <summary>
        /// Shows a message box over the active screen and waits for it. That screen gets the
        /// input back after OK too (the box's Cancel already shows it again).
        /// </summary>
        public static async Task<DialogResult> ShowDialog(this GuiSystem guiSystem, string message, DialogType type = DialogType.OK)
        {
            var dialog = new GeneralDialog(type, message) { ReturnScreen = guiSystem.ActiveScreen };
            guiSystem.Screens.Add(dialog);
            var result = await dialog.ShowDialog();
            if (result == DialogResult.OK)
                dialog.ReturnScreen?.Show();
            return result;
        }

        /// <summary>
        /// Shows a message with no buttons; it stays until the active screen is hidden.
        /// </summary>
        public static void ShowInfoDialog(this GuiSystem guiSystem, string message)
        {
            var dialog = new InfoDialog(message) { ReturnScreen = guiSystem.ActiveScreen };
            guiSystem.Screens.Add(dialog);
            dialog.Show();
        }

        /// <summary>
        /// Asks for a name; null when the player cancels.
        /// </summary>
        public static async Task<string> ShowInputDialog(this GuiSystem guiSystem, Game game, string message)
        {
            var dialog = new InputDialog((FenmevanGame)game, message) { ReturnScreen = guiSystem.ActiveScreen };
            guiSystem.Screens.Add(dialog);
            await dialog.ShowDialog();
            return dialog.Result;
        }

        /// <summary>
        /// Shows a character's dialogue; the player stands still until it closes.
        /// </summary>
        public static async Task<DialogResult> ShowCharacterDialog(this GuiSystem guiSystem, Game game, DialogueData dialogueData)
        {
            Account.Instance.Player.CanMove = false;
            var dialog = new DialogueDialog(game, dialogueData);
            guiSystem.Screens.Add(dialog);
            return await dialog.ShowDialog();
        }

        /// <summary>
        /// Closes the screen without asking the player: an IScreen through its Close, a dialog
        /// as cancelled, any other screen hidden and removed. The main and sign-in screens live
        /// for the whole game and stay; for them the result is false. The chat screen lives as
        /// long as its connection (the chat's handlers and the HUD's chat button find it), so it
        /// is only hidden; the next chat connection puts a new one in its place.
        /// </summary>
        public static bool ForceClose(this Screen screen)
        {
            if (screen.Name == ScreenIndex.MainScreen.ToString() || screen.Name == ScreenIndex.SignInScreen.ToString())
                return false;
            if (screen is IScreen closable)
                closable.Close();
            else
            {
                if (screen is DialogScreen dialog)
                    dialog.DialogResult = DialogResult.Cancel;
                screen.Hide();
                if (screen.Name != ScreenIndex.ChatScreen.ToString())
                    screen.Parent?.Screens.Remove(screen);
            }
            return true;
        }

        /// <summary>
        /// Runs action on the control and returns it, to fill a control inside an initializer.
        /// </summary>
        public static T With<T>(this T control, Action<T> action) where T : Control
        {
            action(control);
            return control;
        }
    }
}
