/*
 * Dialog kinds are numbered 0 to 3, and OK at 0 is the default value.
 */
namespace Fenmevan.Screens.Dialogs
{
    public enum DialogType
    {
        OK = 0,
        OK_Cancel,
        Cancel,
        Yes_No
    }
}
