/*
 * Screen contract that pairs a settable FenmevanGame reference with setup, content loading and
 * unloading, and per-frame Update and Draw calls that take a GameTime.
 */
using Microsoft.Xna.Framework;

namespace Fenmevan.Screens
{

    public interface IGameScreen
    {
        public FenmevanGame Game { get; set; }

        public void Initialize();

        public void LoadContent();

        public void UnloadContent();

        public void Update(GameTime gameTime);

        public void Draw(GameTime gameTime);

    }

}
