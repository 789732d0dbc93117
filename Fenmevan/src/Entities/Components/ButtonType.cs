/*
 * Names three button kinds; None comes first, so it is the zero and default value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended.Entities.Components;
using MonoGame.Extended.Graphics;
using MonoGame.Extended.Input;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Map;
using Fenmevan.Gui.GuiScreens;

namespace Fenmevan.Entities.Components
{
    public enum ButtonType
    {
        None,
        Revive,
        PvP
    }
}
