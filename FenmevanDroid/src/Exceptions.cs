/*
 * Routes unhandled managed exceptions, and exceptions raised through the Android runtime, to
 * ExceptionHelper.HandleException with the game stored by SetupExceptionHandlers.
 */
using System;
using Android.Runtime;
using Microsoft.Xna.Framework;
using Fenmevan.Utils;

namespace Fenmevan.Droid
{

    public class Exceptions
    {
        private static Game1 _game;
        /// <summary>
        /// Each call adds another subscription to both events, so calling it twice makes each
        /// handler run twice.
        /// </summary>
        public static void SetupExceptionHandlers(Game1 game)
        {
            _game = game;
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionEventHandler;
            AndroidEnvironment.UnhandledExceptionRaiser += HandleAndroidException;
        }

        private static void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs args)
        {
            if (args.ExceptionObject is not Exception exception) return;
            HandleException(exception);
        }

        private static void HandleAndroidException(object sender, RaiseThrowableEventArgs raiseThrowableEventArgs)
        {
            // Marked handled before reporting, so the Android runtime does not go on with its
            // default unhandled-exception path.
            raiseThrowableEventArgs.Handled = true;
            HandleException(raiseThrowableEventArgs.Exception);
        }

        private static void HandleException(Exception exception)
        {
            try
            {
                ExceptionHelper.HandleException(_game, exception);
            }
            catch { }
        }
    }
}
