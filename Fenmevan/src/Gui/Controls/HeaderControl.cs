using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui.Controls;

namespace Fenmevan.Gui.Controls
{
    /// <summary>
    /// Title label above a white rule 220 wide.
    /// </summary>
    public class HeaderControl : StackPanel
    {
        public HeaderControl(string title)
        {
            Vector2 t3 = new Vector2(1.2f, 1.2f);
            Items.Add(new Label(title) { TextColor = Color.White, TextScale = t3 });
            Items.Add(new LineControl() { Width = 220, BackgroundColor = Color.White });
        }
    }
}
