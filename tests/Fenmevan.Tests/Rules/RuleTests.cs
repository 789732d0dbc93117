/*
 * Checks, inside one shared running game, three behaviours that jobs rely on. A handled exception
 * is offered by the support dialog, whose send button writes the report to the console and is
 * disabled once the dialog is shown again. A Portuguese pack built from copies of the English data
 * files is loaded, and English comes back afterwards. A warning line covers every tile between its
 * ends. The Controls helper flattens the dialog's control tree so the send button can be found.
 */
using Fenmevan.Database;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.Utils.Const.AnimationClasses;
using Fenmevan.WorldContent;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Rules
{
    /// <summary>
    /// Rules that jobs rest on, through the code that uses them in the running game.
    /// </summary>
    [Collection(GameFixture.Name)]
    public class RuleTests
    {
        readonly GameFixture _game;

        /// <summary>
        /// xUnit hands in the collection's single fixture, so state changed here is seen by later
        /// tests.
        /// </summary>
        public RuleTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void CrashReportIsOfferedBySupportAndMailedOnce()
        {
            // What the launcher's unhandled-exception handlers hand on.
            ExceptionHelper.HandleException(_game.Game, new InvalidOperationException("lost the map"));

            var dialog = new SupportDialog(_game.Game);
            _game.Gui.Screens.Add(dialog);
            _ = dialog.ShowDialog();
            // The button is searched for on every call, and Single throws if no button or more
            // than one carries the localized text.
            Button Send() => Controls(dialog.Content).OfType<Button>().Single(b => b.Text == DbManager.FindMessage("SendErrorReport"));
            var mail = new StringWriter();
            var console = Console.Out;
            try
            {
                Assert.True(Send().IsEnabled);
                // The console is redirected only around the tap so the captured text holds just
                // the report; the finally block restores it if an assertion fails first.
                Console.SetOut(mail);
                _game.Tap(Send());
                Console.SetOut(console);
                Assert.Contains("lost the map", mail.ToString());
                Assert.False(File.Exists(Path.Combine(GameConfig.LocalFolder, "fenmevan_error.txt")));
                // Showing the dialog a second time must leave the button disabled, so a report can
                // be sent only once.
                dialog.Show();
                Assert.False(Send().IsEnabled);
            }
            finally
            {
                Console.SetOut(console);
                _game.Gui.Screens.Remove(dialog);
            }
        }

        [Fact]
        public void AnInstalledLanguagePackIsLoadedAndEnglishComesBack()
        {
            var english = DbManager.FindMessage("Login");
            var data = Path.Combine(GameConfig.LocalFolder, "Data");
            // Each of the seven English files is copied to a -pt file, and the Login value that
            // begins with the English text is rewritten to begin with Entrar.
            foreach (var file in new[] { "messages", "items", "abilities", "spells", "achievements", "dialogues", "conditions" })
                File.WriteAllText(Path.Combine(data, file + "-pt.txt"), File.ReadAllText(Path.Combine(data, file + "-en.txt")).Replace("\"Login\": \"" + english, "\"Login\": \"Entrar"));
            Assert.True(DbManager.LanguageManager.HasLanguage(Languages.pt));

            DbManager.LanguageManager.ChangeLanguage(Languages.pt);
            try
            {
                Assert.Equal(Languages.pt, GameConfig.Language);
                Assert.Equal("Entrar", DbManager.FindMessage("Login"));
            }
            finally
            {
                // English is restored even on failure so other tests in the shared fixture see
                // English messages.
                DbManager.LanguageManager.ChangeLanguage(Languages.en);
            }
            Assert.Equal(english, DbManager.FindMessage("Login"));
            Assert.True(DbManager.LanguageManager.HasLanguage(Languages.pt));
            File.Delete(Path.Combine(data, "messages-pt.txt"));
            Assert.False(DbManager.LanguageManager.HasLanguage(Languages.pt));

            // A pack that lacks a later file falls back to English for the files before it too.
            File.Copy(Path.Combine(data, "messages-en.txt"), Path.Combine(data, "messages-pt.txt"));
            File.Delete(Path.Combine(data, "conditions-pt.txt"));
            DbManager.LanguageManager.ChangeLanguage(Languages.pt);
            Assert.Equal(Languages.en, GameConfig.Language);
            Assert.Equal(english, DbManager.FindMessage("Login"));
            DbManager.LanguageManager.ChangeLanguage(Languages.en);
        }

        [Fact]
        public void WarningLineMarksEveryTileBetweenItsEnds()
        {
            // The first line runs six columns and drops two rows, so each step moves one column
            // and every second step moves up one row. The second line is steep, so each step moves
            // one row, and the column shifts once.
            Assert.Equal(new[] { (2, 5), (3, 5), (4, 4), (5, 4), (6, 3), (7, 3) }, Tiles(new Position(2, 5), new Position(7, 3)));
            Assert.Equal(new[] { (4, 4), (4, 3), (3, 2), (3, 1), (3, 0) }, Tiles(new Position(4, 4), new Position(3, 0)));
        }

        static (int, int)[] Tiles(Position start, Position end)
        {
            // Each warning's position is divided by 20 and truncated to give tile coordinates.
            return new RunningLine().CreateWarning(start, end).Select(a => a.Position() / 20).Select(p => ((int)p.X, (int)p.Y)).ToArray();
        }

        static IEnumerable<Control> Controls(Control control)
        {
            // Prepend places each control before its descendants, giving a depth-first walk of the
            // whole tree.
            return control.Children.SelectMany(Controls).Prepend(control);
        }
    }
}
