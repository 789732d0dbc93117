using Microsoft.Xna.Framework.Input;

namespace Fenmevan
{
    /// <summary>
    /// Input shared by the library and the launcher: the keys held at the last Update, and the
    /// on-screen game pad the launcher hands in (null on the desktop).
    /// </summary>
    public class InputManager
    {
        public static InputManager Instance { get; } = new InputManager();

        public IGamePad GamePad { get; set; }

        public Keys[] CurrentPressedKeys { get; private set; } = new Keys[0];

        /// <summary>
        /// Polls the keyboard; MainScreen calls it once a frame before the controls read input.
        /// </summary>
        public void Update()
        {
            CurrentPressedKeys = Keyboard.GetState().GetPressedKeys();
        }
    }
}
