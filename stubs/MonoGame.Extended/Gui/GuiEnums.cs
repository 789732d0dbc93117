// Replacement of MonoGame.Extended written for this project: the placement enums of the Gui.
namespace MonoGame.Extended.Gui
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Stretch fills the slot the parent gives on an axis where the control has no fixed size.
    /// </summary>
    public enum HorizontalAlignment
    {
        Stretch,
        Left,
        Centre,
        Right,
        Center = Centre
    }

    public enum VerticalAlignment
    {
        Stretch,
        Top,
        Centre,
        Bottom
    }
}
