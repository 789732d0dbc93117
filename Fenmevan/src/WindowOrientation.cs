/*
 * Two window orientations; Portrait is the zero and default value.
 */
namespace Fenmevan
{
    public enum WindowOrientation
    {
        Portrait,
        Landscape
    }
}
