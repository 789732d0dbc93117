/*
 * None is 0 and the default; the later members count up from OK at 1 to Option3 at 7.
 */
namespace Fenmevan.Screens.Dialogs
{
    public enum DialogResult
    {
        None = 0,
        OK,
        Cancel,
        Abort,
        Option0,
        Option1,
        Option2,
        Option3
    }
}
