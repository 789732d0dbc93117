using Fenmevan.Database;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// The account menu's lists against the stand-in: Achievements, Leaderboard and Bestiary leave
    /// their wait with the hero's own figures.
    /// </summary>
    public class ListsTests : ServerTestBase
    {
        public ListsTests(GameFixture game) : base(game)
        {
        }

        [Fact]
        public void AccountMenuListsShowTheHerosOwnFigures()
        {
            CreateAccount();
            CreateHero();

            // Each achievement of the data, with the account's flags from the enter-world.
            _game.Tap(AccountMenu("Achievements"));
            foreach (var achievement in DbManager.Achievements)
                Shown(c => c is Button2 b && b.Text == achievement.name && b.SubText == "Incomplete");
            Press("Back");
            Press("Back");

            // Rank, name, level and experience.
            var row = Rows("LB", c => c is Label l && l.Text == _hero).Parent;
            Assert.Equal(new[] { _hero, "1", "0" }, ((StackPanel)row).Items.Skip(1).Select(c => ((Label)c).Text));
            Press("Back");
            Press("Back");

            // No kills yet: the table has its headings only, then becomes one picture.
            Rows("Bestiary", c => (c as Label)?.Text == DbManager.FindMessage("KILLS"));
            Shown(c => c.Name == "panel" && ((StackPanel)c).Items.Single() is Canvas);
        }

        [Fact]
        public void BestiaryRowsShowInItsPanel()
        {
            CreateAccount();
            CreateHero();
            _game.Tap(AccountMenu("Bestiary"));
            Shown(c => c.Name == "panel" && ((StackPanel)c).Items.FirstOrDefault() is Canvas);
            // The window is the Gui's size here, so the panel's clip is also its place on the back buffer.
            var clip = Shown(c => c.Name == "ScrollPanel").ClippingRectangle;
            var pixels = new Color[clip.Width * clip.Height];
            _game.OnGameThread(() => { });
            _game.OnGameThread(() => _game.Game.GraphicsDevice.GetBackBufferData(clip, pixels, 0, pixels.Length));
            // The headings' black letters and lines on the dialog's ground.
            Assert.Contains(Color.Black, pixels);
        }

        /// <summary>
        /// The rows of a list become one picture at the first update after they arrive, so the GUI
        /// holds its updates from the menu entry's tap until the row is read.
        /// </summary>
        Control Rows(string entryKey, Func<Control, bool> match)
        {
            var entry = AccountMenu(entryKey).BoundingRectangle.Center.ToVector2();
            _game.OnGameThread(() => Touch(entry, TouchLocationState.Pressed));
            _game.OnGameThread(() => Touch(entry, TouchLocationState.Released));
            _game.OnGameThread(_game.Gui.Suspend);
            var row = Shown(match);
            _game.OnGameThread(_game.Gui.Resume);
            return row;
        }
    }
}
