/*
 * Parameterless callbacks that return a current Vector2 position or float rotation each time they
 * are invoked.
 */
using Microsoft.Xna.Framework;

namespace Fenmevan.Utils
{
    public delegate Vector2 PositionDelegate();
    public delegate float RotationDelegate();
}
