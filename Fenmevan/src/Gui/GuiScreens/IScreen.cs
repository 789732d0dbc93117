/*
 * ScreenIndex numbers thirteen GUI screens, starting with MainScreen at zero. IScreen is a screen
 * that can be closed and that holds the Screen to return to.
 */
using MonoGame.Extended.Gui;

namespace Fenmevan.Gui.GuiScreens
{
    public enum ScreenIndex
    {
        MainScreen,
        SignInScreen,
        CharacterSelectionScreen,
        ChatScreen,
        InventoryScreen,
        StatsScreen,
        AbilitiesScreen,
        AppearanceScreen,
        MenuScreen,
        Friends,
        SettingsMenuScreen,
        HomeScreen,
        AccountScreen,
    }

    public interface IScreen
    {
        Screen ReturnScreen { get; set; }

        void Close();
    }
}
