// Replacement of MonoGame.Extended written for this project: the buttons of a mouse.
namespace MonoGame.Extended.Input
{
    public enum MouseButton
    {
        None,
        Left,
        Middle,
        Right
    }
}
