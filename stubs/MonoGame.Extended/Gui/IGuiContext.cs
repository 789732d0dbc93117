// Replacement of MonoGame.Extended written for this project: what controls ask of the Gui they
// live in (the GuiSystem).
using MonoGame.Extended.BitmapFonts;

namespace MonoGame.Extended.Gui
{
    public interface IGuiContext
    {
        BitmapFont DefaultFont { get; }
    }
}
