/*
 * Holds static settings shared across the game: the virtual resolution and scale written by
 * FenmevanGame.ResetViewport, the window orientation, the server address and port, platform flags,
 * and caches for fonts and textures. Initialize must receive the game before Atlas is first read,
 * because Atlas loads the texture atlas through that game's content manager and keeps it for later
 * calls.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.BitmapFonts;
using MonoGame.Extended.TextureAtlases;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Fenmevan {
    public static class GameConfig {
        private static Game _game;
        private static TextureAtlas _atlas;

        public const int PixelSize = 20;

        public static int VirtualWidth { get; set; }
        public static int VirtualHeight { get; set; }
        public static float VirtualScale { get; set; }

        /// <summary>
        /// Stays 1 until ResetViewport sets it to the ratio of the screen's long side to its short
        /// side.
        /// </summary>
        public static float ScreenScale { get; set; } = 1;

        /// <summary>
        /// The GUI lays out in virtual units, so its size follows the viewport scaling in
        /// FenmevanGame.ResetViewport.
        /// </summary>
        public static int GuiWidth => VirtualWidth;
        public static int GuiHeight => VirtualHeight;
        public static int DPI { get; set; }

        /// <summary>
        /// When the FENMEVAN_SERVER_ADDRESS environment variable is set, it replaces the built-in
        /// server address.
        /// </summary>
        public static string IPAddress = Environment.GetEnvironmentVariable("FENMEVAN_SERVER_ADDRESS") ?? "203.0.113.10";
        public static int LoginPort = 1334;
        /// <summary>
        /// Both caches start empty; only this assembly can replace a dictionary, but any code can
        /// change its contents.
        /// </summary>
        public static Dictionary<string, BitmapFont> Fonts { get; internal set; } = new Dictionary<string, BitmapFont>();

        public static WindowOrientation Orientation { get; set; }
        public static bool SaveCredentials { get; internal set; }
        public static Utils.Const.Keyboards KeyboardLayout { get; internal set; }

        public static bool IsPC { get; set; }
        public static bool IsInitialized { get; set; }
        public static bool PreventRecover { get; set; }
        public static bool PreventValidate { get; set; }

        public static Utils.Const.Languages Language { get; internal set; }

        public static TextureAtlas Atlas {
            get {
                // Loaded on first access and cached for every later read.
                if (_atlas == null) {
                    _atlas = _game.Content.Load<TextureAtlas>("gui/graphics-atlas");
                    // If the load returned null, retries up to 50 times with a short spin wait
                    // between tries and ignores exceptions; if the atlas is still null after that,
                    // an exception is thrown.
                    if (_atlas == null) {
                        int i = 0;
                        while (_atlas == null && i < 50) {
                            i++;
                            Thread.SpinWait(10);
                            try {
                                _atlas = _game.Content.Load<TextureAtlas>("gui/graphics-atlas");
                            } catch {
                            }
                        }
                    }
                    if (_atlas == null)
                        throw new Exception("Cannot load graphics");
                }
                return _atlas;
            }
        }
        /// <summary>
        /// On PC, data goes in its own "Fenmevan" subfolder of local application data; elsewhere,
        /// the local application data folder is used directly.
        /// </summary>
        public static string LocalFolder => IsPC 
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fenmevan") 
            : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public static string AppDirectory { get; set; }
        public static Dictionary<string, Texture2D> Textures { get; internal set; } = new Dictionary<string, Texture2D>();

        public static void Initialize(Game game) {
            _game = game;
        }
    }
}
