// Replacement of MonoGame.Extended written for this project: a press, move or release of the
// mouse or of a finger, in Gui coordinates.
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Input;

namespace MonoGame.Extended.Gui
{
    public class PointerEventArgs : EventArgs
    {
        public PointerEventArgs(Point position, MouseButton button)
        {
            Position = position;
            Button = button;
        }

        public Point Position { get; }
        public MouseButton Button { get; }
    }
}
