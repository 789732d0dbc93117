/*
 * Extends IControl with a LeftDPad vector and a ResetLayout call.
 */
using Microsoft.Xna.Framework;

namespace Fenmevan
{
    public interface IGamePad : Gui.Controls.IControl
    {
        void Update(GameTime gameTime);

        Vector2 LeftDPad { get; }

        void ResetLayout();
    }
}
