/*
 * Declares GuiStatType, five stat kinds from Health to Progress. It also declares IControl: a
 * texture drawn from SourceRect into DestRect at an Alpha, advanced by Update with a GameTime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;

namespace Fenmevan.Gui.Controls
{
    public enum GuiStatType
    {
        Health,
        Mana,
        Experience,
        Spell,
        Progress
    }

    public interface IControl
    {
        Texture2D Texture { get; set; }
        Rectangle SourceRect { get; set; }
        Rectangle DestRect { get; set; }
        float Alpha { get; set; }

        void Update(GameTime gametime);
    }
}
